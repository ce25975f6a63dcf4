/*
 * Applies a server setup package to a profile folder. ExtractExtras copies chosen top-level
 * folders of the zip at FileLocation into the profile, along with an optional stylesheet and
 * banner. InstallServers merges the listed servers into servers.dat using fNbt.
 * InstallResourcePacks writes the activated packs that are present into the resourcePacks line of
 * options.txt. Each method takes the target Profile, reads only its Location, and does not depend
 * on the other two having run.
 */
using fNbt;
using RenroLor.tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using RenroLor.launcher;
using System.Linq;

namespace RenroLor.launcher.profile.serverSetup
{
    static class ZipArchiveEntryExtensions
    {
        /// <summary>
        /// Zip entry names use '/' as separator, and directory entries end with one, e.g.
        /// "config/".
        /// </summary>
        public static bool IsFolder(this ZipArchiveEntry entry)
        {
            return entry.FullName.EndsWith("/");
        }
    }

    public class ServerSetup
    {
        public String Name { get; set; }
        public String URL { get; set; }
        public Requirements Requirements { get; set; }
        public List<ServerInfo> Servers { get; set; }
        public List<ResourcePack> ResourcePacks { get; set; }

        /// <summary>
        /// Path of the setup zip on disk; ExtractExtras opens it, so it must be set beforehand.
        /// </summary>
        public String FileLocation { get; set; }

        internal void ExtractExtras(Profile p)
        {
            // Each archive folder goes to the profile subfolder of the same name, except "root",
            // whose contents go straight into the profile folder.
            using (ZipArchive a = ZipFile.OpenRead(FileLocation))
            {
                // config
                extractDirectory(a, "config", p.Location + @"\config\");

                // saves
                extractDirectory(a, "saves", p.Location + @"\saves\");

                // customdatabase
                extractDirectory(a, "customdatabase", p.Location + @"\customdatabase\");

                // shaderpacks
                extractDirectory(a, "shaderpacks", p.Location + @"\shaderpacks\");

                // resourcepacks
                extractDirectory(a, "resourcepacks", p.Location + @"\resourcepacks\");

                // scripts
                extractDirectory(a, "scripts", p.Location + @"\scripts\");

                // root
                extractDirectory(a, "root", p.Location + @"\");

                // custom stylesheet
                if (File.Exists(p.Location + @"\style.xaml"))
                    File.Delete(p.Location + @"\style.xaml");
                // The old stylesheet is deleted first because ExtractToFile without the overwrite
                // flag throws when the file exists; as a result, a setup without style.xaml also
                // removes any previous one.
                ZipArchiveEntry style = a.GetEntry("style.xaml");
                if (style != null)
                    style.ExtractToFile(p.Location + @"\style.xaml");

                // custom banner
                if (File.Exists(p.Location + @"\banner.png"))
                    File.Delete(p.Location + @"\banner.png");
                // The banner uses the same delete-then-extract pattern as the stylesheet.
                ZipArchiveEntry banner = a.GetEntry("banner.png");
                if (banner != null)
                    banner.ExtractToFile(p.Location + @"\banner.png");
            }
        }

        /// <summary>
        /// Extracts every file entry under the top-level archive folder named directory into
        /// extractPath, keeping subfolders and replacing existing files.
        /// </summary>
        private void extractDirectory(ZipArchive archive, string directory, string extractPath)
        {
            FileChecker.CreateDirectories(extractPath);

            // An entry qualifies when its directory plus a separator starts with directory plus a
            // separator. On Windows, "config/forge.cfg" gives "config\", which matches "config\".
            // The second filter drops folder entries, whose Name is empty.
            var fileEntries = archive.Entries
                .Where(currEntry => (Path.GetDirectoryName(currEntry.FullName) + Path.DirectorySeparatorChar)
                .StartsWith(directory + Path.DirectorySeparatorChar))
                .Where(currEntry => !String.IsNullOrEmpty(currEntry.Name));
            foreach (ZipArchiveEntry entry in fileEntries)
            {
                // Strips the folder name and its slash and converts slashes to backslashes, so
                // "config/sub/a.cfg" becomes "sub\a.cfg" below extractPath.
                string outputFile = Path.Combine(extractPath, entry.FullName.Remove(0, directory.Length + 1).Replace("/", "\\"));

                // Entries whose resolved path lands outside extractPath, such as through ".."
                // segments, are skipped.
                if (!isInsideFolder(Path.Combine(extractPath, outputFile), extractPath))
                    continue;

                if (File.Exists(Path.Combine(extractPath, outputFile)))
                    File.Delete(Path.Combine(extractPath, outputFile));
                FileChecker.CreateDirectories(Path.Combine(extractPath, outputFile));
                entry.ExtractToFile(Path.Combine(extractPath, outputFile));
            }
        }

        /// <summary>
        /// Compares normalized absolute paths case-insensitively; the trailing separator added to
        /// the folder keeps a sibling like "config2" from matching "config".
        /// </summary>
        private static bool isInsideFolder(string path, string folder)
        {
            string fullPath = Path.GetFullPath(path);
            string fullFolder = Path.GetFullPath(folder);
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullFolder += Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Merges Servers into the profile's servers.dat, starting from an empty NbtFile and adding
        /// a servers list when either is absent. Nothing happens when Servers is null or empty.
        /// </summary>
        internal void InstallServers(Profile p)
        {
            if (Servers != null && Servers.Count > 0)
            {
                NbtFile f = new NbtFile();
                FileChecker.CreateDirectories(p.Location + @"\");
                if (File.Exists(p.Location + @"\servers.dat"))
                {
                    f.LoadFromFile(p.Location + @"\servers.dat");
                }
                NbtCompound root = f.RootTag;
                NbtList serverList = (NbtList)root["servers"];
                if (serverList == null)
                {
                    root.Add(new NbtList("servers"));
                    serverList = (NbtList)root["servers"];
                }
                foreach (ServerInfo si in Servers)
                {
                    bool foundEntry = false;
                    // Any existing entry matching by name or by IP gets both values overwritten,
                    // so a renamed server with the same IP is updated rather than duplicated.
                    // Every matching entry is updated, not just the first.
                    foreach (var item in serverList)
                    {
                        NbtCompound readServer = item as NbtCompound;
                        if (readServer["name"].StringValue == si.Name || readServer["ip"].StringValue == si.IP)
                        {
                            foundEntry = true;
                            readServer["name"] = new NbtString("name", si.Name);
                            readServer["ip"] = new NbtString("ip", si.IP);
                        }
                    }

                    // Servers without a match are appended to the end of the list.
                    if (!foundEntry)
                    {
                        NbtCompound server = new NbtCompound();
                        server.Add(new NbtString("name", si.Name));
                        server.Add(new NbtString("ip", si.IP));
                        serverList.Add(server);
                    }
                }
                // The file is written back uncompressed.
                f.SaveToFile(p.Location + @"\servers.dat", NbtCompression.None);
            }
        }

        /// <summary>
        /// Sets the resourcePacks option in options.txt to the activated packs that exist in the
        /// profile's resourcepacks folder, in list order.
        /// </summary>
        internal void InstallResourcePacks(Profile p)
        {
            string line = "resourcePacks:[";
            bool first = true;
            if (ResourcePacks == null)
            {
                return;
            }
            foreach (ResourcePack resPack in ResourcePacks)
            {
                // Example: activated packs A.zip and B.zip, both on disk, produce
                // resourcePacks:["A.zip","B.zip"]; with none qualifying, the line is
                // resourcePacks:[].
                if (File.Exists(p.Location + @"\resourcepacks\" + resPack.Name) && resPack.Activated)
                {
                    if (first)
                    {
                        first = false;
                        line = line + "\"" + resPack.Name + "\"";
                    }
                    else
                    {
                        line = line + ",\"" + resPack.Name + "\"";
                    }
                }
            }
            line += "]";
            String path = p.Location + @"\options.txt";
            if (File.Exists(path))
            {
                String[] lines = File.ReadAllLines(path);
                // Every line starting with "resourcePacks" is replaced; an existing file without
                // such a line is written back with no pack line added.
                for (int i = 0; i < lines.Length; i++)
                {
                    String s = lines[i];
                    if (s.StartsWith("resourcePacks"))
                    {
                        lines[i] = line;
                    }
                }
                File.WriteAllLines(path, lines);
            }
            else
            {
                // Without an options file, a new one holding only the pack line is created.
                String[] ln = new String[] { line };
                File.WriteAllLines(path, ln);
            }
        }
    }

}

/*
 * Tracks the Forge versions added so far. At start, each stored JSON file names a version by its
 * file name. Add reads an installer jar, stores its profile under that version, extracts the
 * universal jar into the library cache, and replaces any earlier entry for the same version.
 */
using Newtonsoft.Json;
using RenroLor.minecraft.version;
using RenroLor.tools;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace RenroLor.launcher.forgeInstalls
{
    /// <summary>
    /// The Forge installers added so far: their install_profile.json kept in the base directory
    /// and their universal jar in the library cache.
    /// </summary>
    public class ForgeInstallManager
    {
        private readonly string folder = MCPaths.getBaseDirectory() + @"\forge";

        public List<ForgeInstall> Installs { get; } = new List<ForgeInstall>();

        public ForgeInstallManager()
        {
            Directory.CreateDirectory(folder);
            foreach (string json in Directory.GetFiles(folder, "*.json"))
            {
                Installs.Add(new ForgeInstall { Version = Path.GetFileNameWithoutExtension(json), JsonLocation = json });
            }
        }

        public ForgeInstall Add(string installer)
        {
            using (ZipArchive zip = ZipFile.OpenRead(installer))
            {
                string json;
                using (StreamReader sr = new StreamReader(zip.GetEntry("install_profile.json").Open()))
                {
                    json = sr.ReadToEnd();
                }
                ForgeVersion data = JsonConvert.DeserializeObject<ForgeVersion>(json);
                // The version is the third colon-separated field of the install path; for example,
                // a:b:c gives c.
                ForgeInstall install = new ForgeInstall { Version = data.Install.Path.Split(':')[2] };
                install.JsonLocation = Path.Combine(folder, install.Version + ".json");
                File.WriteAllText(install.JsonLocation, json);

                // The universal jar is extracted to the path that its maven name maps to under the
                // library cache.
                string universal = new Artifact(data.Install.Path).getLocalPath(MCPaths.getLibraryCache() + "\\");
                FileChecker.CreateDirectories(universal);
                zip.GetEntry(data.Install.FilePath).ExtractToFile(universal, true);

                // Adding a version again replaces its entry instead of duplicating it.
                Installs.RemoveAll(i => i.Version == install.Version);
                Installs.Add(install);
                return install;
            }
        }

        public ForgeInstall Get(string version)
        {
            // Returns null when the version was never added.
            return Installs.Find(i => i.Version == version);
        }
    }
}

/*
 * Keeps the list of stored Velrora jars. The constructor reads every jar already in the folder,
 * and Add copies a jar there first, so the stored copy is the one that gets read.
 */
using Newtonsoft.Json.Linq;
using RenroLor.tools;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace RenroLor.launcher.velroraInstalls
{
    /// <summary>
    /// The Velrora jars kept in the base directory, known by the version in their mcmod.info.
    /// </summary>
    public class VelroraInstallManager
    {
        private readonly string folder = MCPaths.getBaseDirectory() + @"\velrora";

        public List<VelroraInstall> Installs { get; } = new List<VelroraInstall>();

        public VelroraInstallManager()
        {
            Directory.CreateDirectory(folder);
            foreach (string jar in Directory.GetFiles(folder, "*.jar"))
            {
                read(jar);
            }
        }

        public VelroraInstall Add(string file)
        {
            // A jar with the same file name overwrites the stored one.
            string location = Path.Combine(folder, Path.GetFileName(file));
            File.Copy(file, location, true);
            return read(location);
        }

        public VelroraInstall Get(string version)
        {
            return Installs.Find(i => i.Version == version);
        }

        private VelroraInstall read(string jar)
        {
            JObject info;
            using (ZipArchive zip = ZipFile.OpenRead(jar))
            using (StreamReader sr = new StreamReader(zip.GetEntry("mcmod.info").Open()))
            {
                // Only the first entry of the mcmod.info array is read.
                info = (JObject)JArray.Parse(sr.ReadToEnd())[0];
            }
            VelroraInstall install = new VelroraInstall
            {
                Location = jar,
                Version = (string)info["version"],
                MinecraftVersion = (string)info["mcversion"]
            };
            JToken forge = info["forgeversion"];
            // forgeversion is either a list of possible versions or a single base version, and
            // only the matching property is set.
            if (forge.Type == JTokenType.Array)
                install.PossibleForgeVersions = forge.ToObject<List<string>>();
            else
                install.BaseForgeVersion = (string)forge;
            // Each version appears once in the list: a jar with the same version replaces the
            // earlier entry, even if its file is different.
            Installs.RemoveAll(i => i.Version == install.Version);
            Installs.Add(install);
            return install;
        }
    }
}

using Newtonsoft.Json;
using RenroLor.tools;
using System.Collections.Generic;
using System.IO;

namespace RenroLor.minecraft.version
{
    public class VersionInfo
    {
        public string ID { get; set; }
        public string MinecraftArguments { get; set; }
        public string MainClass { get; set; }
        public string Assets { get; set; }
        public List<Library> Libraries { get; set; }

        /// <summary>
        /// Reads the version JSON at path, downloading it there first when it is missing.
        /// </summary>
        public static VersionInfo GetVersion(string version, string path)
        {
            if (!File.Exists(path))
            {
                new DownloadFile(null, MojangConstants.getVersionJson(version), path).run();
            }
            return JsonConvert.DeserializeObject<VersionInfo>(File.ReadAllText(path));
        }

        /// <summary>
        /// This one's fields with the libraries of both, this one's first; a name already there is not repeated.
        /// </summary>
        public VersionInfo CombineWith(VersionInfo other)
        {
            VersionInfo combined = (VersionInfo)this.MemberwiseClone();
            combined.Libraries = new List<Library>(this.Libraries);
            foreach (Library library in other.Libraries)
            {
                if (!combined.Libraries.Exists(l => l.Name == library.Name))
                {
                    combined.Libraries.Add(library);
                }
            }
            return combined;
        }
    }
}

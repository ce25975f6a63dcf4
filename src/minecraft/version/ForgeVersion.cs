/*
 * Maps the JSON of a Forge installer's install profile.
 */
using System.Collections.Generic;

namespace RenroLor.minecraft.version
{
    /// <summary>
    /// A Forge installer's install_profile.json.
    /// </summary>
    public class ForgeVersion
    {
        public InstallInfo Install { get; set; }
        public VersionInfo VersionInfo { get; set; }
        public List<Mirror> Mirrors { get; set; }
        public Mirror Mirror { get; set; }
    }

    /// <summary>
    /// Path is the maven name of the universal jar, and FilePath is that jar's entry in the
    /// installer archive.
    /// </summary>
    public class InstallInfo
    {
        public string Path { get; set; }
        public string Minecraft { get; set; }
        public string FilePath { get; set; }
        public string MirrorList { get; set; }
    }
}

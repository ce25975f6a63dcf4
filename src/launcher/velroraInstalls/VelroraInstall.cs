/*
 * One stored Velrora jar, with the versions read from its mcmod.info.
 */
using System.Collections.Generic;

namespace RenroLor.launcher.velroraInstalls
{
    public class VelroraInstall
    {
        public string Location { get; set; }
        public string Version { get; set; }
        public string MinecraftVersion { get; set; }
        public string BaseForgeVersion { get; set; }
        public List<string> PossibleForgeVersions { get; set; }
    }
}

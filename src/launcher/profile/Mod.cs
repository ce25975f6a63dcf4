/*
 * A mod known by its file name, with an optional version.
 */
namespace RenroLor.launcher.profile
{
    using RenroLor.tools;
    using System;
    using System.IO;

    /// <summary>
    /// A mod file kept in the library cache's mods folder.
    /// </summary>
    [Serializable]
    public class Mod
    {
        public string Name { get; set; }
        public string Version { get; set; }

        internal void Install(Profile profile)
        {
            // Installing copies the cached file into the profile's mods folder, overwriting any
            // file of the same name.
            string destination = profile.Location + @"\mods\" + Name;
            FileChecker.CreateDirectories(destination);
            File.Copy(MCPaths.getLibraryCache() + @"\mods\" + Name, destination, true);
        }

        internal string GetDescription()
        {
            // Without a version, the description is the name alone.
            return Version == null ? Name : Name + " " + Version;
        }
    }
}

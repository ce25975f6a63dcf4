/*
 * Describes one mod that a server setup needs and derives display state from it. Assigning Name
 * checks whether that file exists in the mods folder of the library cache. The drop and text
 * properties then follow from Installed and Bundled.
 */
using RenroLor.tools;
using System;
using RenroLor.launcher;
using RenroLor.launcher.profile;

namespace RenroLor.launcher.profile.serverSetup
{
    public class ModRequirement
    {
        private String name;
        public String Name
        {
            get { return name; }
            // Setting Name refreshes Installed, so Installed reflects the disk as of the last Name
            // assignment or checkInstalled call.
            set { name = value; checkInstalled(); }
        }
        public String DownloadURL { get; set; }
        public bool Bundled { get; set; }
        public bool Installed { get; set; }

        internal void checkInstalled() {
            Installed = System.IO.File.Exists(MCPaths.getLibraryCache() + @"\mods\" + Name);
        }

        public String DropText {
            get { return "Drag and drop " + Name + " here!"; }
        }
        public bool ShowDrop {
            get { return !Bundled && !Installed; }
        }
        public bool ShowText {
            get { return Bundled || Installed; }
        }
        public String InstallText
        {
            get
            {
                // Installed takes priority, so a mod that is both bundled and installed shows
                // "Installed!".
                if (Installed)
                    return "Installed!";
                else if (Bundled)
                    return "Bundled";
                else
                    return "";
            }
        }
    }
}

/*
 * Groups what a server setup requires: the Velrora and Forge values, whether Forge is bundled, its
 * file, and the required mods.
 */
using RenroLor.tools;
using System;
using System.Collections.Generic;
using RenroLor.launcher;

namespace RenroLor.launcher.profile.serverSetup
{
    public class Requirements
    {
        public String Velrora { get; set; }
        public String Forge { get; set; }
        public bool ForgeBundled { get; set; }
        public String ForgeFile { get; set; }
        public List<ModRequirement> Mods { get; set; }
    }
}

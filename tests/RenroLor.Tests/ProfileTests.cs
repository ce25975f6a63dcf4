/*
 * Puts a mod jar in the library cache's mods folder, installs it into a new profile, and checks
 * the copied file. It also checks the list text "name version" and that ContainsMod matches on
 * both name and version.
 */
using System.IO;
using RenroLor.launcher.profile;
using RenroLor.tools;
using Xunit;

namespace RenroLor.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void ModInstallsFromTheLibraryCacheAndIsListed()
        {
            string cached = MCPaths.getLibraryCache() + @"\mods\" + "extra-1.0.jar";
            FileChecker.CreateDirectories(cached);
            File.WriteAllText(cached, "mod");
            Profile profile = new Profile { Name = "Mod Test" };
            Mod mod = new Mod { Name = "extra-1.0.jar", Version = "1.0" };

            mod.Install(profile);
            profile.Mods.Add(mod);

            Assert.Equal("mod", File.ReadAllText(profile.Location + @"\mods\" + "extra-1.0.jar"));
            Assert.Equal(new[] { "extra-1.0.jar 1.0" }, profile.GetModsList());
            Assert.True(profile.ContainsMod(new Mod { Name = "extra-1.0.jar", Version = "1.0" }));
            Assert.False(profile.ContainsMod(new Mod { Name = "extra-1.0.jar", Version = "2.0" }));
        }
    }
}

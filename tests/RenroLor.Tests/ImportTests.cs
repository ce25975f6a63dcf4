/*
 * Zips a Forge installer and two Velrora mod jars, adds them through the install managers, then
 * looks them up with fresh managers. The lookups check the stored Forge version JSON, the
 * universal jar, and each Velrora install's Minecraft and Forge versions.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using RenroLor.launcher.forgeInstalls;
using RenroLor.launcher.velroraInstalls;
using RenroLor.minecraft.version;
using RenroLor.tools;
using Xunit;

namespace RenroLor.Tests
{
    public class ImportTests
    {
        [Fact]
        public void AddedForgeInstallersAndVelroraJarsAreFoundAgain()
        {
            string installer = TestEnvironment.Zip(TestEnvironment.Root + "/import/forge-installer.jar", new Dictionary<string, string>
            {
                ["install_profile.json"] = "{\"install\": {\"path\": \"net.minecraftforge:forge:1.12.2-14.23.5.2847\", \"minecraft\": \"1.12.2\","
                    + "\"filePath\": \"forge-universal.jar\"}, \"versionInfo\": {\"id\": \"1.12.2-forge\", \"libraries\": []}}",
                ["forge-universal.jar"] = "universal"
            });
            string velrora = TestEnvironment.Zip(TestEnvironment.Root + "/import/Velrora-5.0.jar", new Dictionary<string, string>
            {
                ["mcmod.info"] = "[{\"modid\": \"velrora\", \"version\": \"5.0\", \"mcversion\": \"1.12.2\", \"forgeversion\": \"1.12.2-14.23.5.2847\"}]"
            });
            string velroraList = TestEnvironment.Zip(TestEnvironment.Root + "/import/Velrora-6.0.jar", new Dictionary<string, string>
            {
                ["mcmod.info"] = "[{\"modid\": \"velrora\", \"version\": \"6.0\", \"mcversion\": \"1.12.2\", \"forgeversion\": [\"1.12.2-a\", \"1.12.2-b\"]}]"
            });

            // Separate manager instances are used for adding and for reading back, so the lookups
            // cannot rely on state held by the instance that did the adding.
            new ForgeInstallManager().Add(installer);
            new VelroraInstallManager().Add(velrora);
            new VelroraInstallManager().Add(velroraList);

            ForgeInstall forge = new ForgeInstallManager().Get("1.12.2-14.23.5.2847");
            ForgeVersion data = JsonConvert.DeserializeObject<ForgeVersion>(File.ReadAllText(forge.JsonLocation));
            Assert.Equal("1.12.2", data.Install.Minecraft);
            // The universal jar is expected in the library cache at the Maven path of
            // install.path, with the text that was zipped into it.
            Assert.Equal("universal", File.ReadAllText(new Artifact(data.Install.Path).getLocalPath(MCPaths.getLibraryCache() + "\\")));

            VelroraInstallManager manager = new VelroraInstallManager();
            VelroraInstall install = manager.Get("5.0");
            Assert.Equal("1.12.2", install.MinecraftVersion);
            Assert.Equal("1.12.2-14.23.5.2847", install.BaseForgeVersion);
            Assert.True(File.Exists(install.Location));
            // When mcmod.info gives forgeversion as an array, BaseForgeVersion stays null and the
            // values are kept in order as PossibleForgeVersions.
            Assert.Null(manager.Get("6.0").BaseForgeVersion);
            Assert.Equal(new[] { "1.12.2-a", "1.12.2-b" }, manager.Get("6.0").PossibleForgeVersions);
        }
    }
}

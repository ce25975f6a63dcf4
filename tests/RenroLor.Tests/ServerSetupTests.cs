/*
 * Checks what ServerSetup leaves in a fresh Profile folder: files pulled from its archive, the NBT
 * server list in servers.dat, and the resource pack line in options.txt. Each test writes its
 * starting state to disk, calls one install method on a ServerSetup that has only the relevant
 * property set, then reads the files back and compares them exactly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using fNbt;
using RenroLor.launcher.profile;
using RenroLor.launcher.profile.serverSetup;
using RenroLor.tools;
using Xunit;

namespace RenroLor.Tests
{
    public class ServerSetupTests
    {
        [Fact]
        public void ExtractExtrasPutsConfigStyleAndBannerIntoTheProfile()
        {
            Profile profile = new Profile { Name = "Extras Test" };
            // The archive holds setup.json next to the extras; nested config paths such as
            // config/sub/b.cfg are expected to keep their subfolder under the profile's config
            // folder.
            var setup = new ServerSetup
            {
                FileLocation = TestEnvironment.Zip(TestEnvironment.Root + "/setup/extras.zip", new Dictionary<string, string>
                {
                    ["setup.json"] = "{}",
                    ["config/a.cfg"] = "a",
                    ["config/sub/b.cfg"] = "b",
                    ["style.xaml"] = "<ResourceDictionary/>",
                    ["banner.png"] = "png"
                })
            };

            setup.ExtractExtras(profile);

            // The expected paths are joined with backslashes, so the assertions rely on Windows
            // path separators.
            Assert.Equal("a", File.ReadAllText(Path.Combine(profile.Location + @"\config\", "a.cfg")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(profile.Location + @"\config\", @"sub\b.cfg")));
            Assert.Equal("<ResourceDictionary/>", File.ReadAllText(profile.Location + @"\style.xaml"));
            Assert.Equal("png", File.ReadAllText(profile.Location + @"\banner.png"));
        }

        [Fact]
        public void InstallServersAddsNewServersAndRewritesMatchesKeepingOtherTags()
        {
            Profile profile = new Profile { Name = "Servers Test" };
            FileChecker.CreateDirectories(profile.Location + @"\servers.dat");
            NbtFile existing = new NbtFile();
            NbtList list = new NbtList("servers");
            // The three existing entries cover each case: the first shares its IP with the new
            // "Main", the second shares its name with the new "Hub" but has another IP, and the
            // third matches nothing.
            foreach (var (name, ip) in new[] { ("Old Name", "play.example"), ("Hub", "old.example"), ("Other", "other.example") })
            {
                NbtCompound server = new NbtCompound();
                server.Add(new NbtString("name", name));
                server.Add(new NbtString("ip", ip));
                server.Add(new NbtString("icon", name + " icon"));
                list.Add(server);
            }
            existing.RootTag.Add(list);
            existing.SaveToFile(profile.Location + @"\servers.dat", NbtCompression.None);
            var setup = new ServerSetup
            {
                Servers = new List<ServerInfo>
                {
                    new ServerInfo { Name = "Main", IP = "play.example" },
                    new ServerInfo { Name = "Hub", IP = "hub.example" },
                    new ServerInfo { Name = "New", IP = "new.example" }
                }
            };

            setup.InstallServers(profile);

            NbtFile written = new NbtFile();
            written.LoadFromFile(profile.Location + @"\servers.dat");
            // The null-conditional is needed because an appended server has no icon tag, so
            // s["icon"] is null and the string ends with an empty part.
            var servers = ((NbtList)written.RootTag["servers"]).Cast<NbtCompound>()
                .Select(s => s["name"].StringValue + "|" + s["ip"].StringValue + "|" + s["icon"]?.StringValue);
            // Matched entries keep their position and their icon tag but take the new name and IP,
            // e.g. "Old Name" at play.example becomes "Main|play.example|Old Name icon"; the
            // unmatched "Other" stays as it was, and "New" is added last as "New|new.example|".
            Assert.Equal(new[] { "Main|play.example|Old Name icon", "Hub|hub.example|Hub icon", "Other|other.example|Other icon", "New|new.example|" }, servers);
        }

        [Fact]
        public void InstallResourcePacksListsActivatedPacksThatExist()
        {
            Profile profile = new Profile { Name = "Packs Test" };
            string packs = profile.Location + @"\resourcepacks\";
            FileChecker.CreateDirectories(packs + "A.zip");
            // A.zip and C.zip exist on disk and B.zip does not, so existence and activation can be
            // checked separately.
            File.WriteAllText(packs + "A.zip", "");
            File.WriteAllText(packs + "C.zip", "");
            File.WriteAllLines(profile.Location + @"\options.txt", new[] { "fov:70", "resourcePacks:[\"old.zip\"]", "lang:en_us" });
            var setup = new ServerSetup
            {
                ResourcePacks = new List<ResourcePack>
                {
                    new ResourcePack { Name = "A.zip", Activated = true },
                    new ResourcePack { Name = "B.zip", Activated = true },
                    new ResourcePack { Name = "C.zip", Activated = false }
                }
            };

            setup.InstallResourcePacks(profile);

            // Only A.zip is listed: B.zip is activated but missing and C.zip exists but is not
            // activated. The old list is replaced outright, and the lines around it keep their
            // text and order.
            Assert.Equal(new[] { "fov:70", "resourcePacks:[\"A.zip\"]", "lang:en_us" }, File.ReadAllLines(profile.Location + @"\options.txt"));
        }
    }
}

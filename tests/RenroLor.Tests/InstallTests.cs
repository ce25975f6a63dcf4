/*
 * Tests install steps and version helpers against a local file server. They cover asset and
 * client-jar downloads, version JSON fetching and library merging, library paths, rules and
 * download URLs, and jar checksum validation. Each test points the MojangConstants URLs at the
 * server it starts and writes its files under TestEnvironment.Root.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RenroLor.minecraft;
using RenroLor.minecraft.version;
using RenroLor.tools;
using RenroLor.tools.tasks;
using Xunit;

namespace RenroLor.Tests
{
    public class InstallTests
    {
        /// <summary>
        /// Gives the lowercase hex SHA-1 of the UTF-8 text, which is 40 hex digits. Asset hashes
        /// and the checksums lines in these tests use this form.
        /// </summary>
        private static string sha1(string text) => System.Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLower();

        [Fact]
        public async Task InstallAssetsFetchesEveryObjectAndKeepsOneOfTheRightSize()
        {
            using FileServer server = new FileServer();
            MojangConstants.assetsIndexes = server.Url + "indexes/";
            MojangConstants.assets = server.Url + "objects/";
            string a = sha1("first"), b = sha1("second");
            server.Add("indexes/test.json", "{\"objects\": {\"sounds/a.ogg\": {\"hash\": \"" + a + "\", \"size\": 5}, \"lang/b.lang\": {\"hash\": \"" + b + "\", \"size\": 6}}}");
            // Each object is served under a folder named for the first two hex digits of its hash,
            // followed by the full hash.
            server.Add("objects/" + a.Substring(0, 2) + "/" + a, "first");
            server.Add("objects/" + b.Substring(0, 2) + "/" + b, "second");
            string location = TestEnvironment.Root + "/assets-test";
            string kept = location + @"\assets\objects\" + b.Substring(0, 2) + @"\" + b;
            FileChecker.CreateDirectories(kept);
            // The kept file has the expected size of 6 bytes but different content. It stays
            // "SECOND" only if a present file of the right size is kept without checking its hash.
            File.WriteAllText(kept, "SECOND");

            var version = new ForgeVersion { VersionInfo = new VersionInfo { Assets = "test" } };
            await new InstallAssets(version, location).run(new NullProgress(), CancellationToken.None);

            Assert.Equal("first", File.ReadAllText(location + @"\assets\objects\" + a.Substring(0, 2) + @"\" + a));
            Assert.Equal("SECOND", File.ReadAllText(kept));
            Assert.Equal(0, server.Count("objects/" + b.Substring(0, 2) + "/" + b));

            server.Add("indexes/absent.json", "{\"objects\": {\"c\": {\"hash\": \"" + sha1("absent") + "\", \"size\": 6}}}");
            version.VersionInfo.Assets = "absent";
            // The index names an object the server does not have, so run must throw instead of
            // finishing.
            await Assert.ThrowsAnyAsync<System.Exception>(() => new InstallAssets(version, location).run(new NullProgress(), CancellationToken.None));
        }

        [Fact]
        public async Task InstallMCJarDownloadsTheClientOnceWhileItsMd5MatchesTheETag()
        {
            using FileServer server = new FileServer();
            MojangConstants.versions = server.Url + "versions/";
            server.Add("versions/1.12.2/1.12.2.jar", "client jar");
            string location = TestEnvironment.Root + "/mcjar-test";
            // Only the ID is set. The served path 1.12.2/1.12.2.jar shows the installer is
            // expected to derive 1.12.2 from this ID.
            var version = new ForgeVersion { VersionInfo = new VersionInfo { ID = "1.12.2-forge1.12.2-14.23.5.2847" } };

            await new InstallMCJar(version, location).run(new NullProgress(), CancellationToken.None);
            Assert.Equal("client jar", File.ReadAllText(location + "\\bin\\minecraft.jar"));
            int afterFirst = server.Count("versions/1.12.2/1.12.2.jar");

            await new InstallMCJar(version, location).run(new NullProgress(), CancellationToken.None);
            Assert.Equal(afterFirst + 1, server.Count("versions/1.12.2/1.12.2.jar"));

            var absent = new ForgeVersion { VersionInfo = new VersionInfo { ID = "1.7.10-forge" } };
            await Assert.ThrowsAnyAsync<System.Exception>(() => new InstallMCJar(absent, location).run(new NullProgress(), CancellationToken.None));
        }

        [Fact]
        public void GetVersionDownloadsAMissingJsonAndCombineWithJoinsLibraries()
        {
            using FileServer server = new FileServer();
            MojangConstants.versions = server.Url + "versions/";
            server.Add("versions/1.12.2/1.12.2.json", "{\"id\": \"1.12.2\", \"assets\": \"1.12\", \"mainClass\": \"net.minecraft.client.main.Main\","
                + "\"libraries\": [{\"name\": \"a:shared:1\"}, {\"name\": \"a:vanilla:1\"}]}");
            // After the call, GetVersion must have written the downloaded JSON to this path.
            string path = TestEnvironment.Root + "/indexes/1.12.2.json";

            VersionInfo vanilla = VersionInfo.GetVersion("1.12.2", path);
            Assert.True(File.Exists(path));
            Assert.Equal("1.12", vanilla.Assets);

            var forge = new VersionInfo { ID = "forge", MainClass = "launchwrapper", Libraries = new List<Library> { new Library { Name = "f:forge:1" }, new Library { Name = "a:shared:1" } } };
            // Forge has [f:forge:1, a:shared:1] and vanilla has [a:shared:1, a:vanilla:1]. The
            // duplicate a:shared:1 is skipped, giving three names with forge's first. MainClass
            // stays forge's, and forge keeps its own 2 entries because combined works on a copy of
            // the list.
            VersionInfo combined = forge.CombineWith(vanilla);
            Assert.Equal("launchwrapper", combined.MainClass);
            Assert.Equal(new[] { "f:forge:1", "a:shared:1", "a:vanilla:1" }, combined.Libraries.Select(l => l.Name));
            Assert.Equal(2, forge.Libraries.Count);
        }

        [Fact]
        public void LibraryResolvesPathNativesRulesAndDownloadUrl()
        {
            var library = JsonConvert.DeserializeObject<Library>("{\"name\": \"org.lwjgl.lwjgl:lwjgl-platform:2.9.4\", \"url\": \"https://forge/maven/\","
                + "\"natives\": {\"windows\": \"natives-windows-${arch}\"}, \"rules\": [{\"action\": \"allow\"}, {\"action\": \"disallow\", \"os\": {\"name\": \"osx\"}}]}");
            Assert.Equal("org/lwjgl/lwjgl/lwjgl-platform/2.9.4/lwjgl-platform-2.9.4.jar", library.getArtifactPath());
            // A natives classifier is appended to the file name after the version, and ${arch} is
            // left unexpanded.
            Assert.Equal("org/lwjgl/lwjgl/lwjgl-platform/2.9.4/lwjgl-platform-2.9.4-natives-windows-${arch}.jar", library.getArtifactPath(library.Natives.Windows));
            // These expectations hold for Windows. Allow-all followed by disallow-osx installs, an
            // added disallow-windows stops it, and an allow limited to osx leaves no rule that
            // allows Windows.
            Assert.True(library.shouldInstall());
            library.Rules.Add(new Rule { Action = "disallow", Os = new OS { Name = "windows" } });
            Assert.False(library.shouldInstall());
            library.Rules = new List<Rule> { new Rule { Action = "allow", Os = new OS { Name = "osx" } } };
            Assert.False(library.shouldInstall());

            using FileServer server = new FileServer();
            server.Add("mirrors.list", "Mirror One!img!click!https://mirror/maven/\n");
            var version = new ForgeVersion { Mirrors = Mirror.GetFromSite(server.Url + "mirrors.list") };
            // Mirrors are fetched but none is chosen, so the library's own url is the base.
            Assert.Equal("https://forge/maven/a/b.jar", library.getDownloadUrl("a/b.jar", version));
            version.Mirror = version.Mirrors.Single();
            // Once a mirror is chosen, its URL replaces the library's url as the base.
            Assert.Equal("https://mirror/maven/a/b.jar", library.getDownloadUrl("a/b.jar", version));
            // A library without a url falls back to libraries.minecraft.net.
            Assert.Equal("https://libraries.minecraft.net/a/b.jar", new Library { Name = "a:b:1" }.getDownloadUrl("a/b.jar", version));
        }

        [Fact]
        public void ValidateJarChecksTheJarsChecksumsFile()
        {
            string checksums = sha1("class a") + " a.class\n" + sha1("class b") + " b.class\n";
            var entries = new Dictionary<string, string> { ["a.class"] = "class a", ["b.class"] = "class b", ["checksums.sha1"] = checksums };
            string good = TestEnvironment.Zip(TestEnvironment.Root + "/jars/good.jar", entries);
            entries["b.class"] = "class B";
            string changed = TestEnvironment.Zip(TestEnvironment.Root + "/jars/changed.jar", entries);
            // Only the SHA-1 of the whole checksums.sha1 entry is a known signature. Each line of
            // that entry pairs a file's SHA-1 with the file's name.
            var signatures = new List<string> { sha1(checksums) };

            Assert.True(FileChecker.ValidateJar(new NullProgress(), good, signatures));
            // changed.jar carries the same checksums.sha1, so its signature still matches, but
            // b.class no longer matches its listed hash.
            Assert.False(FileChecker.ValidateJar(new NullProgress(), changed, signatures));
            // good.jar is refused when the hash of its checksums file is not among the signatures.
            Assert.False(FileChecker.ValidateJar(new NullProgress(), good, new List<string> { sha1("other") }));
            // Opening good.jar with FileShare.None succeeds only if ValidateJar has released its
            // handle on the file.
            File.Open(good, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
    }
}

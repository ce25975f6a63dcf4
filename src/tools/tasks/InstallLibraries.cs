/*
 * Makes sure every library a version needs is present in the shared library cache, and puts
 * Windows native binaries into bin\natives under the install location. The natives folder is
 * deleted first, so after a run it holds only what this run extracts. Each library from the
 * combined version info that passes the filter gets an artifact path and download URL. Its cached
 * copy is then validated and downloaded again if the check fails. A packed .pack.xz jar is
 * unpacked by an external Java process, and a native jar is extracted. Progress is reported once
 * per library.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RenroLor.launcher;
using RenroLor.minecraft;
using RenroLor.minecraft.version;

namespace RenroLor.tools.tasks {
    internal class InstallLibraries : InstallBase {
        private ForgeVersion version;
        private VersionInfo info;

        public InstallLibraries(ForgeVersion version, VersionInfo info, String location) : base(location) {
            this.version = version;
            this.info = info;
        }

        public override async Task run(InstallProgress progress, CancellationToken ct) {

            ct.ThrowIfCancellationRequested();
            // The folder is cleared so that natives left from an earlier install do not mix with
            // the ones extracted below.
            if (Directory.Exists($"{this.location}\\bin\\natives")) {
                Directory.Delete($"{this.location}\\bin\\natives", true);
            }

            int curVal = 0;
            // The loop walks the libraries of this info combined with the Forge version's own
            // info.
            VersionInfo combined = this.info.CombineWith(this.version.VersionInfo);
            
            foreach (Library library in combined.Libraries) {
                // "&&" binds tighter than "||". A library is skipped when it has a Url but is not
                // client-required, or when shouldInstall() returns false.
                if ((library.Url != null) && !library.Clientreq || !library.shouldInstall()) {
                    continue;
                }

                // get path to the jar and natives folder
                String nativeFolder = null;
                String installPath = null;
                String jarPath = null;
                if (library.Natives != null) {
                    // Only a Windows native classifier is looked at; when there is none, the
                    // library is handled as a plain jar and nothing is extracted.
                    nativeFolder = library.Natives.Windows;
                    if(nativeFolder != null) {
                        installPath = $@"{this.location}\bin\natives\";
                    }
                }                
                
                // The native classifier, if any, becomes part of the artifact path, and "${arch}"
                // is replaced with the current architecture in both the path and the URL.
                jarPath = library.getArtifactPath(nativeFolder).Replace("${arch}", MojangConstants.Architecture);
                if (library.Clientreq) {
                    // Client-required libraries are fetched in packed form and unpacked after
                    // download, so the cache holds both the .pack.xz file and the plain jar.
                    jarPath += ".pack.xz";
                }

                String downloadUrl = library.getDownloadUrl(jarPath, this.version).Replace("${arch}", MojangConstants.Architecture);
                
                String localJarPath = MCPaths.getLibraryCache() + "\\" + jarPath;

                FileChecker.CreateDirectories(localJarPath);

                bool validated = false;

                if (library.Clientreq && library.CheckSums != null)
                {
                    // validate the checksum of the unpacked jar
                    validated = FileChecker.ValidateJar(progress, localJarPath.Replace(".pack.xz", ""), library.CheckSums);
                }
                else
                {
                    // validate the etag of the jar
                    validated = FileChecker.md5Equals(progress, FileChecker.getETag(downloadUrl), localJarPath);
                }

                ct.ThrowIfCancellationRequested();
                // A download happens when validation failed, or when a client-required library's
                // unpacked jar is missing even though the checksum step passed.
                if (!validated || library.Clientreq && !File.Exists(localJarPath.Replace(".pack.xz", "")))
                {
                    try
                    {
                        DownloadFile downloadFile = new DownloadFile(progress, downloadUrl, localJarPath);
                        if (!await downloadFile.run(ct))
                        {
                            throw new Exception("Failed to download " + downloadUrl);
                        }
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Failed to download " + downloadUrl);
                        // The exception is rethrown after logging, so one failed library stops the
                        // whole task.
                        throw;
                    }

                    if (library.Clientreq) {
                        ct.ThrowIfCancellationRequested();
                       
                        ProcessStartInfo startinfo = new ProcessStartInfo();
                        string exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";
                        string extract_jar_location = exeFolder + "extract.jar";
                        string xz_jar_location = exeFolder + "xz-1.0.jar";
                        // This runs "java -cp extract.jar;xz-1.0.jar Main <packed> <unpacked>".
                        // Both jars are expected next to the launcher executable, and ";" is the
                        // Windows classpath separator.
                        startinfo.Arguments = "-cp \"" + extract_jar_location + ";" + xz_jar_location + "\" Main \"" + localJarPath + "\" \"" + localJarPath.Replace(".pack.xz", "") + "\"";
                        startinfo.FileName = MainWindow.Instance.javaPath;
                        startinfo.WindowStyle = ProcessWindowStyle.Hidden;
                        startinfo.CreateNoWindow = true;
                        startinfo.RedirectStandardError = true;
                        startinfo.UseShellExecute = false;

                        using (Process p = Process.Start(startinfo)) {
                            // Standard error is read to the end before WaitForExit, so the child
                            // process cannot block on a full error pipe.
                            var error = p.StandardError.ReadToEnd();
                            p.WaitForExit();
                            if(p.ExitCode != 0) {
                                Console.WriteLine(error);
                                throw new Exception("Failed to unpack " + Path.GetFileName(localJarPath) + ": " + error);
                            }
                        }
                    }  
                }

                if (nativeFolder != null) {
                    ct.ThrowIfCancellationRequested();
                    progress.ReportProgress("Extracting Jar: " + Path.GetFileName(localJarPath), 0);

                    // The extraction opens the downloaded localJarPath. For a native library this
                    // has no .pack.xz suffix unless it is also client-required.
                    using (ZipArchive jarArchive = ZipFile.OpenRead(localJarPath)) {
                        FileChecker.CreateDirectories(installPath);

                        String nativeRoot = Path.GetFullPath(installPath);
                        foreach (var entry in jarArchive.Entries) {
                            // Directory entries (empty Name) and the jar manifest are not written
                            // out.
                            if (entry.Name != "" && entry.Name != "MANIFEST.MF") {
                                String destinationPath = Path.GetFullPath(Path.Combine(installPath, entry.FullName));
                                // Entries whose resolved path falls outside the natives folder,
                                // such as "../x.dll", are skipped.
                                if (!destinationPath.StartsWith(nativeRoot, StringComparison.OrdinalIgnoreCase)) {
                                    continue;
                                }
                                FileChecker.CreateDirectories(destinationPath);
                                // Existing files are overwritten, so when two native jars contain
                                // the same file name, the one extracted later wins.
                                entry.ExtractToFile(destinationPath, true);
                            }
                        }
                    }
                    progress.ReportProgress("Extracting Jar: " + Path.GetFileName(localJarPath), 100);
                }

                // As with the assets, the percentage uses the count before incrementing, e.g. the
                // fifth of 40 libraries reports 4/40*100 = 10.
                progress.ReportProgressTitle("Installing Libraries", (int)(((float)curVal / combined.Libraries.Count) * 100));
                curVal++;
            }
        }
    }
}

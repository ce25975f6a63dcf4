/*
 * Installs the game's asset files for a Forge version under the install location. It first makes
 * sure the asset index JSON is present, downloading it only when the file is missing, and then
 * walks the index's objects map. Each object whose file is missing or has a different size is
 * fetched into a store keyed by its hash. Cancellation is checked before each object, and title
 * progress is reported after each one.
 */
using RenroLor.launcher;
using RenroLor.minecraft;
using RenroLor.minecraft.version;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace RenroLor.tools.tasks {
    public class InstallAssets : InstallBase {
        ForgeVersion version;

        public InstallAssets(ForgeVersion version, string location) : base(location) {
            this.version = version;
        }

        public override async Task run(InstallProgress progress, CancellationToken ct) {
            string indexName = version.VersionInfo.Assets;
            // A version that names no asset set falls back to the "legacy" index, for both the
            // file name and the download URL.
            if (indexName == null || indexName == "") {
                indexName = "legacy";
            }

            string assetsIndexLocation = this.location + @"\assets\indexes\" + indexName + ".json";
            string assetsIndexUrl = MojangConstants.getAssetsIndex(indexName);
            // An index that already exists on disk is reused without any check.
            if (!File.Exists(assetsIndexLocation))
            {
                DownloadFile downloadFile = new DownloadFile(progress, assetsIndexUrl, assetsIndexLocation);
                if (!await downloadFile.run(ct)) {
                    throw new Exception("Failed to download " + assetsIndexUrl);
                }
            }

            ct.ThrowIfCancellationRequested();
            String content;
            using (StreamReader reader = new StreamReader(new FileStream(assetsIndexLocation, FileMode.Open))) {
                content = reader.ReadToEnd();
            }
            dynamic jObject = Newtonsoft.Json.Linq.JToken.Parse(content);
            dynamic assetsIndex = jObject.objects;
            if (assetsIndex == null) {
                throw new Exception("The assets index was invalid.");
            }
            int t = 0;
            // The cast requires "objects" to be a JSON object, because each entry is read as a
            // name/value pair below.
            int count = ((Newtonsoft.Json.Linq.JObject)assetsIndex).Count;
            foreach (dynamic asset in assetsIndex) {
                ct.ThrowIfCancellationRequested();
                dynamic fullfilename = asset.Name;
                dynamic valueItem = asset.Value;
                String fileSHA1 = valueItem.hash;
                long sizeInBytes = valueItem.size;
                String resourceURL = MojangConstants.getResourceUrl(fileSHA1);
                // Objects are stored under a folder named by the first two characters of the hash,
                // e.g. hash "ab12…" goes to objects\ab\ab12….
                String objectPath = location + @"\assets\objects\" + fileSHA1.Substring(0, 2) + @"\" + fileSHA1;
         
                String fileName = (string)fullfilename;
                // This keeps only the last path segment, e.g. "sounds/ambient/cave1.ogg" becomes
                // "cave1.ogg", which is then handed to the download.
                fileName = fileName.Substring(fileName.LastIndexOf("/") + 1);
                
                bool needsDownload = true;
                if (File.Exists(objectPath)) {
                    // Only the size is compared, so an existing file of the right length is kept
                    // without hashing it.
                    needsDownload = new FileInfo(objectPath).Length != sizeInBytes;
                }
                if (needsDownload) {                      
                    DownloadFile downloadFile = new DownloadFile(progress, resourceURL, objectPath, sizeInBytes, fileName);
                    if (!await downloadFile.run(ct)) {
                        throw new Exception("Failed to download " + resourceURL);
                    }
                }

                // The percentage uses t before it is incremented, e.g. the third of 200 assets
                // reports 2/200*100 = 1.
                progress.ReportProgressTitle("Installing Assets", (int)((float)t / count * 100));
                t++;
            }
        }
    }
}

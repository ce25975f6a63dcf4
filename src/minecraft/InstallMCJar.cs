/*
 * Makes sure a version's jar exists and is valid at bin\minecraft.jar under the install location,
 * downloading it only when the file on disk fails validation. The part of the version ID before
 * the first hyphen picks the download URL. FileChecker compares the local file with the server's
 * ETag, and DownloadFile fetches the file if needed; both report to the same progress object.
 */
using RenroLor.launcher;
using RenroLor.minecraft.version;
using RenroLor.tools;
using RenroLor.tools.tasks;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace RenroLor.minecraft
{
    class InstallMCJar : InstallBase
    {
        private ForgeVersion version;

        public InstallMCJar(ForgeVersion version, string location) : base(location)
        {
            this.version = version;
        }

        /// <summary>
        /// Example: an ID of "1.7.10-abc" splits into "1.7.10", which names the jar to fetch. A
        /// failed download throws instead of returning, so the caller sees the install step fail;
        /// cancellation surfaces as OperationCanceledException.
        /// </summary>
        public override async Task run(InstallProgress progress, CancellationToken ct)
        {
            String[] split = version.VersionInfo.ID.Split('-');
            string url = MojangConstants.getVersionDownload(split[0]);
            string destPath = this.location + "\\bin\\minecraft.jar";

            ct.ThrowIfCancellationRequested();

            // The ETag request is made before the comparison. When it yields no 32-character tag,
            // md5Equals instead accepts any existing file that opens as a zip.
            bool validation = FileChecker.md5Equals(progress, FileChecker.getETag(url), destPath);

            if (validation)
            {
                return;
            }

            ct.ThrowIfCancellationRequested();

            DownloadFile df = new DownloadFile(progress, url, destPath);

            if (!await df.run(ct))
            {
                throw new Exception("Failed to download " + url);
            }
        }
    }
}

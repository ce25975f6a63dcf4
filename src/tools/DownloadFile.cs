/*
 * Downloads one URL to a local path with WebClient, creating the parent folder first. It can also
 * reject the result when the file's byte length differs from an expected size. The synchronous run
 * blocks and reports nothing. The async run forwards percentage updates to an InstallProgress
 * under a short display name and ties a CancellationToken to WebClient cancellation. Both runs
 * return false on failure instead of throwing, except that the async run throws
 * OperationCanceledException once its token is cancelled. The static client field lets Cancel
 * reach the client that the async run most recently assigned.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Threading.Tasks;
using RenroLor.launcher;
using System.Threading;

namespace RenroLor.tools
{
    public class DownloadFile
    {
        private string url;
        private string destination;

        /// <summary>
        /// Set only by the size-taking constructors; while it is false, size is ignored.
        /// </summary>
        private bool checkSize;
        private long size;
        /// <summary>
        /// Optional label shown in progress text in place of a name taken from the URL.
        /// </summary>
        private string dlName;

        private InstallProgress progress;

        private static WebClient client;

        public DownloadFile(InstallProgress progress, string url, string destination)
        {
            this.progress = progress;
            this.url = url;
            this.destination = destination;
        }

        public DownloadFile(InstallProgress progress, string url, string destination, long size)
            : this(progress, url, destination)
        {
            this.checkSize = true;
            this.size = size;
        }

        public DownloadFile(InstallProgress progress, string url, string destination,
            long size, string dlName) : this(progress, url, destination, size)
        {
            this.dlName = dlName; 
        }

        internal bool run()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // A null proxy makes WebClient connect directly, without system proxy
                    // detection.
                    client.Proxy = null;
                    FileChecker.CreateDirectories(this.destination);
                    client.DownloadFile(url, destination);

                    // The size check runs after the file is written, so a file of the wrong size
                    // stays on disk while false is returned.
                    if (checkSize)
                    {
                        if (new FileInfo(destination).Length != size)
                        {
                            throw new Exception("Incorrect file size");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        internal async Task<bool> run(CancellationToken ct)
        {
            try
            {
                using (client = new WebClient())
                {
                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(progressChanged);
                    client.Proxy = null;
                    FileChecker.CreateDirectories(this.destination);
                    ct.ThrowIfCancellationRequested();
                    // The registration makes token cancellation abort the transfer, and it is
                    // disposed once the await finishes, so later cancellation does not reach this
                    // client.
                    using (ct.Register(client.CancelAsync))
                        await client.DownloadFileTaskAsync(url, destination);
                    if (checkSize)
                    {
                        if (new FileInfo(destination).Length != size)
                        {
                            throw new Exception("Incorrect file size");
                        }
                    }
                    client.Dispose();
                }
            }
            catch (Exception e)
            {
                // Any failure after the token is cancelled becomes OperationCanceledException
                // instead of false, which lets callers tell cancellation apart from a failed
                // download.
                ct.ThrowIfCancellationRequested();
                return false;
            }
            return true;
        }

        private void progressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (this.progress != null)
            {
                this.progress.ReportProgress("Downloading " + getFileFromURL(url), e.ProgressPercentage);
            }
        }

        /// <summary>
        /// Example: ".../1.7.10/1.7.10.jar" gives "1.7.10". Replace removes every ".jar" or
        /// ".pack.xz" occurrence in the name, not only a trailing one.
        /// </summary>
        public string getFileFromURL(string url)
        {
            if (dlName != null)
            {
                return dlName;
            }
            int begin = url.LastIndexOf("/");
            return url.Substring(begin + 1).Replace(".jar", "").Replace(".pack.xz", "");
        }

        /// <summary>
        /// Returns true only for an echo reply with Success status; failures of Ping.Send itself
        /// propagate as exceptions.
        /// </summary>
        public static bool pingURL(string url)
        {
            using (Ping pinger = new Ping())
            {
                PingReply reply = pinger.Send(url);
                if (reply.Status != IPStatus.Success) return false;
                else return true;
            }
        }

        /// <summary>
        /// Acts on the static client set by the async run; it does nothing if no async download has
        /// ever started.
        /// </summary>
        public static void Cancel()
        {
            if (client != null)
            {
                client.CancelAsync();
            }
        }
    }
}

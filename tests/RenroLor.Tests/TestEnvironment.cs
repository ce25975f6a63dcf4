/*
 * Shared setup for the tests: a temporary root folder per run, a module initializer that points
 * XDG_CONFIG_HOME into it before any test code runs, a free-port finder, a zip builder, a progress
 * sink that ignores every call, and a small in-memory HTTP server. The assembly attribute turns
 * off parallel test runs, since the tests share this root and the environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using RenroLor.launcher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenroLor.Tests
{
    static class TestEnvironment
    {
        /// <summary>
        /// The GUID gives every run its own folder, so leftovers from earlier runs are never read.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "renrolor-tests-" + Guid.NewGuid().ToString("N"));

        // MCPaths puts the base directory under the application data folder: point it at a fresh folder.
        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS pick a port; it is released by Stop before being
            // returned, so it is only free, not reserved.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Keys are entry paths inside the archive and values are written as text. Create mode
        /// needs the file not to exist yet.
        /// </summary>
        public static string Zip(string path, Dictionary<string, string> entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var entry in entries)
                {
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry(entry.Key).Open()))
                        w.Write(entry.Value);
                }
            }
            return path;
        }
    }

    /// <summary>
    /// Satisfies InstallProgress for install calls whose progress the tests ignore.
    /// </summary>
    class NullProgress : InstallProgress
    {
        public void ReportProgress(string status, int percent) { }
        public void ReportProgressTitle(string title, int percent) { }
        public void InstallFinished() { }
    }

    /// <summary>
    /// Serves files from memory on 127.0.0.1, with an MD5 ETag, and counts the requests for each path.
    /// </summary>
    sealed class FileServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly Dictionary<string, int> Requests = new Dictionary<string, int>();
        public readonly string Url;

        public FileServer()
        {
            Url = "http://127.0.0.1:" + TestEnvironment.FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            listener.BeginGetContext(serve, null);
        }

        public void Add(string path, string content) => Files[path] = Encoding.UTF8.GetBytes(content);

        public int Count(string path) => Requests.TryGetValue(path, out int n) ? n : 0;

        private void serve(IAsyncResult result)
        {
            HttpListenerContext context;
            // After Dispose closes the listener, the pending callback still runs and EndGetContext
            // throws; returning here ends the accept loop.
            try { context = listener.EndGetContext(result); } catch (Exception) { return; }
            // Listening resumes before this request is answered, so the next request can be
            // accepted while this one is served.
            listener.BeginGetContext(serve, null);
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            // Callbacks can run on different threads, so the counter update is locked; a path is
            // counted even when it ends in a 404.
            lock (Requests) Requests[path] = Count(path) + 1;
            if (Files.TryGetValue(path, out byte[] body))
            {
                // The ETag is the lowercase hex MD5 of the body, in quotes, so clients can compare
                // it against a local file's hash.
                context.Response.AddHeader("ETag", "\"" + Convert.ToHexString(MD5.HashData(body)).ToLower() + "\"");
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }

        public void Dispose() => listener.Close();
    }
}

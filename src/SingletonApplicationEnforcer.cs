/*
 * Lets only the first launched copy keep running. ShouldApplicationExit takes a named mutex: the
 * copy that creates it starts a background listener and keeps running, while a later copy connects
 * to the pipe with the same id, writes its arguments one per line, and reports that it should
 * exit. The listener accepts one client at a time, collects lines until that client closes the
 * pipe, and passes them to the delegate on the listener thread, not the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;

namespace RenroLor
{
    /// <summary>
    /// Keeps one running copy: the first owns a named mutex and listens on a named pipe; a later
    /// copy hands its command-line arguments to the first, whose delegate receives them.
    /// </summary>
    public class SingletonApplicationEnforcer
    {
        private readonly Action<IEnumerable<string>> processArgs;
        private readonly string applicationId;
        /// <summary>
        /// Kept in a field so the mutex stays referenced for as long as the enforcer lives.
        /// </summary>
        private Mutex mutex;

        public SingletonApplicationEnforcer(Action<IEnumerable<string>> processArgs, string applicationId)
        {
            this.processArgs = processArgs;
            this.applicationId = applicationId;
        }

        public bool ShouldApplicationExit()
        {
            bool createdNew;
            mutex = new Mutex(true, applicationId, out createdNew);
            if (createdNew)
            {
                new Thread(listen) { IsBackground = true }.Start();
                return false;
            }
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", applicationId, PipeDirection.Out))
            {
                // Waits up to 5000 milliseconds for the first copy's pipe; after that, Connect
                // throws a TimeoutException.
                client.Connect(5000);
                using (StreamWriter writer = new StreamWriter(client))
                {
                    foreach (string arg in Environment.GetCommandLineArgs().Skip(1))
                    {
                        writer.WriteLine(arg);
                    }
                }
            }
            return true;
        }

        private void listen()
        {
            while (true)
            {
                // A new server stream for each connection lets the next copy connect once the
                // previous one has finished.
                using (NamedPipeServerStream server = new NamedPipeServerStream(applicationId, PipeDirection.In))
                {
                    server.WaitForConnection();
                    List<string> args = new List<string>();
                    using (StreamReader reader = new StreamReader(server))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            args.Add(line);
                        }
                    }
                    processArgs(args);
                }
            }
        }
    }
}

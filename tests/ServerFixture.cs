using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KGnMntabBD.Tests
{
    /// <summary>
    /// Runs the stand-in server of stubs/MaintenanceServer under mono on a free port of this
    /// machine, and keeps the lines it prints.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly List<string> lines = new List<string>();
        private Process server;

        public ServerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start();
        }

        public int Port { get; private set; }

        /// <summary>
        /// Starts the stand-in and waits for its listening line; the lines of an earlier run are
        /// dropped.
        /// </summary>
        public void Start()
        {
            lock (lines)
            {
                lines.Clear();
            }
            string directory = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(directory, "stubs")))
            {
                directory = Path.GetDirectoryName(directory.TrimEnd('/'));
            }
            ManualResetEventSlim listening = new ManualResetEventSlim();
            server = new Process();
            server.StartInfo = new ProcessStartInfo("mono", "stubs/MaintenanceServer/bin/Debug/net48/MaintenanceServer.exe " + Port)
            {
                WorkingDirectory = directory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            server.OutputDataReceived += (sender, e) =>
            {
                lock (lines)
                {
                    lines.Add(e.Data);
                }
                if (e.Data != null && e.Data.StartsWith("Listening"))
                {
                    listening.Set();
                }
            };
            server.Start();
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30)))
            {
                throw new InvalidOperationException("The stand-in server did not start");
            }
        }

        /// <summary>
        /// Whether the server printed this line for a call it served, within a few seconds.
        /// </summary>
        public bool Served(string line)
        {
            return SpinWait.SpinUntil(() =>
            {
                lock (lines)
                {
                    return lines.Contains(line);
                }
            }, TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// A component connected to the stand-in, logged in as user when one is given.
        /// </summary>
        public KGnMntab Connect(string user = "tester")
        {
            KGnMntab component = new KGnMntab();
            component.Set_Appserver("localhost", Port.ToString());
            if (user != null)
            {
                object data;
                string error;
                component.ProgramLogin(new object[] { user, "secret" }, out data, out error);
            }
            return component;
        }

        public void Stop()
        {
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}

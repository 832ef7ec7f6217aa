using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace SAP.Connector.Tests
{
    /// <summary>
    /// Starts the backend stand-in (stubs/backend) on a free system number for a test class and
    /// stops it afterwards.
    /// </summary>
    public class BackendFixture : IDisposable
    {
        public const string User = "DEMO", Password = "secret";
        public readonly string SystemNumber;
        /// <summary>
        /// Field initializers run before the constructor body, so HttpPort and OutDir are set
        /// before Start uses them.
        /// </summary>
        public readonly int HttpPort = FreePort();
        public readonly string OutDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string options;
        private Process process;

        public BackendFixture() : this("") { }

        protected BackendFixture(string options)
        {
            SystemNumber = FreeSystemNumber();
            this.options = options;
            Start();
        }

        private void Start()
        {
            string exe = FindUp(Path.Combine("stubs", "backend", "bin", "Backend.exe"));
            // options goes last; for the plain fixture it is empty and leaves only a trailing
            // space.
            ProcessStartInfo info = new ProcessStartInfo("mono",
                string.Format("\"{0}\" --sysnr {1} --user {2}:{3} --out \"{4}\" --http {5} {6}", exe, SystemNumber, User, Password, OutDir, HttpPort, options));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            string line;
            // Reads output until a line contains "listening". If the process ends first, ReadLine
            // returns null and the start fails below.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
                throw new InvalidOperationException("The backend did not start.");
        }

        /// <summary>
        /// Stops the backend, dropping every connection and registration, and starts it again.
        /// </summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        public string GatewayConnectionString(string programId)
        {
            // The gateway service is sapgw plus the two-digit system number, e.g. sapgw57 for
            // number 57.
            return "TPNAME=" + programId + " GWHOST=localhost GWSERV=sapgw" + SystemNumber;
        }

        public string ConnectionString
        {
            get { return "ASHOST=localhost SYSNR=" + SystemNumber + " CLIENT=000 USER=" + User + " PASSWD=" + Password + " LANG=EN"; }
        }

        public static string FreeSystemNumber()
        {
            // Starts at a random number from 50 to 98, since Next's upper bound is exclusive, and
            // steps upward, wrapping from 99 to 10, so numbers stay two digits. A number counts as
            // free when port 3300 + nr binds on loopback; e.g. nr 57 probes port 3357. The loop
            // has no end condition and probes until one binds.
            for (int nr = new Random().Next(50, 99); ; nr = nr == 99 ? 10 : nr + 1)
            {
                try
                {
                    TcpListener probe = new TcpListener(IPAddress.Loopback, 3300 + nr);
                    probe.Start();
                    probe.Stop();
                    return nr.ToString("00");
                }
                catch (SocketException)
                {
                }
            }
        }

        static int FreePort()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped again so the backend
            // can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public string SoapUrl(string credentials)
        {
            return "http://localhost:" + HttpPort + "/sap/bc/soap/rfc?sap-client=000&" + credentials;
        }

        public static string FindUp(string relative)
        {
            // Walks from the test assembly's directory up through each parent until the relative
            // path exists there.
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, relative);
                if (File.Exists(path))
                    return path;
            }
            throw new FileNotFoundException(relative);
        }

        public void Dispose()
        {
            // Kills only a process still running; WaitForExit then waits in either case, so
            // Restart starts a new process only after the old one is gone.
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }

    public class UnicodeBackendFixture : BackendFixture
    {
        public UnicodeBackendFixture() : base("--unicode") { }
    }
}

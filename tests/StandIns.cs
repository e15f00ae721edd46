using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LineShaftLib;
using Xunit;

namespace ObdaNia.Tests
{
    /// <summary>
    /// A stand-in program of bin/ started for a test, on a free loopback port; it has started once
    /// it prints its first line.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly int Port = FreePort();
        readonly Process m_process;

        public StandIn(string runtime, string arguments)
        {
            var start = new ProcessStartInfo(runtime, arguments.Replace("{port}", Port.ToString())) { UseShellExecute = false, RedirectStandardOutput = true };
            m_process = Process.Start(start);
            if (m_process.StandardOutput.ReadLine() == null) throw new InvalidOperationException(runtime + " " + arguments + " did not start");
        }

        /// <summary>A copy of the mono runtime in bin/, so that what it runs has the process name given.</summary>
        public static string NamedRuntime(string name)
        {
            string runtime = Path.Combine(Bin, name);
            if (!File.Exists(runtime)) File.Copy(Process.GetCurrentProcess().MainModule.FileName, runtime);
            return runtime;
        }

        /// <summary>Runs a command of the machine and fails if it fails.</summary>
        public static void Run(string file, string arguments)
        {
            using (var run = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                run.StandardError.ReadToEnd();
                run.WaitForExit();
                if (run.ExitCode != 0) throw new InvalidOperationException(file + " " + arguments + " failed");
            }
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Kill()
        {
            if (!m_process.HasExited) m_process.Kill();
            m_process.WaitForExit();
        }

        public virtual void Dispose()
        {
            Kill();
        }
    }

    /// <summary>The viewer-server stand-in, serving bin/viewer-data.ini at 127.0.0.1:Port.</summary>
    public sealed class ViewerServerProcess : StandIn
    {
        public string Server { get { return "127.0.0.1:" + Port; } }

        public ViewerServerProcess(string authenticationService = "", string certificate = "")
            : base("mono", "\"" + Path.Combine(Bin, "ViewerServer.exe") + "\" {port} \"\" \"" + authenticationService + "\" " + certificate) { }

        /// <summary>
        /// A certificate for 127.0.0.1, made with openssl and trusted by this user's mono; returns
        /// the PKCS#12 file the server takes.
        /// </summary>
        public static string TrustedCertificate()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 -keyout " + dir + "/key.pem -out " + dir + "/cert.pem");
            // Mono's TLS reads PKCS#12 in its older encryption only.
            Run("openssl", "pkcs12 -export -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -inkey " + dir + "/key.pem -in " + dir + "/cert.pem -out " + dir + "/server.pfx");
            Run("cert-sync", "--quiet --user " + dir + "/cert.pem");
            return dir + "/server.pfx";
        }
    }

    /// <summary>The echo workstation stand-in (bin/EchoLoader.exe) under the process name EchoLoader.</summary>
    public sealed class EchoLoaderProcess : StandIn
    {
        public EchoLoaderProcess(string arguments = "7.1") : base(NamedRuntime("EchoLoader"), "\"" + Path.Combine(Bin, "EchoLoader.exe") + "\" " + arguments) { }
    }

    /// <summary>
    /// The LineShaft hub stand-in (bin/LineShaft.exe), under a copy of the mono runtime named
    /// LineShaft, since the wrappers attach only to a process of that name.
    /// </summary>
    public sealed class HubProcess : StandIn
    {
        public HubProcess() : base(Runtime(), "\"" + Path.Combine(Bin, "LineShaft.exe") + "\"") { }

        static string Runtime()
        {
            Environment.SetEnvironmentVariable("LINESHAFT_PORT", FreePort().ToString());
            return NamedRuntime("LineShaft");
        }

        public override void Dispose()
        {
            base.Dispose();
            Environment.SetEnvironmentVariable("LINESHAFT_PORT", null);
        }
    }

    /// <summary>A connection to the hub as the plug-ins have it, collecting what is delivered to it.</summary>
    public sealed class HubConnection : _ILineShaftInterfaceEvents
    {
        public readonly LineShaftInterfaceClass Hub = new LineShaftInterfaceClass();
        readonly BlockingCollection<string> m_received = new BlockingCollection<string>();

        public HubConnection()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint point;
            Guid events = typeof(_ILineShaftInterfaceEvents).GUID;
            Hub.FindConnectionPoint(ref events, out point);
            int cookie;
            point.Advise(this, out cookie);
        }

        public string Next()
        {
            string xml;
            Assert.True(m_received.TryTake(out xml, 5000), "nothing delivered");
            return xml;
        }

        public void Notify(string bstrXML) { m_received.Add(bstrXML); }
        public void Ping() { }
    }
}

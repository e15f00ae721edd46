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
    /// Starts the LineShaft hub stand-in (bin/LineShaft.exe) on a free loopback port, under a copy of
    /// the mono runtime named LineShaft, since the wrappers attach only to a process of that name.
    /// </summary>
    public sealed class HubProcess : IDisposable
    {
        readonly Process m_process;

        public HubProcess()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string runtime = Path.Combine(bin, "LineShaft");
            if (!File.Exists(runtime)) File.Copy(Process.GetCurrentProcess().MainModule.FileName, runtime);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("LINESHAFT_PORT", port.ToString());

            var start = new ProcessStartInfo(runtime, "\"" + Path.Combine(bin, "LineShaft.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            m_process = Process.Start(start);
            m_process.StandardOutput.ReadLine(); // "listening"
        }

        public void Kill()
        {
            m_process.Kill();
            m_process.WaitForExit();
        }

        public void Dispose()
        {
            if (!m_process.HasExited) Kill();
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

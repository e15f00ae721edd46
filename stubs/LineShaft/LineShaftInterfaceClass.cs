// Stand-in for the LineShaft hub's COM class (the hub is an out-of-process COM server, and there is
// no COM here). It is compiled into Interop.LineShaftLib, where the wrappers create it. Each
// instance holds one loopback connection to the hub stand-in (stubs/LineShaft/Hub.cs), on the port
// of the setting LINESHAFT_PORT (default 48732): InvokeAPI sends the XML and waits for the hub's
// answer, and what the hub delivers is handed to every advised _ILineShaftInterfaceEvents sink.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace LineShaftLib
{
    public class LineShaftInterfaceClass : LineShaftInterface, IConnectionPointContainer
    {
        /// <summary>The HRESULT and text the runtime gives for a dead COM server.</summary>
        const int RPC_S_SERVER_UNAVAILABLE = unchecked((int)0x800706BA);

        readonly TcpClient m_client;
        readonly BinaryWriter m_writer;
        readonly object m_callLock = new object();
        readonly AutoResetEvent m_answered = new AutoResetEvent(false);
        readonly BlockingCollection<string> m_notifications = new BlockingCollection<string>();
        readonly EventsConnectionPoint m_eventsPoint;
        volatile bool m_closed;

        public LineShaftInterfaceClass()
        {
            m_eventsPoint = new EventsConnectionPoint(this);
            try
            {
                m_client = new TcpClient("127.0.0.1", Port());
            }
            catch (SocketException)
            {
                throw ServerUnavailable();
            }
            NetworkStream stream = m_client.GetStream();
            m_writer = new BinaryWriter(stream);
            new Thread(() => Receive(new BinaryReader(stream))) { IsBackground = true, Name = "LineShaft receive" }.Start();
            new Thread(Deliver) { IsBackground = true, Name = "LineShaft notify" }.Start();
        }

        public static int Port()
        {
            string setting = Environment.GetEnvironmentVariable("LINESHAFT_PORT");
            return string.IsNullOrEmpty(setting) ? 48732 : int.Parse(setting);
        }

        static COMException ServerUnavailable()
        {
            return new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", RPC_S_SERVER_UNAVAILABLE);
        }

        public void InvokeAPI(string bstrXML)
        {
            // Like a COM call, this returns once the hub has taken the request.
            lock (m_callLock)
            {
                try
                {
                    if (!m_closed)
                    {
                        m_writer.Write(bstrXML);
                        m_writer.Flush();
                        m_answered.WaitOne();
                    }
                }
                catch (IOException)
                {
                    m_closed = true;
                }
                if (m_closed)
                {
                    throw ServerUnavailable();
                }
            }
        }

        /// <summary>The hub sends an empty string to answer a call, and a notification otherwise.</summary>
        void Receive(BinaryReader reader)
        {
            try
            {
                while (true)
                {
                    string message = reader.ReadString();
                    if (message.Length == 0) m_answered.Set();
                    else m_notifications.Add(message);
                }
            }
            catch (Exception)
            {
                m_closed = true;
                m_answered.Set();
                m_notifications.CompleteAdding();
                m_client.Close();
            }
        }

        /// <summary>Notifications reach the sinks on a thread of their own, so a sink may call InvokeAPI.</summary>
        void Deliver()
        {
            foreach (string xml in m_notifications.GetConsumingEnumerable())
            {
                foreach (_ILineShaftInterfaceEvents sink in m_eventsPoint.Sinks())
                {
                    try
                    {
                        sink.Notify(xml);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("LineShaft Notify failed: " + ex);
                    }
                }
            }
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ppCP = riid == typeof(_ILineShaftInterfaceEvents).GUID ? m_eventsPoint : null;
        }

        /// <summary>The connection point of _ILineShaftInterfaceEvents: keeps each advised sink by its cookie.</summary>
        class EventsConnectionPoint : IConnectionPoint
        {
            readonly IConnectionPointContainer m_container;
            readonly Dictionary<int, _ILineShaftInterfaceEvents> m_sinks = new Dictionary<int, _ILineShaftInterfaceEvents>();
            int m_lastCookie;

            public EventsConnectionPoint(IConnectionPointContainer container)
            {
                m_container = container;
            }

            public List<_ILineShaftInterfaceEvents> Sinks()
            {
                lock (m_sinks) return new List<_ILineShaftInterfaceEvents>(m_sinks.Values);
            }

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                lock (m_sinks)
                {
                    pdwCookie = ++m_lastCookie;
                    m_sinks.Add(pdwCookie, (_ILineShaftInterfaceEvents)pUnkSink);
                }
            }

            public void Unadvise(int dwCookie)
            {
                lock (m_sinks) m_sinks.Remove(dwCookie);
            }

            public void GetConnectionInterface(out Guid pIID)
            {
                pIID = typeof(_ILineShaftInterfaceEvents).GUID;
            }

            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
            {
                ppCPC = m_container;
            }

            public void EnumConnections(out IEnumConnections ppEnum)
            {
                throw new NotImplementedException();
            }
        }
    }
}

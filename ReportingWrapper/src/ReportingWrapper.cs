using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using LineShaftLib;
using LineshaftDotMedHelper;

namespace ReportingWrapper
{
    class EventSink : _ILineShaftInterfaceEvents
    {
        int m_nCookie;
        IConnectionPoint m_pConPnt;
        protected ReportingWrapper m_api;

        public EventSink(LineShaftLib.LineShaftInterface lineshaft, ReportingWrapper api)
        {
            this.m_pConPnt = null;

            IConnectionPointContainer pIConPtCon = (IConnectionPointContainer)lineshaft;
            if (pIConPtCon != null)
            {
                Guid lineshaftGuid = typeof(_ILineShaftInterfaceEvents).GUID;
                // Finds the connection point for the event interface by its GUID; Advise registers
                // this sink and returns the cookie Dispose later needs for Unadvise.
                pIConPtCon.FindConnectionPoint(ref lineshaftGuid, out m_pConPnt);

                if (m_pConPnt != null)
                {
                    m_pConPnt.Advise(this, out m_nCookie);

                    // m_api is set only when Advise succeeded, so Notify does nothing for a sink
                    // that never connected.
                    this.m_api = api;
                }
            }
        }

        ~EventSink()
        {
        }

        public void Dispose()
        {
            if (m_pConPnt != null)
            {
                // A cookie of 0 means Advise never returned one, so there is nothing to unadvise.
                if (m_nCookie != 0)
                {
                    m_pConPnt.Unadvise(m_nCookie);
                }
                // The connection point is released through the wrapper, so Dispose must run before
                // the wrapper clears its own references.
                m_api.DisposeComObject(m_pConPnt);
            }
            m_api = null;
        }

        //Called by Lineshaft when a notification has to be given to plugin api subscribers
        public void Notify(string bstrXML)
        {
            if (m_api != null)
            {
                m_api.NotifyAPI(bstrXML);
            }
        }

        //Called by LineShaft via Ping mechanism to check if SDK app is alive
        public void Ping()
        {
            return;
        }
    }

    public delegate void OnNotify(string xml);

    public abstract class IReportingWrapperAPI : IDisposable
    {
        public abstract void InvokeAPI(string xml);
        public abstract void Dispose();
        public abstract void SubscribeReportingTopic();
        OnNotify OnNotifyEvent;
        public event OnNotify OnInvokeAPI
        {
            add
            {
                OnNotify tmp = this.OnNotifyEvent;
                OnNotify toCheck;
                // Lock-free subscription: the combined delegate is stored only if the field still
                // holds the value it was built from; otherwise the loop retries with the newer
                // value.
                do
                {
                    toCheck = tmp;
                    OnNotify newVal = (OnNotify)Delegate.Combine(toCheck, value);
                    tmp = System.Threading.Interlocked.CompareExchange<OnNotify>(ref this.OnNotifyEvent, newVal, toCheck);
                }
                while ((object)tmp != (object)toCheck);
                return;
            }
            remove
            {
                OnNotify tmp = this.OnNotifyEvent;
                OnNotify toCheck;
                do
                {
                    toCheck = tmp;
                    OnNotify newVal = (OnNotify)Delegate.Remove(toCheck, value);
                    tmp = System.Threading.Interlocked.CompareExchange<OnNotify>(ref this.OnNotifyEvent, newVal, toCheck);
                }
                while ((object)tmp != (object)toCheck);
                return;
            }
        }

        protected virtual void HandleOnInvokeAPI(string xml)
        {
            // The field is read once, so a handler removed on another thread between the check and
            // the call cannot leave nothing to call.
            OnNotify handler = OnNotifyEvent;
            if (handler != null)
            {
                handler(xml);
            }
        }
    }

    public class LineShaftNotRunningException : Exception //used when the Lineshaft instance is not available to connect to
    {        
        public LineShaftNotRunningException(string message) : base(message)
        {
        }
    }

    public class ReportingWrapper : IReportingWrapperAPI
    {
        const string LS_UNAVAILABLE = "The RPC server is unavailable"; //if lineshaft is unavailable
        const int RPC_S_SERVER_UNAVAILABLE = unchecked((int)0x800706BA); //the same, in any display language
        const string LS_REPORTING_TOPIC = "LS_REPORTING_TOPIC"; //topic name used to communicate with Lineshaft
        const string LS_REPORTING_TOPIC_RESPONSE = "LS_REPORTING_TOPIC_RESPONSE"; //topic response name 
        const string CTX_CTRL_MESSAGE = "CTX_CTRL_MESSAGE"; //message name used to communicate with Lineshaft
        const string REPORTING_PLUGIN = "ReportingPlugin"; //plugin name, plugin with this name will handle the message 
        const string REPORTINGWRAPPER = "ReportingWrapper"; //sdk name, optional
        const string OPERATION = "OPERATION"; //operation name,required if message is sent to a plugin         

        private string m_LSExecutable = "LineShaft.exe";
        private Process m_LSproc;
        private LineShaftInterface m_pLS;
        private EventSink m_eventSink;
        private bool m_bDisposed;

        private DotMedAdapter m_adapter;
        private String m_strInstance;

        public ReportingWrapper(string strOwnerInstance)
        {
            bool bLaunched = false;
            try
            {
                m_eventSink = null;
                bLaunched = LaunchLineShaft();
                if (bLaunched)
                {
                    Trace.Write("Launched Lineshaft Successfully");
                }

                //Initialization
                m_bDisposed = false;
                m_strInstance = strOwnerInstance;
                m_adapter = new DotMedAdapter(m_strInstance);

                //Subscribes to the Reporting Topic
                SubscribeReportingTopic();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                throw;
            }
            // The wrapper is set up and subscribes even when the launch fails, and only then
            // throws; subscribing with a null m_pLS sends nothing.
            if (false == bLaunched)
            {
                throw new Exception("Unable to launch lineshaft/create LineShaftInterface");
            }
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    m_bDisposed = true;
                    if (m_LSproc != null)
                    {
                        m_LSproc.Exited -= new System.EventHandler(LSproc_Exited);
                        m_LSproc.Dispose();
                        m_LSproc = null;
                    }
                    // The sink is disposed before the interface is released, because unadvising
                    // needs the connection point while the COM object still exists.
                    if (m_eventSink != null)
                        m_eventSink.Dispose();

                    DisposeComObject(m_pLS);
                    m_pLS = null;

                    m_eventSink = null;

                }
                catch (Exception e)
                {
                    Trace.WriteLine("Exception in ReportingWrapper:Dispose: " + e.ToString());
                }
            }
        }

        //Called by Dispose method of Subscriber
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void DisposeComObject(object obj) //Supports Debug logging throug LS_DISPOSE_LOG env
        {
            // FinalReleaseComObject drops every runtime reference to the object at once; setting
            // LS_DISPOSE_LOG to a positive integer logs the object and the returned count.
            int iRelCount = Marshal.FinalReleaseComObject(obj);
            int iLogDispose = 0;
            if (int.TryParse(Environment.GetEnvironmentVariable("LS_DISPOSE_LOG"), out iLogDispose))
            {
                if (iLogDispose > 0)
                    Trace.WriteLine("\nDisposeComObject Obj : " + obj.ToString() + " RefCount : " + iRelCount.ToString());
            }
        }

        //Wrapper method used to call methods in LS's LineShaftInterface
        public override void InvokeAPI(string strResponseXml)
        {
            try
            {
                //Form full name of the Owner Instance
                string strOwnerInstanceName = REPORTINGWRAPPER + "." + m_strInstance;

                //Must use Adapter to create properly formed XML to invoke LineShaft method
                strResponseXml = m_adapter.CreateSetContextXml(CTX_CTRL_MESSAGE, strOwnerInstanceName, OPERATION, strResponseXml, REPORTING_PLUGIN, "");

                if (m_pLS != null)
                    m_pLS.InvokeAPI(strResponseXml);
            }
            catch(Exception ex)
            {
                // Cast and COM failures go through HandleComException so that an unreachable hub
                // surfaces as LineShaftNotRunningException; any other exception is rethrown.
                if (ex is InvalidCastException || ex is COMException)
                {
                    HandleComException(ex);
                }
                else
                {
                    throw ex;
                }
            }
        }

        //Wrapper method used to call methods in LS's LineShaftInterface
        public override void SubscribeReportingTopic()
        {
            //Must use Adapter to create properly formed XML to invoke LineShaft method
            string strResponseXml = m_adapter.CreateSubscribeXml(LS_REPORTING_TOPIC, REPORTING_PLUGIN);

            if (m_pLS != null)
                m_pLS.InvokeAPI(strResponseXml);
        }

        //Used to identify case of LS not running, if a wrapper method invokes LS method before it is running
        public void HandleComException(Exception ex)
        {
            // An unreachable hub is recognised by its HRESULT, or by this text appearing in the
            // exception message.
            if (ex.HResult == RPC_S_SERVER_UNAVAILABLE || ex.Message.Contains(LS_UNAVAILABLE))
            {
                throw new LineShaftNotRunningException(ex.ToString());
            }
            else
            {
                throw ex;
            }
        }

        //Called by LineShaft through the notification mechanism, to give a notification to plugin subscribers
        public void NotifyAPI(string strRequestXml)
        {
            //Get the response xml using utility
            string strResponseXml = m_adapter.GetParameterDetails(strRequestXml, OPERATION);
            
            //Send response to the product specific wrapper class so that it can invoke the Event
            HandleOnInvokeAPI(strResponseXml);
        }

        //Used to handle Lineshaft exited if lineshaft stops due to any exception
        private void LSproc_Exited(object sender, EventArgs e)
        {
            // Once Dispose has begun, the sink and process are left for Dispose to release rather
            // than being dropped here.
            if (false == m_bDisposed)
            {
                m_eventSink = null;
                m_LSproc = null;
            }
        }

        //Called during construction to connect to or launch LineShaft
        //This is done silently in the background. Also, wait until we get a connection to
        //lineshaft
        public bool LaunchLineShaft()
        {
            bool bRet = false;
            m_pLS = null;

            // When m_LSproc is already set, nothing is launched and m_pLS stays null from the line
            // above, so false is returned.
            if (m_LSproc == null)
            {
                String lsAdapterLaunchDir;
                String exeDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                lsAdapterLaunchDir = Path.Combine(exeDir, m_LSExecutable);
                Trace.WriteLine("Launching " + lsAdapterLaunchDir);

                // Replace any forward slashes with backslashes.
                lsAdapterLaunchDir = lsAdapterLaunchDir.Replace('/', '\\');

                // Looks for a running hub first by comparing process names plus ".exe" to the
                // executable name, so several host instances attach to the same hub rather than
                // each starting one.
                Process[] processes = Process.GetProcesses();
                for (int procCount = 0, procSize = processes.Length; procCount < procSize; procCount++)
                {
                    Process curProcess = processes[procCount];
                    // ProcessName carries no extension, so ".exe" is added before comparing it
                    // with m_LSExecutable.
                    string processName = curProcess.ProcessName + ".exe";

                    if (m_LSExecutable == processName)
                    {
                        // found lineshaft running, use this process
                        Trace.WriteLine("Connecting to existing LS Instance");
                        try
                        {
                            // A process found in the list can exit before it is used; reading
                            // HasExited or setting EnableRaisingEvents can then throw, which
                            // leaves m_LSproc null so a new hub is started below.
                            if (curProcess.HasExited)
                            {
                                Trace.WriteLine("LaunchLineShaft: Existing LS Instance exited..");
                                // Continue with Proc creation
                                break;
                            }
                            m_LSproc = curProcess;
                            m_LSproc.EnableRaisingEvents = true;
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Connecting to existing LS Instance Failed: " + e.Message);
                            m_LSproc = null;
                        }
                        break;
                    }
                }

                if (m_LSproc == null)
                {
                    Trace.WriteLine("Launching " + lsAdapterLaunchDir);

                    ProcessStartInfo startInfo = new ProcessStartInfo(lsAdapterLaunchDir);
                    startInfo.UseShellExecute = false;
                    m_LSproc = Process.Start(startInfo);

                    if (m_LSproc != null)
                    {
                        m_LSproc.EnableRaisingEvents = true;

                        // Wait for process to start before creating COM client/server
                        if (!m_LSproc.WaitForInputIdle(2000))
                        {
                            // wait for at most 2 seconds
                            Trace.WriteLine("LaunchLineShaft: WaitForinputIdle timed out after 2000 ms");
                            m_LSproc.Dispose();
                            m_LSproc = null;
                            return false;
                        }
                    }
                }

                // The COM object is created whether the hub was attached to or newly started, and
                // the event sink connects to it right away so no notification is missed.
                m_pLS = new LineShaftInterfaceClass();
                if (m_pLS != null)
                {
                    m_eventSink = new EventSink(m_pLS, this);
                }
            }

            // We are done if we got a LS along with an event Sink
            if (m_LSproc == null || m_pLS == null)
            {
                bRet = false;
            }
            else
            {
                bRet = true;
                // Exited is hooked only on success, so LSproc_Exited can clear state only for a
                // hub this wrapper is actually connected to.
                m_LSproc.Exited += new System.EventHandler(LSproc_Exited);
            }

            return bRet;
        }
    }
}

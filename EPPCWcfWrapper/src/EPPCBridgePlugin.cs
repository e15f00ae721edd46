/*
 * Connects callers to a remote service over a duplex WCF net.tcp channel. It opens a client proxy
 * and sends one-way state, version, launch and exit requests through it; replies come back on
 * NotificationCallback, which formats them and hands them as character arrays to the static
 * m_callbackDelegate. When polling is enabled, a launch with event ID 2 does not reach the
 * service: it stores the launch parameters and starts the shared EPPCPolling timer, whose ticks
 * call SendVersionRequest with the keepalive ID. The first keepalive reply re-sends the launch
 * with event ID 3 and switches the timer to continuous polling. The static counters, the stored
 * launch string and the proxy are shared by all instances and are reset together when polling is
 * torn down.
 */
namespace EPPCWcfWrapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using EPPCWcfWrapper.EPPCWcfService;
    using System.Diagnostics;
    using System.Configuration;

    //========================================================================
    public class EPPCBridgePlugin : IWcfPackageServiceAsyncCallback
    {
        /// <summary>
        /// Set from configuration in the constructor. When false, a launch with event ID 2 goes
        /// straight to the service, and NotificationCallback ignores "wakeup" and "sleep" data.
        /// </summary>
        private bool IsPollingEnabled = true;
        /// <summary>
        /// Event ID that marks keepalive polls. SendVersionRequest compares against it as an int,
        /// and NotificationCallback compares it against the reply's object ID as a string.
        /// EPPCPolling uses the same value as an int constant.
        /// </summary>
        public const string ECHOPAC_KEEPALIVE_ID = "888";

        /// <summary>
        /// Static, so every plugin instance drives the same timer, and polling state outlives any
        /// single plugin the wrapper creates.
        /// </summary>
        public static EPPCPolling pollingObject = new EPPCPolling();
        /// <summary>
        /// Event IDs with a launch meaning. 2 is what the wrapper passes for any launch; 3 is used
        /// only when a keepalive reply sends the deferred launch, and it skips the polling branch
        /// in SendLaunchRequest.
        /// </summary>
        private enum LaunchPhase
        {
            InitialPollingLaunch = 2,
            PostPollingLaunch    = 3
        }

        /// <summary>
        /// Acts as a 0/1 flag: it is set just before the deferred launch is sent and cleared when
        /// "wakeup" arrives or polling is torn down. It is read and changed from timer ticks and
        /// WCF callbacks, so it is volatile and is changed through Interlocked.
        /// </summary>
        private static volatile int LaunchingStudy = 0;
        /// <summary>
        /// A 0/1 flag set on each keepalive tick and cleared by any keepalive reply. If it is still
        /// set on the next tick while no launch is in progress, the service is reported down.
        /// </summary>
        private static volatile int PendingVResponse = 0;

        /// <summary>
        /// Counts keepalive ticks sent while a launch is waiting for "wakeup". It is reset at each
        /// first-phase launch and on teardown.
        /// </summary>
        private static int PollingTimeoutCounter = 0;
        /// <summary>
        /// Number of ticks tolerated while waiting for "wakeup" before "ECHOPAC_DOWN" is reported.
        /// It is recomputed from configuration on each first-phase launch.
        /// </summary>
        private static int MaxWakeupTimeoutCounter = 2;

        /// <summary>
        /// Holds the full launch parameter string, file plus licenses, between the first-phase
        /// launch and the keepalive reply that sends it. It is set to empty once that launch is
        /// sent or polling is torn down.
        /// </summary>
        private static string EchoLaunchFile; 

        /// <summary>
        /// Set by SendExitRequest so that a later "sleep" notification tears polling down. A
        /// "sleep" that arrives without an earlier exit request is ignored.
        /// </summary>
        private static bool TriggeredCloseRequest = false;
        //------------------------------------------------------------------------
        public EPPCBridgePlugin()
        {
            // Passing false makes LogMessage write nothing.
            LogMessage("Plugin::Plugin called\n", false);

            IsPollingEnabled = GetPollingEnabledFromConfig(); 

            // Only these three license types are accepted as extra launch parameters. Each maps to
            // the option string sent with EPPCOptions "add", the same text as the EP4D* keywords.
            m_LicenseMap.Add(eEchoPACPrivilegeLicenseType.eplt_EchoPAC_4D_MVA, "4DMVAssessment");
            m_LicenseMap.Add(eEchoPACPrivilegeLicenseType.eplt_EchoPAC_4D_LVF, "4DLVFunction");
            m_LicenseMap.Add(eEchoPACPrivilegeLicenseType.eplt_EchoPAC_4D_RVF, "4DRVFunction");
        }

        /// <summary>
        /// Writes to Trace only when bIsReleaseOnly is true, which is the default. Every call that
        /// passes false produces no output.
        /// </summary>
        private void LogMessage(string p_str, bool bIsReleaseOnly = true)
        {
            if (bIsReleaseOnly)
            {
                Trace.WriteLine(p_str);
            }
        }

        /// <summary>
        /// Reads a boolean app setting from the config file of the assembly that holds this type. A
        /// missing config or a missing key gives true. A value that fails to parse is logged and
        /// also gives true, because TryParse sets isEnabled to false on failure. For example,
        /// "False" yields false, while "no" is reset to true.
        /// </summary>
        private bool GetPollingEnabledFromConfig() 
        { 
            bool isEnabled = true; 
            Configuration configuration = null; 
            // OpenExeConfiguration with a path opens that path with ".config" appended.
            string exeConfigPath = this.GetType().Assembly.Location; 
            try 
            { 
                configuration = ConfigurationManager.OpenExeConfiguration(exeConfigPath); 
            } 
            catch (Exception ex) 
            { 
                string message = ex.Message; 
                LogMessage("EPPCBridgePlugin: Failed to read polling enabled value. Defaulting to true: " + 
                    message, true); 
            } 
            if (configuration != null) 
            { 
                var configurationValue = configuration.AppSettings.Settings["EchoPACPollingEnabled"]; 
                if ((configurationValue != null) && 
                    !bool.TryParse(configurationValue.Value, out isEnabled)) 
                { 
                    LogMessage("EPPCBridgePlugin: Failed to read polling enabled value. Defaulting to true", true); 
                    isEnabled = true; 
                } 
            } 
             return isEnabled; 
        }


        /// <summary>
        /// Reads the continuous polling interval in milliseconds, following the same pattern as the
        /// polling flag, with a default of 15000. The result becomes both the timer period after
        /// the first reply and the divisor in GetWakeupTimeoutFromConfig.
        /// </summary>
        private int GetPollingTimeoutFromConfig() 
        { 
            int pollingTimeout = 15000; 
            Configuration configuration = null; 
            string exeConfigPath = this.GetType().Assembly.Location; 
            try 
            { 
                configuration = ConfigurationManager.OpenExeConfiguration(exeConfigPath); 
            } 
            catch (Exception ex) 
            { 
                string message = ex.Message; 
                LogMessage("EPPCBridgePlugin: Failed to read polling timeout value. Defaulting to 15 seconds: " + 
                    message, true); 
            } 
            
            if (configuration != null) 
            { 
                var configurationValue = configuration.AppSettings.Settings["EchoPACNotRespondingInterval"]; 
                if ((configurationValue != null) && 
                    !int.TryParse(configurationValue.Value, out pollingTimeout)) 
                { 
                    
                    LogMessage("EPPCBridgePlugin: Failed to parse polling timeout value. Defaulting to 15 seconds", true); 
                    // A failed TryParse left the value at 0, so the default is written again.
                    pollingTimeout = 15000; 
                } 
            }

            return pollingTimeout;
        } 


        /// <summary>
        /// Converts a wakeup timeout given in milliseconds into a whole number of polling cycles,
        /// rounding up. It divides by the interval already stored in pollingObject, so
        /// SendLaunchRequest sets that interval first. With an interval of 20000, 45000 gives 2
        /// with a remainder of 5000, so the result is 3; 40000 gives exactly 2. A missing or
        /// unparsable value gives 2.
        /// </summary>
        private int GetWakeupTimeoutFromConfig()
        { 
            int wakeupTimeout = 2; 
            int wakeupInMs; 
            Configuration configuration = null; 
            string exeConfigPath = this.GetType().Assembly.Location; 
            try 
            { 
                configuration = ConfigurationManager.OpenExeConfiguration(exeConfigPath); 
            } 
            catch (Exception ex) 
            { 
                string message = ex.Message; 
                LogMessage("EPPCBridgePlugin: Failed to read polling wakeup timeout value. Defaulting to 2 polling cycles: " + message, true); 
            } 

            if (configuration != null) 
            { 
                var configurationValue = configuration.AppSettings.Settings["EchoPACWakeupTimeoutInterval"]; 
                if (configurationValue != null)
                { 
                    if(!int.TryParse(configurationValue.Value, out wakeupInMs))
                    { 
                        LogMessage("EPPCBridgePlugin: Failed to parse polling wakeup timeout value. Defaulting to 2 cycles", true); 
                        wakeupTimeout = 2; 
                    } 
                    else 
                    { 
                        // Integer division truncates; the remainder check below rounds up any
                        // partial cycle.
                        wakeupTimeout = wakeupInMs / pollingObject.GetTimeoutInterval(); 
                        
                        if((wakeupInMs % pollingObject.GetTimeoutInterval()) != 0) 
                        { 
                            wakeupTimeout++; 
                        } 
                    } 
                } 
            } 

            return wakeupTimeout;
        } 


        //------------------------------------------------------------------------
        public void ExecuteTerminationOfPolling()
        {
            LogMessage("EPPCPolling || ExecuteTerminationOfPolling Called", false);
            if(pollingObject.IsPollingRunning())
            { 
                LogMessage("EPPCPolling|| Polling has been disposed due to close of EchoPAC", true);
                pollingObject.DisposeEPPCPolling();

                PollingTimeoutCounter = 0;
                EchoLaunchFile = "";

                if (LaunchingStudy > 0)
                {
                    while (LaunchingStudy != 0)
                    {
                        System.Threading.Interlocked.Decrement(ref LaunchingStudy);
                    }
                }

                if(PendingVResponse > 0)
                {
                    while (PendingVResponse > 0)
                    {
                        System.Threading.Interlocked.Decrement(ref PendingVResponse);
                    }
                }
            }

            return;
        }

        //------------------------------------------------------------------------
        public bool SendConnectRequest(int iEventID, bool bRetry)
        {
            InstanceContext context = new InstanceContext(this);
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport, true /* reliableSessionEnabled */);

            Configuration configuration = null;
            string exeConfigPath = this.GetType().Assembly.Location;
       
            // Seconds. TryParse leaves this at 0 when it fails, so the default is written again.
            int connectionTimeout = 30;    
            try
            {
                configuration = ConfigurationManager.OpenExeConfiguration(exeConfigPath);
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                LogMessage("EPPCBridgePlugin: Failed to read connection timeout parameter: " + 
                    message, true); 
            }
      
            if (configuration != null)
            {
                var configurationValue = configuration.AppSettings.Settings["EchoPACConnectionTimeout"];
                if ((configurationValue != null) && 
                    !int.TryParse(configurationValue.Value, out connectionTimeout))
                {    
                    LogMessage("EPPCBridgePlugin: Failed to read ConnectionTimeout value from config", true); 
                    connectionTimeout = 30;
                } 
            }
            

            // TimeSpan(hours, minutes, seconds), so a setting of "45" gives a 45-second open
            // timeout.
            TimeSpan openTimeout = new TimeSpan(0, 0, connectionTimeout);
            binding.OpenTimeout = openTimeout;

            EndpointAddress endpoint = new EndpointAddress("net.tcp://localhost:8191/WcfDataChannel/");
            try
            {
                m_clientProxy = new WcfPackageServiceAsyncClient(context, binding, endpoint);
                // Sent through NotificationCallback with no object ID, so the host delegate
                // receives this as a plain text message.
                this.NotificationCallback("****************    OpenTimeout = " + binding.OpenTimeout.ToString() + "    *******************", null, null); 

                m_clientProxy.Open();
            }
            catch (EndpointNotFoundException ex)
            {
                String msg = "LS failed failed to reach WCF endpoint of EchoPAC.";
                msg += ex.Message;
                this.NotificationCallback(msg, null, null);
                m_clientProxy.Abort();
                return false;
            }
            catch (System.Exception ex)
            {
                String msg = "LS failed to open connection to EchoPAC. ";
                msg += ex.Message;
                this.NotificationCallback(msg, null, null);
                m_clientProxy.Abort();
                return false;
            }

            String str = "SUCCESS: LS connected to EPPC";
            this.NotificationCallback(str, null, null);

            return true;
        }


        //-----------------------------------------------------------------------
        public bool SendIsActiveRequest(int p_eventID)
        {
            if (m_clientProxy == null)
            {
                string msg = "clientProxy for EchoPAC plugin does not exist";
                LogMessage(msg, true);
                this.NotificationCallback(msg, null, null); 
                return false;
            }

            try
            {
                if (CommunicationState.Opened == m_clientProxy.State)
                {
                    m_clientProxy.GetParam(p_eventID, EPPCKeywords.EPPCState, EPPCKeywords.RunState);
                }
                else
                {
                    NotificationCallback(" **** INVALID WCF connection during SendExitRequest, STATE= " 
                        + m_clientProxy.State.ToString() + " ****", null, null); 
                    m_clientProxy.Abort();
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                string msg = ex.Message;
                LogMessage(msg, true);
                NotificationCallback(msg, null, null); 
                m_clientProxy.Abort();
                return false;
            }

            return true;
        }

        //------------------------------------------------------------------------
        public bool SendLaunchRequest(string p_launchParams, int p_eventID)
        {
            // A string with no commas gives a single element, so no licenses are sent.
            string[] parsedInputString = p_launchParams.Split(new char[] { ',' });
            string launchFile = parsedInputString[0];

            if (m_clientProxy == null)
            {
                string msg = "clientProxy for EchoPAC plugin does not exist";
                LogMessage("function Launch() => " + msg, true);
                NotificationCallback(msg, null, null);
                return false;
            }
            LogMessage("launchFile => " + launchFile, false);

            // The file must exist on this machine. This check also runs again when
            // NotificationCallback re-sends the stored string with event ID 3.
            if (String.Empty == launchFile || !System.IO.File.Exists(launchFile))
            {
                string msg = "Incorrect launchFile";
                LogMessage("function Launch() => " + msg, true);
                NotificationCallback(msg, null, null);
                return false;
            }

            if (true == IsPollingEnabled && (int)LaunchPhase.InitialPollingLaunch == p_eventID)
            {
                PollingTimeoutCounter = 0;
                TriggeredCloseRequest = false;

                if (PendingVResponse > 0)
                {
                    while (PendingVResponse > 0)
                    {
                        System.Threading.Interlocked.Decrement(ref PendingVResponse);
                    }
                }

                    
                if (LaunchingStudy > 0)
                {
                    while (LaunchingStudy > 0)
                    {
                        System.Threading.Interlocked.Decrement(ref LaunchingStudy);
                    }
                }

                // The interval must be stored before GetWakeupTimeoutFromConfig runs, because that
                // method divides by it.
                pollingObject.SetTimeoutInterval(GetPollingTimeoutFromConfig());
                MaxWakeupTimeoutCounter = GetWakeupTimeoutFromConfig();
                // The whole string is kept, not just the file, so the licenses are applied when
                // the launch is re-sent.
                EchoLaunchFile = p_launchParams;

                // Starts the timer with an immediate first tick, or restarts it at the initial
                // period if it is already running.
                pollingObject.InitializeFirstLaunchPolling(this);

                return true;
            }
            

            try
            {
                if (CommunicationState.Opened == m_clientProxy.State)
                {
                    // Wakeup carries the file and is sent first; the options follow on the same
                    // proxy.
                    m_clientProxy.SetParam(p_eventID, EPPCKeywords.EPPCState, EPPCKeywords.Wakeup, launchFile);
                    m_clientProxy.SetParam(p_eventID, EPPCKeywords.EPPCOptions, EPPCKeywords.add, EPPCKeywords.CCIBundle);
                }
                else
                {
                    NotificationCallback(" **** INVALID WCF connection during SendLaunchRequest, STATE= " 
                        + m_clientProxy.State.ToString() + " ****", null, null); 
                    m_clientProxy.Abort();
                    return false;
                }

                for (int licIndex = 1; licIndex < parsedInputString.Length; licIndex++)
                {
                    // Enum.Parse accepts member names or numeric strings and throws on unknown
                    // names; the catch below then aborts and returns false. "3" parses to
                    // eplt_EchoPAC_4D_LVF and is accepted. "eplt_EchoPAC_Base" parses but is not
                    // in the map, so it is rejected. "99" parses to an undefined value and fails
                    // IsDefined.
                    eEchoPACPrivilegeLicenseType licType =
                        (eEchoPACPrivilegeLicenseType)Enum.Parse(
                            typeof(eEchoPACPrivilegeLicenseType), parsedInputString[licIndex]);

                    if (Enum.IsDefined(typeof(eEchoPACPrivilegeLicenseType), licType) && m_LicenseMap.ContainsKey(licType))
                    {
                        m_clientProxy.SetParam(p_eventID, EPPCKeywords.EPPCOptions, EPPCKeywords.add, m_LicenseMap[licType]);
                    }
                    else
                    {
                        // By this point wakeup and any earlier options have already been sent; the
                        // proxy is aborted anyway.
                        m_clientProxy.Abort();

                        string msg = string.Format("Not Supported Launch Parameter/License Type : {0}", parsedInputString[licIndex]);
                        LogMessage("function Launch() => " + msg, true);
                        NotificationCallback(msg, null, null);
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                string msg = ex.Message;
                LogMessage("function Launch() => " + msg, true);
                this.NotificationCallback(msg, null, null);    
                m_clientProxy.Abort();
                return false;
            }

            return true;
        }

        //------------------------------------------------------------------------
        public bool SendExitRequest(int p_eventID)
        {
            if (m_clientProxy == null)
            {
                string msg = "clientProxy for EchoPAC plugin does not exist";
                LogMessage("function Launch() => " + msg, true);
                NotificationCallback(msg, null, null);
                return false;
            }

            TriggeredCloseRequest = true;

            try
            {
                if (CommunicationState.Opened == m_clientProxy.State)
                {
                    m_clientProxy.SetParam(p_eventID, EPPCKeywords.EPPCState, EPPCKeywords.Sleep, null);
                }
                else
                {
                    NotificationCallback(" **** INVALID WCF connection during SendExitRequest, STATE= " 
                        + m_clientProxy.State.ToString() + " ****", null, null); 
                    m_clientProxy.Abort();
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                string msg = ex.Message;
                LogMessage("function Exit() => " + msg, true);
                this.NotificationCallback(msg, null, null);      
                m_clientProxy.Abort();
                m_clientProxy = null;
                return false;
            }

            return true;
        }

        //------------------------------------------------------------------------
        public bool SendVersionRequest(int p_eventID)
        {
            if (m_clientProxy == null)
            {
                string msg = "clientProxy for EchoPAC plugin does not exist";
                LogMessage("function Launch() => " + msg, true);
                NotificationCallback(msg, null, null);
                return false;
            }

            if(p_eventID == int.Parse(ECHOPAC_KEEPALIVE_ID))
            {
                // Looks up a local process by this name; finding none means the remote side is
                // treated as gone.
                Process[] processes = Process.GetProcessesByName("EchoLoader");

                if(processes.Length > 0)
                {
                    if(LaunchingStudy > 0)
                    {
                        if(PollingTimeoutCounter < MaxWakeupTimeoutCounter) 
                        { 
                            PollingTimeoutCounter++; 
                        } 
                        else
                        {
                            var dtIIdle = DateTime.Now;
                            string strDtIdle = dtIIdle.ToString();
                            strDtIdle = "EPPCPolling|| Sending Notification of Timeout at Time:" + strDtIdle;
                            LogMessage(strDtIdle);

                            NotificationCallback("ECHOPAC_DOWN", null, null);
                        }
                    }
                    else if(PendingVResponse > 0)
                    {
                        var dtIIdle = DateTime.Now;
                        string strDtIdle = dtIIdle.ToString();
                        strDtIdle = "EPPCPolling|| Sending Notification of Timeout at Time:" + strDtIdle;
                        LogMessage(strDtIdle);

                        NotificationCallback("ECHOPAC_DOWN", null, null);
                    }

                    // Marks this poll as pending; the flag only ever goes from 0 to 1.
                    if(PendingVResponse == 0)
                    {
                        System.Threading.Interlocked.Increment(ref PendingVResponse);
                    }

                    var dtI = DateTime.Now;
                    string strDt = dtI.ToString();
                    strDt = "EPPCPolling|| Sending Version Request at Time:" + strDt;
                    LogMessage(strDt, false); 
                }
                else
                {
                    var dtI = DateTime.Now;
                    string strDt = dtI.ToString();
                    strDt = "EPPCPolling|| Sending Notification of Timeout at Time:" + strDt;
                    LogMessage(strDt);

                    NotificationCallback("ECHOPAC_DOWN", null, null);
                    ExecuteTerminationOfPolling(); 
                }  
            }

            try
            {
                if (CommunicationState.Opened == m_clientProxy.State)
                {
                    m_clientProxy.GetParam(p_eventID, EPPCKeywords.EPPCState, EPPCKeywords.SWVersion);
                }
                else
                {
                    NotificationCallback(" **** INVALID WCF connection during SendVersionRequest, STATE= " 
                        + m_clientProxy.State.ToString() + " ****", null, null); 
                    m_clientProxy.Abort();
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                string msg = ex.Message;
                LogMessage("function Exit() => " + msg, true);
                NotificationCallback(msg, null, null);
                m_clientProxy.Abort();
                return false;
            }

            return true;
        }

        //------------------------------------------------------------------------
        public void NotificationCallback(string paramName, object objectId, object data)
        {
            try
            {
                string retStr = paramName.ToString();
                if (retStr == "ECHOPAC_DOWN" || retStr == "ECHOPAC_ALIVE")
                {
                    char[] buffer = paramName.ToCharArray();
                    // Status strings stop here and skip the reply handling below.
                    m_callbackDelegate(buffer);
                    return;
                }

                string outMsg = paramName;
                if (null != objectId)
                {
                    outMsg += ',' + objectId.ToString();

                    // Any keepalive reply answers the pending poll, during a launch too.
                    if (objectId.ToString() == ECHOPAC_KEEPALIVE_ID && PendingVResponse > 0)
                    {
                        while(PendingVResponse > 0)
                        {
                           System.Threading.Interlocked.Decrement(ref PendingVResponse);
                        }
                    }

                    // Requiring no launch in progress means later keepalive replies cannot re-send
                    // the launch before "wakeup" arrives.
                    if (objectId.ToString() == ECHOPAC_KEEPALIVE_ID && 0 == LaunchingStudy)
                    {
                        LogMessage("EPPCPolling|| Polling response from EchoPAC received", false);

                        NotificationCallback("ECHOPAC_ALIVE", null, null);

                        if (EchoLaunchFile.Length > 0 )
                        {
                            LogMessage("EPPCPolling|| Connection to EchoPAC has been establish. Sending study launch request.", false);

                            // Set before sending, so the following ticks count toward the wakeup
                            // timeout instead of the pending-response check.
                            if(0 == LaunchingStudy)
                            {
                                System.Threading.Interlocked.Increment(ref LaunchingStudy);
                            }

                            // Event ID 3 bypasses the polling branch and sends the launch straight
                            // to the service.
                            if (!SendLaunchRequest(EchoLaunchFile, (int)LaunchPhase.PostPollingLaunch))
                            {
                                // On failure this text replaces the reply, so it is what the host
                                // receives.
                                outMsg = "EchoPAC responded, but unable to launch study";
                            }

                            EchoLaunchFile = "";

                            // Runs whether or not the launch succeeded, and fires an immediate
                            // tick.
                            pollingObject.SwitchToContinuousPolling();
                        }

                    }
                }

                if (null != data && true == IsPollingEnabled)
                {
                    // Matches the EPPCKeywords.Wakeup value. Clearing LaunchingStudy returns the
                    // next ticks to the pending-response check.
                    if (data.ToString() == "wakeup")
                    {
                       LogMessage("EPPCPolling|| Wakeup Received. Full launch ping has completed successfully", false); 

                       NotificationCallback("ECHOPAC_ALIVE", null, null);

                        if (LaunchingStudy > 0)
                        {  
                            while(LaunchingStudy > 0)
                            {
                                System.Threading.Interlocked.Decrement(ref LaunchingStudy);
                            }
                        }
                    }

                    // Performs the same teardown as ExecuteTerminationOfPolling, but only after
                    // SendExitRequest has set the flag.
                    if (data.ToString() == "sleep" && true == TriggeredCloseRequest)
                    { 
                        TriggeredCloseRequest = false;

                        if (pollingObject.IsPollingRunning())
                        {
                            LogMessage("EPPCPolling|| Polling has been disposed due to close of EchoPAC", false);

                            pollingObject.DisposeEPPCPolling();

                            PollingTimeoutCounter = 0;
                            EchoLaunchFile = "";

                            if (LaunchingStudy > 0)
                            {
                                while (LaunchingStudy > 0)
                                {
                                    System.Threading.Interlocked.Decrement(ref LaunchingStudy);
                                }
                            }

                            if(PendingVResponse > 0)
                            {
                                while (PendingVResponse > 0)
                                {
                                    System.Threading.Interlocked.Decrement(ref PendingVResponse);
                                }
                            }
                        }
                    }
                }

                if (null != objectId && null != data)
                {
                    outMsg += "," + data;
                }

                LogMessage("m_callbackDelegate about to be called with:" + outMsg, false);

                char[] buf = outMsg.ToCharArray();
                m_callbackDelegate(buf);
            }
            catch (System.Exception ex)
            {
                LogMessage("function NotificationCallback()" + ex.Message, true);
            }
            return;
        }

        /// <summary>
        /// The host receives characters rather than a string.
        /// </summary>
        public delegate void CallbackDelegate(char[] returnValue);
        /// <summary>
        /// Static and set by the wrapper's constructor, so all plugin instances report to the same
        /// host delegate.
        /// </summary>
        public static CallbackDelegate m_callbackDelegate = null;

        /// <summary>
        /// Static: one connection is shared by all instances, and each SendConnectRequest replaces
        /// it.
        /// </summary>
        private static WcfPackageServiceAsyncClient m_clientProxy = null;

        /// <summary>
        /// Filled per instance in the constructor.
        /// </summary>
        private Dictionary<eEchoPACPrivilegeLicenseType, string> m_LicenseMap = new Dictionary<eEchoPACPrivilegeLicenseType, string>();
    }
}

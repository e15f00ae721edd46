/*
 * Runs keepalive polling on one System.Threading.Timer whose callback calls SendVersionRequest on
 * the plugin with ID 888. The first phase ticks every 20 seconds, starting at once. After a
 * keepalive reply, SwitchToContinuousPolling changes the period to PollingInterval.
 * InitializeFirstLaunchPolling must run first, because it stores the plugin and creates the timer
 * that the other methods use. Disposing clears IsRunning, so the next initialisation builds a new
 * timer.
 */
namespace EPPCWcfWrapper
{
    using EPPCWcfWrapper;
    using System;
    using System.Threading;
    using System.Diagnostics;

    public class EPPCPolling
    {
        const int ECHOPAC_KEEPALIVE_ID = 888;

        /// <summary>
        /// The value 30000 applies only until SetTimeoutInterval runs; the plugin sets it from
        /// configuration before each first-phase launch.
        /// </summary>
        int PollingInterval = 30000; 

        EPPCBridgePlugin plugin;

        public class PollingStateObject
        {
            public Timer pollingTimerObject;
            public bool IsRunning;
        }

        public PollingStateObject eppcPollingState = new PollingStateObject();

        public void InitializeFirstLaunchPolling(Object Plugin)
        {
            Log("EPPCPolling|| Initial launch polling has been triggered.");
            plugin = (EPPCBridgePlugin)Plugin;

            if (!eppcPollingState.IsRunning)
            {
                TimerCallback callbackMethod = new TimerCallback(ExecutePolling);
                // A due time of 0 runs the first tick immediately on a thread-pool thread, and
                // then every 20000 ms.
                Timer timer = new Timer(callbackMethod, eppcPollingState, 0, 20000);
                eppcPollingState.pollingTimerObject = timer;
                eppcPollingState.IsRunning = true;
            }
            else
            {
                // An existing timer, including one already in continuous mode, is restarted at the
                // initial 20-second period.
                eppcPollingState.pollingTimerObject.Change(0, 20000);
            }
        }
        public void SwitchToContinuousPolling()
        {
            string outMsg = "EPPCPolling|| Continuous polling has been triggered. Polling every " + PollingInterval + " ms";
            Log(outMsg);
            eppcPollingState.pollingTimerObject.Change(0, PollingInterval); 
        }

        private void ExecutePolling(Object stateInfo)
        {
            plugin.SendVersionRequest(ECHOPAC_KEEPALIVE_ID); 
        }

        /// <summary>
        /// Timer.Dispose stops future ticks, but a tick that is already running may still finish.
        /// </summary>
        public void DisposeEPPCPolling()
        {
            eppcPollingState.pollingTimerObject.Dispose();
            eppcPollingState.IsRunning = false; 
        }

        public bool IsPollingRunning()
        {
            return eppcPollingState.IsRunning; 
        }

        public void SetTimeoutInterval(int timeout)
        {
            string outMsg = "EPPCPolling|| Continuous Polling timeout interval has been set to " + timeout;
            Log(outMsg); 
            PollingInterval = timeout;
        }

        public int GetTimeoutInterval()
        {
            return PollingInterval;
        }

        public void Log(string p_msg)
        {
            Trace.WriteLine(p_msg);
        } 
    }
}

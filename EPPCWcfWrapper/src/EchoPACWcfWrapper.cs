/*
 * Provides the host entry point. The constructor stores the host callback in the plugin's static
 * field and creates a new plugin. ProcessMessage reconnects on every call and then dispatches on
 * the parameter: empty sends exit, "Status" queries run state, "Version" asks for the version,
 * "TerminateEPPC" stops polling, and any other text is treated as launch parameters. A false
 * result from the plugin becomes an exception that is caught and written to the console, so the
 * caller gets no result back.
 */
namespace EPPCWcfWrapper
{
    using System;

    public class EchoPACWcfWrapper
    {
        public static EPPCBridgePlugin plugin = null;

        //----------------------------------------------------------------------------
        public EchoPACWcfWrapper(EPPCBridgePlugin.CallbackDelegate p_callbackDelegate, string p_launchFile) 
        {
            EPPCBridgePlugin.m_callbackDelegate = p_callbackDelegate;

            plugin = new EPPCBridgePlugin();
        }

        //----------------------------------------------------------------------------
        public void ProcessMessage(string Parameter)
        {
            // ProcessMessage is ignored if the constructor has not run or if it was given a null
            // delegate.
            if (null == plugin || null == EPPCBridgePlugin.m_callbackDelegate)
            {
                Log("Plugin was not initialized !!!");
                return;
            }

            // True only for launch strings; it is passed to SendConnectRequest. A null Parameter
            // throws here, before the try, and the exception reaches the caller.
            bool bRetry = (Parameter.Length > 0 
                        && !Parameter.Equals("Status")
                        && !Parameter.Equals("Version")
                        && !Parameter.Equals("TerminateEPPC"));

            try
            {
                // A fresh connection is opened before every message, including "TerminateEPPC",
                // which does not use it.
                if (!plugin.SendConnectRequest(0, bRetry) )
                {
                    throw new Exception("ProcessMessage::SendConnectRequest");
                }

                if (Parameter.Length < 1)
                {
                    // An exit failure returns quietly instead of throwing.
                    if (!plugin.SendExitRequest(0))
                    {
                        return;
                    }
                }
                else
                {
                    if (Parameter.Equals("Status"))
                    {
                        if (!plugin.SendIsActiveRequest(1))
                        {
                            throw new Exception("ProcessMessage::SendIsActiveRequest");
                        }
                    }
                    else if (Parameter.Equals("Version"))
                    {
                        if (!plugin.SendVersionRequest(0))
                        {
                            throw new Exception("ProcessMessage::SendVersionRequest");
                        }
                    }
                    else if (Parameter.Equals("TerminateEPPC"))
                    {
                        plugin.ExecuteTerminationOfPolling();
                    }
                    else
                    {
                        // 2 is the initial launch phase, so with polling enabled this only arms
                        // polling, and the real launch follows on the first keepalive reply.
                        if (!plugin.SendLaunchRequest(Parameter, 2))
                        {
                            throw new Exception("ProcessMessage::SendLaunchRequest");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                // Every failure ends here and is written only to the console.
                Log(" *** EPPCWcfWrapper caught exception during 'launch': " + msg);
            }
        }

        //----------------------------------------------------------------------------
        public void Log(string p_msg)
        {
            System.Console.WriteLine(p_msg);
        }
    }
}

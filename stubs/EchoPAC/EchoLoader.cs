// Stand-in for the echo workstation's WCF service, which is not to be had here: a ServiceHost of
// the plug-in's contract (urn:WcfPackageService) at net.tcp://localhost:8191/WcfDataChannel/ with
// the plug-in's binding, one session per client. Each GetParam and SetParam is answered through
// the client's NotificationCallback from what it was sent: the parameter name, the id it got, and
// the value (the version given on the command line, the run state, a confirmed option). The
// plug-in checks that a process named EchoLoader runs, so it is started under that name (README).
// Given a wakeup time, it answers a wakeup that long after it was asked, as a study takes to load.
//   usage: EchoLoader.exe [version] [wakeup milliseconds]
using System;
using System.ServiceModel;
using System.Threading;
using EPPCWcfWrapper;
using EPPCWcfWrapper.EPPCWcfService;

namespace EchoLoader
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class WorkstationService : IWcfPackageServiceAsync
    {
        public static string Version = "1.0";
        public static int WakeupMilliseconds;
        static string s_runState = EPPCKeywords.Sleep;

        static void Answer(string paramName, int id, object data)
        {
            OperationContext.Current.GetCallbackChannel<IWcfPackageServiceAsyncCallback>().NotificationCallback(paramName, id, data);
        }

        public void GetParam(int id, string message, object objId)
        {
            string name = (string)objId;
            Answer(name, id, name == EPPCKeywords.SWVersion ? Version : name == EPPCKeywords.RunState ? s_runState : "");
        }

        public void SetParam(int id, string message, object objId, object data)
        {
            if (message == EPPCKeywords.EPPCState)
            {
                // Waking up loads the launch file (data); going to sleep closes the study.
                s_runState = (string)objId;
                if (s_runState == EPPCKeywords.Wakeup && WakeupMilliseconds > 0)
                {
                    var callback = OperationContext.Current.GetCallbackChannel<IWcfPackageServiceAsyncCallback>();
                    System.Threading.Tasks.Task.Delay(WakeupMilliseconds).ContinueWith(delay => callback.NotificationCallback(message, id, EPPCKeywords.Wakeup));
                    return;
                }
                Answer(message, id, s_runState);
            }
            else
            {
                Answer(message, id, data);
            }
        }

        // Not called by the plug-in.
        public void HandleEvent(int id, string message, object objId, object data) { }
        public void SubscribeCallback(bool subscribe, object id) { }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 0) WorkstationService.Version = args[0];
            if (args.Length > 1) WorkstationService.WakeupMilliseconds = int.Parse(args[1]);
            var host = new ServiceHost(typeof(WorkstationService));
            host.AddServiceEndpoint(typeof(IWcfPackageServiceAsync), new NetTcpBinding(SecurityMode.Transport, true), "net.tcp://localhost:8191/WcfDataChannel/");
            host.Open();
            Console.WriteLine("Echo workstation listening on net.tcp://localhost:8191/WcfDataChannel/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

// Example of a caller of ReportingWrapper: sends one operation to the reporting plug-in through
// the LineShaft hub and prints what comes back. Start the hub first (see README).
using System;
using System.Threading;

class Program
{
    static void Main(string[] args)
    {
        string operation = args.Length > 0 ? args[0] : "<operation name=\"OpenReport\" />";
        var answered = new ManualResetEvent(false);
        using (var reporting = new ReportingWrapper.ReportingWrapper("ReportingExample"))
        {
            reporting.OnInvokeAPI += xml => { Console.WriteLine("Received: " + xml); answered.Set(); };
            Console.WriteLine("Sending: " + operation);
            reporting.InvokeAPI(operation);
            if (!answered.WaitOne(5000)) Console.WriteLine("No answer");
        }
    }
}

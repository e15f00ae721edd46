// Example of the host of the echo-workstation plug-in: creates EchoPACWcfWrapper with a callback
// that prints, then sends the messages given on the command line (default: Version, Status, a
// launch of this program's own file, and "" to put the workstation to sleep).
using System;
using System.Threading;
using EPPCWcfWrapper;

class Program
{
    static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            args = new[] { "Version", "Status", typeof(Program).Assembly.Location, "" };
        }
        var wrapper = new EchoPACWcfWrapper(answer => Console.WriteLine("  <- " + new string(answer)), "");
        foreach (string message in args)
        {
            Console.WriteLine("-> \"" + message + "\"");
            wrapper.ProcessMessage(message);
            Thread.Sleep(1500);
        }
        wrapper.ProcessMessage("TerminateEPPC");
    }
}

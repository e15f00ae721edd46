// Stand-in for the viewer setup (MivSetup.exe), a Windows installer that is not rebuilt. The viewer
// deployment downloads it from the viewer server and starts it; it installs nothing, writes one line
// with the arguments it was given and exits 0.
using System;

namespace MivSetup
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("viewer setup stand-in, nothing installed: " + string.Join(" ", args));
            return 0;
        }
    }
}

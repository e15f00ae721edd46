/*
 * Checks how the factories choose a viewer folder from version.ini: a section for the server names
 * the version whose folder holds the libraries, and without one the [MIV] version is used, or just
 * the bare file names. The nested subclasses reach the protected static FindViewerVersion and read
 * the path it leaves in a static field, so calls must not overlap.
 */
using System;
using Xunit;

namespace ObdaNia.Tests
{
    public class VersionIniTests
    {
        class ViewerApiFactory : ivapi.Factory
        {
            /// <summary>
            /// FindViewerVersion stores its result in a static field, which is read straight after
            /// the call.
            /// </summary>
            public static string Dll(string server) { FindViewerVersion(server, ""); return m_APIDll; }
        }

        class ClientApiFactory : AlveVia.Factory
        {
            public static string Viewer(string server) { FindViewerVersion(server, ""); return m_ViewerExecutable; }
        }

        /// <summary>
        /// The spaces around the equals sign in the srv:81 section are tolerated, since that server
        /// resolves to 2.0; its section wins over the [MIV] version 1.0.
        /// </summary>
        const string Ini = "[MIV]\nVERSION=1.0\n[SERVER other:80]\nMIV=3.0\n[SERVER srv:81]\nMIV = 2.0\n";

        [Fact]
        public void ServerSectionNamesTheViewerFolder()
        {
            using (var layout = new InstalledLayout(Ini))
            {
                layout.Install("2.0", "ivapiimpl.dll");
                layout.Install("2.0", "Miv2Lib.exe");

                Assert.EndsWith(@"\2.0\ivapiimpl.dll", ViewerApiFactory.Dll("srv:81"));
                Assert.EndsWith(@"\2.0\Miv2Lib.exe", ClientApiFactory.Viewer("srv:81"));
                // Only the viewer library and executable are installed, so the factory refuses the
                // server and names the missing library's full path.
                var missing = Assert.Throws<NotSupportedException>(() => new LineShaftWrapper.LineShaftWrapperFactory().CreateLineShaftWrapperAPI("srv:81"));
                Assert.Contains(@"\2.0\LineShaftWrapper.dll does not exist", missing.Message);
                // A library path without the library's name is no folder of it.
                Assert.Null(new AlveVia.Factory().CreateClientAPI("srv:81", @"\nowhere\Renamed.dll"));
            }
        }

        [Fact]
        public void UnknownServerFallsBackToTheInstalledVersionOrTheDefaults()
        {
            using (var layout = new InstalledLayout("[SERVER other:80]\nMIV=3.0\n"))
            {
                layout.Install("3.0", "ivapiimpl.dll");
                // With no section for the server and no version.ini, the bare file names are
                // returned even though a 3.0 folder exists.
                Assert.Equal("ivapiimpl.dll", ViewerApiFactory.Dll("srv:81"));
                Assert.Equal("Miv2Lib.exe", ClientApiFactory.Viewer("srv:81"));

                // A version.ini whose [MIV] section names 3.0 makes the installed 3.0 folder the
                // one used.
                System.IO.File.WriteAllText(System.IO.Path.Combine(layout.ProgramMiv, "version.ini"), "[MIV]\nVERSION=3.0\n");
                Assert.EndsWith(@"\3.0\ivapiimpl.dll", ViewerApiFactory.Dll("srv:81"));
            }
        }
    }
}

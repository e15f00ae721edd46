/*
 * Runs xUnit tests that drive the viewer API, obtained through the Factory, against a local test
 * server, small loopback TCP servers and executable shell scripts that play the viewer and import
 * programs. Every API comes from Create, which records it so that Dispose can dispose all of them
 * before the server process. The tests cover logins and session strings, prior lists and marking,
 * how parameters are stored, viewer launch arguments, how viewer messages become context events,
 * import programs, error types, and how the HTTP helper reads bodies. The constructor changes the
 * current directory to StandIn.Bin, which is process-wide state shared by every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ivapi;
using Xunit;

namespace ObdaNia.Tests
{
    public class ViewerApiTests : IDisposable
    {
        /// <summary>
        /// Test server process; its Server value is the address that APIs are created with and that
        /// appears in viewer and import arguments.
        /// </summary>
        readonly ViewerServerProcess m_server = new ViewerServerProcess();
        /// <summary>
        /// Every API made by Create, kept so that Dispose can stop each one's cleanup thread.
        /// </summary>
        readonly List<ISelvatiaViewerAPI> m_apis = new List<ISelvatiaViewerAPI>();

        public ViewerApiTests()
        {
            // The Factory loads ivapiimpl.dll by its bare name when no viewer is installed.
            Directory.SetCurrentDirectory(StandIn.Bin);
        }

        public void Dispose()
        {
            // Each API keeps a cleanup thread running until it is disposed.
            m_apis.ForEach(api => api.Dispose());
            m_server.Dispose();
        }

        /// <summary>
        /// Asserts the Factory returned an API and registers it for disposal; a null viewer path
        /// leaves the API without a viewer, so LaunchViewer fails with ET_CANNOTOPENPROCESS.
        /// </summary>
        ISelvatiaViewerAPI Create(string server, string viewer = null)
        {
            ISelvatiaViewerAPI api = new Factory().CreateSelvatiaViewerAPI(server, viewer);
            Assert.NotNull(api);
            m_apis.Add(api);
            return api;
        }

        static StudyID Study(string id, EStudyType type)
        {
            return new StudyID { ID = id, Type = type };
        }

        /// <summary>
        /// Returns the thrown exception so callers can compare its Type; Assert.Throws needs the
        /// exact type, not a derived one.
        /// </summary>
        static IIVAPIException Fails(Action call)
        {
            return Assert.Throws<IIVAPIException>(call);
        }

        [Fact]
        public void LoginsGiveSessions()
        {
            ISelvatiaViewerAPI api = Create(m_server.Server);
            ISessionID session = api.Login("alice", "secret", "MAIN");
            Assert.True(session.Valid());
            // A password with &, =, +, space and % still logs in, so these characters must reach
            // the server unaltered.
            Assert.True(api.Login("bob", "a&b=c+d %", "MAIN").Valid());
            Assert.Equal(";jsessionid=" + session.ID + "?exid=" + session.ExID + "&", session.SessionEx());

            // The four-argument login with a token opens a second session with its own ID.
            ISessionID byToken = api.Login("alice", "alice-token", "default", "MAIN");
            Assert.True(byToken.Valid());
            Assert.NotEqual(session.ID, byToken.ID);

            // With LOGIN_BY_SESSION_TOKEN set, passing an existing session ID as the password
            // returns that same session, ID and ExID alike.
            api.SetParameter("LOGIN_BY_SESSION_TOKEN", "1");
            ISessionID bySession = api.Login("", session.ID, "", "");
            Assert.Equal(session.ID, bySession.ID);
            Assert.Equal(session.ExID, bySession.ExID);
            api.Logout(session);
        }

        [Fact]
        public void PriorListAndMarkStudy()
        {
            ISelvatiaViewerAPI api = Create(m_server.Server);
            ISessionID session = api.Login("alice", "secret", "MAIN");

            // The server's data ties this UID to ACC1001, so the mark shows up later as the first
            // prior's status.
            api.MarkStudy(session, Study("1.2.840.99.1001", EStudyType.StudyInstanceUID), EMarkStudyID.ID_MARK_STUDY_AS_REVIEWED);
            IStudyList priors = api.GetPriorList(session, Study("ACC1002", EStudyType.AccessionNumber));

            Assert.Equal(2, priors.Count);
            Assert.Equal("ACC1001", priors[0]["accession"].val);
            Assert.Equal("markReviewed", priors[0]["status"].val);
            Assert.Equal("CHEST PA", priors[1]["description"].val);
            // A field a prior lacks indexes to null rather than throwing.
            Assert.Null(priors[1]["status"]);
            Assert.Null(priors[1]["error message"]);
            // A study with no priors yields an empty list, not an error.
            Assert.Equal(0, api.GetPriorList(session, Study("1000", EStudyType.StudyID)).Count);
        }

        [Fact]
        public void ParametersAndServer()
        {
            // Port 1 on loopback has no server; parameters need none until change_server_ip points
            // the API at the real one.
            ISelvatiaViewerAPI api = Create("127.0.0.1:1");
            api.SetParameter("IN_FOCUS", "no");
            api.SetParameter("-language", "7");
            api.SetParameter("/study_click_time", "5");
            // Parameters are normalised on store: "no" becomes "False", "-language" is kept as
            // LANGUAGE_ID, and unset WEBDX reads "0".
            Assert.Equal("False", api.GetParameter("IN_FOCUS"));
            Assert.Equal("7", api.GetParameter("LANGUAGE_ID"));
            Assert.Equal("0", api.GetParameter("WEBDX"));
            Assert.Equal("5", api.GetParameter("/study_click_time"));
            api.SetParameter("ON_RIGHT", "1");
            api.SetParameter("LOAD_DIALOG", "true");
            // Boolean parameters differ in form: ON_RIGHT "1" reads "True" while LOAD_DIALOG
            // "true" reads "1".
            Assert.Equal("True", api.GetParameter("ON_RIGHT"));
            Assert.Equal("1", api.GetParameter("LOAD_DIALOG"));
            // Removal reports true only while the name exists; a missing name then reads as "".
            Assert.True(api.RemoveParameter("/study_click_time"));
            Assert.False(api.RemoveParameter("/study_click_time"));
            Assert.Equal("", api.GetParameter("/study_click_time"));

            api.change_server_ip(m_server.Server);
            Assert.True(api.Login("alice", "secret", "MAIN").Valid());
        }

        [Fact]
        public void ViewerIsStartedWithTheSessionAndTheResolvedStudies()
        {
            // A fresh directory per run keeps one run's args file from satisfying another.
            string dir = Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string viewer = Path.Combine(dir, "Miv2Lib.exe");
            // A viewer that exits without a word: on Windows it would answer by thread messages.
            File.WriteAllText(viewer, "#!/bin/sh\necho \"$@\" > \"" + dir + "/args\"\n");
            // The script needs the execute bit before the API can start it.
            Chmod(viewer);
            ISelvatiaViewerAPI api = Create(m_server.Server, viewer);
            ISessionID session = api.Login("alice", "secret", "MAIN");

            IContextID context = api.OpenStudyContext(session, Study("ACC1002", EStudyType.AccessionNumber), new StudyIDPresentation[0], true, false);

            // With this script as viewer, opening a context returns null.
            Assert.Null(context);
            string args = File.ReadAllText(Path.Combine(dir, "args"));
            // Each option is followed by a space, hence the trailing " " in these checks; the
            // session suffix is appended directly to "getresource".
            Assert.Contains("/server=" + m_server.Server + " ", args);
            Assert.Contains("/login=alice ", args);
            Assert.Contains("/getres=getresource" + session.SessionEx(), args);
            // ACC1002 resolves to study 1002, which becomes /current_std; the command line then
            // ends with the current study and its priors, 1002 1001 1000, plus the newline that
            // echo adds.
            Assert.Contains("/current_std=1002 ", args);
            Assert.EndsWith(" 1002 1001 1000\n", args);
            api.CloseAllViewers();

            var noViewer = Create(m_server.Server);
            Assert.Equal(ErrorType.ET_CANNOTOPENPROCESS, Fails(() => noViewer.LaunchViewer(noViewer.Login("alice", "secret", "MAIN"))).Type);
        }

        [Fact]
        public void ViewerMessagesRaiseTheContextEvents()
        {
            // Used directly, without an API, so messages can be fed in by hand.
            using (var context = new ivapiimpl.ContextID())
            {
                var events = new List<string>();
                context.OnFocus += (c, w) => events.Add("focus " + w);
                context.OnClose += (c, w) => events.Add("close " + w);
                context.OnMessage += (c, w) => events.Add("message " + w);

                // The first message tells the viewer's main thread; later ones carry their parameter above the id.
                context.OnViewerMessage((IntPtr)ESelvatiaViewerAPI.ID_IVAPI_MSG_VIEWER_READY, (IntPtr)4242);
                Assert.True(context.IsStarted());
                // The ready message's second argument, 4242, is stored as the viewer's main thread
                // id.
                Assert.Equal(4242, context.ViewerMainThreadId());
                // The word carries the parameter in its upper 16 bits: 3 * 65536 + 17 = 196625, so
                // OnClose gets 3 and OnMessage gets the whole word; the ready message raised no
                // event.
                context.OnViewerMessage((IntPtr)(3 * 65536 + (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_VIEWER_CLOSING), IntPtr.Zero);
                Assert.True(context.IsClosed());
                Assert.Equal(new[] { "close 3", "message " + (3 * 65536 + 17) }, events);

                // Commands to the viewer are thread messages, which need user32.
                Assert.ThrowsAny<TypeLoadException>(() => context.SwapPanes());
            }

            // Messages and an exit after start with nobody subscribed.
            using (var quiet = new ivapiimpl.ContextID())
            {
                // With no handlers attached, none of these messages may throw.
                quiet.OnViewerMessage((IntPtr)ESelvatiaViewerAPI.ID_IVAPI_MSG_VIEWER_READY, (IntPtr)4242);
                quiet.OnViewerMessage((IntPtr)ESelvatiaViewerAPI.ID_IVAPI_MSG_RECEIVED_MAPPED_FILE, IntPtr.Zero);
                quiet.OnViewerMessage((IntPtr)ESelvatiaViewerAPI.ID_IVAPI_MSG_RECEIVED_REPORT_FILE, IntPtr.Zero);
                var message = System.Windows.Forms.Message.Create(IntPtr.Zero, (int)ESelvatiaViewerAPI.ID_VIEWER_SENDER_OBJECT, (IntPtr)ESelvatiaViewerAPI.ID_IVAPI_MSG_RECEIVED_REPORT_FILE, IntPtr.Zero);
                // PreFilterMessage returning true means the context consumed a message sent to
                // ID_VIEWER_SENDER_OBJECT.
                Assert.True(quiet.PreFilterMessage(ref message));
                var exited = new ManualResetEvent(false);
                // The test never sets EnableRaisingEvents, yet waits for Exited, so the context's
                // process must already raise events.
                quiet.ContextProcess.StartInfo = new System.Diagnostics.ProcessStartInfo("true") { UseShellExecute = false };
                quiet.ContextProcess.Exited += (s, e) => exited.Set();
                quiet.ContextProcess.Start();
                // Waits at most 5 seconds for the short process to exit.
                Assert.True(exited.WaitOne(5000));
            }
        }

        [Fact]
        public void ImportProgramsRunFromTheInstalledViewer()
        {
            // The layout's text names the test server and MIV=2.0, which selects the version
            // folder the import programs are looked up in.
            using (var layout = new InstalledLayout("[SERVER " + m_server.Server + "]\nMIV=2.0\n"))
            {
                ISelvatiaViewerAPI api = Create(m_server.Server);
                // Before any program is installed, CDImport reports ET_CDIMPORT_NOT_FOUND.
                Assert.Equal(ErrorType.ET_CDIMPORT_NOT_FOUND, Fails(() => api.CDImport()).Type);

                string import = layout.Install("2.0", "ImpDcmCD.exe");
                File.WriteAllText(import, "#!/bin/sh\necho \"$@\" > \"" + import + ".args\"\n");
                Chmod(import);
                api.CDImport();
                // CDImport does not wait for the program, so this polls up to 50 × 100 ms = 5
                // seconds for its args file.
                for (int i = 0; i < 50 && !File.Exists(import + ".args"); i++) Thread.Sleep(100);
                Assert.Equal("/server=" + m_server.Server + " /port=104\n", File.ReadAllText(import + ".args"));
                // Only ImpDcmCD.exe was installed, so the DICOM import program is still missing.
                Assert.Equal(ErrorType.ET_DICOM_IMPORT_NOT_FOUND, Fails(() => api.DicomImport()).Type);
            }
        }

        /// <summary>
        /// Lets tests pass sessions the server never issued.
        /// </summary>
        class TestSession : ISessionID
        {
            public TestSession(string id, string exid) { ID = id; ExID = exid; }
            public string ID { get; private set; }
            public string ExID { get; private set; }
            public bool Valid() { return ID != "" && ExID != ""; }
            public string SessionEx() { return ";jsessionid=" + ID + "?exid=" + ExID + "&"; }
        }

        [Fact]
        public void ServerErrorsBecomeApiErrors()
        {
            ISelvatiaViewerAPI api = Create(m_server.Server);
            Assert.Equal(ErrorType.ET_USERNOTFOUND, Fails(() => api.Login("alice", "wrong", "MAIN")).Type);
            Assert.Equal(ErrorType.ET_USERNOTFOUND, Fails(() => api.Login("alice", "bad-token", "default", "MAIN")).Type);
            // A well-formed session the server does not know is refused as ET_SESSIONNOTVALID; an
            // empty one is refused the same way.
            Assert.Equal(ErrorType.ET_SESSIONNOTVALID, Fails(() => api.GetPriorList(new TestSession("S0", "X0"), Study("1002", EStudyType.StudyID))).Type);
            Assert.Equal(ErrorType.ET_SESSIONNOTVALID, Fails(() => api.LaunchViewer(new TestSession("", ""))).Type);

            ISessionID session = api.Login("alice", "secret", "MAIN");
            // An unknown accession gives ET_STUDY_NOT_FOUND, while marking an unknown study ID
            // falls through to ET_UNKNOWN.
            Assert.Equal(ErrorType.ET_STUDY_NOT_FOUND, Fails(() => api.GetPriorList(session, Study("ACC404", EStudyType.AccessionNumber))).Type);
            Assert.Equal(ErrorType.ET_UNKNOWN, Fails(() => api.MarkStudy(session, Study("404", EStudyType.StudyID), EMarkStudyID.ID_MARK_STUDY_AS_DICTATED)).Type);

            // A free port with no listener maps to ET_NOSERVERAVAILABLE.
            Assert.Equal(ErrorType.ET_NOSERVERAVAILABLE, Fails(() => Create("127.0.0.1:" + StandIn.FreePort()).Login("alice", "secret", "MAIN")).Type);
        }

        /// <summary>A server on a free port that answers each of its connections with the same raw answer.</summary>
        static TcpListener Answering(string answer, int connections)
        {
            // Port 0 lets the system choose a free port, read back later from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepts exactly the given number of connections; as a background thread it cannot
            // keep the test process alive if fewer arrive.
            new Thread(() =>
            {
                for (int i = 0; i < connections; i++)
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        var reader = new StreamReader(stream);
                        // Reads request lines up to the blank line (or end of stream) so the whole
                        // request is in before the answer goes out.
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        byte[] bytes = Encoding.ASCII.GetBytes(answer);
                        stream.Write(bytes, 0, bytes.Length);
                    }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void UnparsableStudyListIsRefused()
        {
            // A server that answers every call with a session and a body that is no study list.
            TcpListener listener = Answering("HTTP/1.1 200 OK\r\nsessionId: S1\r\nexid: X1\r\nContent-Length: 7\r\nConnection: close\r\n\r\ngarbage", 2);
            ISelvatiaViewerAPI api = Create("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            ISessionID session = api.Login("alice", "secret", "MAIN");
            // The body is not a study list, so the prior list fails with ET_PRIORLISTPARSE.
            Assert.Equal(ErrorType.ET_PRIORLISTPARSE, Fails(() => api.GetPriorList(session, Study("1002", EStudyType.StudyID))).Type);
            listener.Stop();
        }

        [Fact]
        public void HttpHelpersGetAndReadBodiesWholeOrInChunks()
        {
            // No proxy and no request body, as the constructor allows.
            var http = new CCWUVIntDecl.HttpBaseClass("", "", null, 0, null);
            string url = "http://" + m_server.Server + "/downloads/version.ini";
            string text = File.ReadAllText(Path.Combine(StandIn.Bin, "downloads", "version.ini"));
            // GetFinalResponse returns the whole body as a string, equal to the served file.
            Assert.Equal(text, http.GetFinalResponse(url, "", "GET", false));

            // A buffer smaller than the body takes the next part of it on each call.
            var response = (HttpWebResponse)http.CreateWebRequest(url, new System.Collections.Specialized.NameValueCollection(), "GET", false).GetResponse();
            var read = new List<byte>();
            // Sixteen bytes is smaller than the file, so the body arrives over several calls.
            byte[] buffer = new byte[16];
            bool more = false, done;
            do
            {
                // Each call refills the buffer with the next part and returns true once the body
                // is exhausted.
                done = http.GetResponseBody(response, ref buffer, ref more);
                // The last part may not fill the buffer, so only the bytes still missing are
                // taken: a 40-byte body is read as 16, 16, then 8.
                read.AddRange(buffer.Take(Math.Min(buffer.Length, text.Length - read.Count)));
            } while (!done && read.Count < text.Length);
            response.Close();
            // The loop also stops once every byte is read, so done must still have been reported
            // by then.
            Assert.True(done);
            Assert.Equal(text, Encoding.ASCII.GetString(read.ToArray()));

            // A body of unknown length is read to its end.
            TcpListener listener = Answering("HTTP/1.1 200 OK\r\nConnection: close\r\n\r\nwhole body", 1);
            response = (HttpWebResponse)http.CreateWebRequest("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/", new System.Collections.Specialized.NameValueCollection(), "GET", false).GetResponse();
            // Given a null buffer, the helper allocates one that holds the whole body of unknown
            // length.
            buffer = null;
            Assert.True(http.GetResponseBody(response, ref buffer, ref more));
            Assert.Equal("whole body", Encoding.ASCII.GetString(buffer));
            response.Close();
            listener.Stop();
        }

        /// <summary>
        /// Marks a script executable by running chmod through StandIn.Run.
        /// </summary>
        static void Chmod(string file)
        {
            StandIn.Run("chmod", "+x \"" + file + "\"");
        }
    }
}

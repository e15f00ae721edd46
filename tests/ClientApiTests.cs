using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CCWUVIntDecl;
using LineshaftDotMedHelper;
using ObdaNia;
using Xunit;
using ErrorType = CCWUVIntDecl.ErrorType;

namespace ObdaNia.Tests
{
    public class ClientApiTests : IDisposable
    {
        /// <summary>
        /// Study is the study being opened; Prior is listed after it, and that order shows up in
        /// the EXAM_IDENT value checked below.
        /// </summary>
        const string Study = "1.2.840.99.1002", Prior = "1.2.840.99.1001";
        /// <summary>
        /// Static, because xUnit builds a new instance of the class for each test, while the mock
        /// service only needs starting once.
        /// </summary>
        static bool s_authenticationStarted;
        /// <summary>
        /// Field initializers run in textual order, so the hub process is started before
        /// m_viewerPlugin connects to it.
        /// </summary>
        readonly HubProcess m_hub = new HubProcess();
        readonly ViewerServerProcess m_server;
        readonly InstalledLayout m_layout;
        readonly HubConnection m_viewerPlugin = new HubConnection();
        readonly DotMedAdapter m_adapter = new DotMedAdapter("Tests");

        public ClientApiTests()
        {
            // The program's authentication mock service, at the address of the settings (App.config).
            if (!s_authenticationStarted)
            {
                // Reflection reaches a private static method of the program; a missing type or
                // method ends in a NullReferenceException here.
                typeof(ContextListener).Assembly.GetType("ObdaNia.Program").GetMethod("StartAuthenticationMockService", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                s_authenticationStarted = true;
            }
            // The server is told where the authentication mock listens.
            m_server = new ViewerServerProcess("http://127.0.0.1:8735/PreLoginService.svc");
            // version.ini maps this server to viewer 2.0, which is why every Install call below
            // uses the folder "2.0".
            m_layout = new InstalledLayout("[SERVER " + m_server.Server + "]\nMIV=2.0\n");
            foreach (string file in new[] { "LineShaftCCWUVIntImpl.dll", "LineShaftWrapper.dll" })
                m_layout.Install("2.0", file, Path.Combine(StandIn.Bin, file));
            m_layout.Install("2.0", "ExamsOut.dic", Path.Combine(StandIn.Bin, "../stubs/Viewer/ExamsOut.dic"));
            // The viewer program is not rebuilt: an empty file stands where its setup puts it.
            m_layout.Install("2.0", "Miv2Lib.exe");
            // What reaches the viewer plug-in.
            m_viewerPlugin.Hub.InvokeAPI(m_adapter.CreateSubscribeRequest("CTX_CTRL_MESSAGE", "ViewerPlugin"));
        }

        public void Dispose()
        {
            // The layout goes first, clearing the environment variables it set and deleting its
            // folder, then the server, then the hub.
            m_layout.Dispose();
            m_server.Dispose();
            m_hub.Dispose();
        }

        /// <summary>The next request to the viewer plug-in that carries the element name.</summary>
        PublishRequest ViewerRequest(string name)
        {
            // Deliveries without the element are skipped; the loop ends only on a match or when
            // Next fails its assertion after five seconds of silence.
            while (true)
            {
                // Renaming the root element lets the delivered notify XML be read as a publish
                // request.
                PublishRequest outer = m_adapter.DeserializePublishRequest(m_viewerPlugin.Next().Replace("notifyRequest", "publishRequest"));
                // The delivery wraps the request that was originally published, and that inner
                // request is what gets checked.
                PublishRequest inner = m_adapter.GetSourcePublishRequest(outer);
                if (inner.GetDataElement(name) != null) return inner;
            }
        }

        /// <summary>A notification published on the hub as the viewer would publish it.</summary>
        void Publish(string topic, params string[] pairs)
        {
            var request = new PublishRequest { topic = new Topic { name = topic }, source = "Viewer" };
            // Arguments alternate name and value, so "IMAGE_PATH", "/tmp/key.png", "LABEL", "LV"
            // adds two string elements. An odd count throws when pairs[i + 1] is read.
            for (int i = 0; i < pairs.Length; i += 2) request.AddDataElementString(pairs[i], DataType.STRING, DeliveryType.STRING, pairs[i + 1]);
            m_viewerPlugin.Hub.InvokeAPI(m_adapter.SerializePublishRequest(request, true));
        }

        static T Take<T>(BlockingCollection<T> items)
        {
            T item;
            // A ten-second wait, so a missing event fails with a message instead of hanging the
            // test.
            Assert.True(items.TryTake(out item, 10000), "nothing came");
            return item;
        }

        [Fact]
        public void StudyContextOpensWithTheSessionAndReportsBack()
        {
            IClientAPI api = ClientServices.CreateClientAPI(m_server.Server);
            Assert.Equal("AlveVia.AlveVia", api.GetType().FullName);
            var changes = new BlockingCollection<StudyPatientEventArgs>();
            // The handler is attached before OpenStudyContext, so the change it raises is
            // collected.
            api.OnPatientStudyChanged += changes.Add;
            object session = api.Login("alice", "secret", "MAIN");
            // Login is expected to reach the viewer; the PASSWORD element identifies that request,
            // and its LOGIN element carries the user name.
            Assert.Equal("alice", ViewerRequest("PASSWORD").GetDataElementString("LOGIN"));

            var listener = new ContextListener { strExamId = Study };
            var exports = new BlockingCollection<SimpleEventArgs>();
            listener.ExportImageToCVIS += (s, e) => exports.Add(e);
            listener.ExportMeasurementToCVIS += (s, e) => exports.Add(e);
            // LanguageCode 7 is expected back as "/language=7" in ADD_COMMAND_LINE.
            var open = new OpenStudyEx { Session = session, StudyList = new[] { new StudyID(Study), new StudyID(Prior) }, nStudyOpenMode = (int)StudyOpenMode.MODE_STDUID, LanguageCode = 7 };
            object viewerId = api.OpenStudyContext("Tests", listener, open);

            PublishRequest prefetch = ViewerRequest("EXAM_IDENT");
            // The viewer id, a star, then each study as UID:<uid> joined by commas. A viewer id of
            // 3 would give "3*UID:1.2.840.99.1002,UID:1.2.840.99.1001".
            Assert.Equal(viewerId + "*UID:" + Study + ",UID:" + Prior, prefetch.GetDataElementString("EXAM_IDENT"));
            Assert.Equal(((ISessionID)session).ID, prefetch.GetDataElementString("IWSESSIONTOKEN"));
            Assert.Contains("/language=7", (object[])prefetch.GetDataElement("ADD_COMMAND_LINE").Items);
            Assert.Equal(Study, Take(changes).StudyInstanceUID);

            // Both notifications are published before either is taken, so the test expects the
            // listener events in publication order: the image first, then the measurement.
            Publish("EXPORTIMAGETOCVIS", "IMAGE_PATH", "/tmp/key.png", "LABEL", "LV");
            Publish("EXPORTMEASUREMENTTOCVIS", "MEASUREMENT_FILE_PATH", "/tmp/m.xml");
            SimpleEventArgs image = Take(exports);
            // The image event's Message carries the listener's strExamId.
            Assert.Equal(Study, image.Message);
            Assert.Equal("/tmp/key.png", ((exportImageInfo)image.Data).Filename);
            Assert.Equal("/tmp/m.xml", Take(exports).Data);

            api.CloseStudyContext(viewerId);
            // Closing the context is expected to send an empty EXAM_IDENT.
            Assert.Equal("", ViewerRequest("EXAM_IDENT").GetDataElementString("EXAM_IDENT"));
            api.Logout(session);
        }

        [Fact]
        public void StoragesAndPacsSearch()
        {
            IClientAPI api = ClientServices.CreateClientAPI(m_server.Server);
            object session = api.Login("alice", "secret", "MAIN");

            DicomStorageCredentials[] storages = api.GetDicomStorageCredentials(session);
            // Storages are compared in order, each as AE title@host:port.
            Assert.Equal(new[] { "ARCHIVE1@127.0.0.1:11112", "ARCHIVE2@localhost:11113" }, storages.Select(s => s.CalledAETitle + "@" + s.HostName + ":" + s.Port));

            api.SearchByKeyOnPACS(session, ESearchOnPACS.SearchByPatientID, "MRN7", "");
            // The PACS search is expected to reach the viewer as a command-line argument,
            // /SearchByPatientID=MRN7.
            Assert.Contains("/SearchByPatientID=MRN7", (object[])ViewerRequest("ADD_COMMAND_LINE").GetDataElement("ADD_COMMAND_LINE").Items);
        }

        [Fact]
        public void DeployDownloadsTheViewerSetupAndStartsIt()
        {
            // This server uses the test certificate and no authentication service.
            using (var server = new ViewerServerProcess("", ViewerServerProcess.TrustedCertificate()))
            {
                // Overwriting version.ini maps the new server to viewer 3.1, which has no folder
                // yet, so the first Deploy finds it missing.
                File.WriteAllText(Path.Combine(m_layout.UserMiv, "version.ini"), "[SERVER " + server.Server + "]\nMIV=3.1\n");
                // The viewer 3.1 is missing: the setup is downloaded and started (one that cannot start throws).
                ClientServices.Deploy(server.Server);
                // Installed and current, under both spellings of the viewer's name.
                m_layout.Install("3.1", "Miv2Lib.exe");
                // The symlink gives the executable its second spelling, because the file system
                // here is case-sensitive.
                StandIn.Run("ln", "-s Miv2Lib.exe \"" + Path.Combine(m_layout.ProgramMiv, "3.1", "MIV2Lib.exe") + "\"");
                ClientServices.Deploy(server.Server);

                // A client API whose library is missing is deployed first: here the deployment
                // installs nothing, and for a server that does not answer it fails.
                Directory.SetCurrentDirectory(m_layout.Root);
                // With the current directory at the layout root, the test expects null from
                // CreateClientAPI here rather than an exception.
                Assert.Null(ClientServices.CreateClientAPI(server.Server));
                // FreePort hands back a port that nothing listens on, so deployment against it is
                // expected to fail with ET_DEPLOYMENT_FAILED.
                Assert.Equal(ErrorType.ET_DEPLOYMENT_FAILED, Assert.ThrowsAny<JALRITOException>(() => ClientServices.CreateClientAPI("127.0.0.1:" + StandIn.FreePort())).Type);
                // Setting the directory back keeps relative paths in later tests resolving from
                // bin.
                Directory.SetCurrentDirectory(StandIn.Bin);
            }
        }

        [Fact]
        public void ControlWindowDrivesTheClientApi()
        {
            IClientAPI api = ClientServices.CreateClientAPI(m_server.Server);
            var form = new ControlForm(api, api.Login("alice", "secret", "MAIN"), m_server.Server);
            form.Show();
            ListBox events = Find<ListBox>(form, "events_listBox");
            // Polls the event list up to 100 times, 50 ms apart, which is about five seconds.
            // DoEvents lets the form's handlers add lines in between, and on timeout the returned
            // sentence makes the failed assertion readable.
            Func<string, string> logged = start =>
            {
                for (int i = 0; i < 100; i++)
                {
                    Application.DoEvents();
                    string line = events.Items.Cast<string>().FirstOrDefault(l => l.StartsWith(start));
                    if (line != null) return line;
                    System.Threading.Thread.Sleep(50);
                }
                return "nothing logged for " + start;
            };

            // The launch parameters: Add through the context menu and the parameter dialog.
            using (var timer = new Timer { Interval = 100 })
            {
                // The menu click below is still running while the parameter dialog is open. The
                // timer's ticks fill in any open ParamForm and press OK, which lets that click
                // return.
                timer.Tick += (s, e) =>
                {
                    foreach (ParamForm dialog in Application.OpenForms.OfType<ParamForm>().ToList())
                    {
                        Find<ComboBox>(dialog, "ParameterName_ComboBox").Text = "LANGUAGE_ID";
                        Find<TextBox>(dialog, "paramValue_textBox").Text = "12";
                        Find<Button>(dialog, "paramOK_button").PerformClick();
                    }
                };
                timer.Start();
                Find<ListBox>(form, "params_listBox").ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == ConstList.ContextMenu_AddItem).PerformClick();
            }
            // The dialog's name and value are expected as one "name=value" entry.
            Assert.Equal(new[] { "LANGUAGE_ID=12" }, Find<ListBox>(form, "params_listBox").Items.Cast<string>());

            Find<TextBox>(form, "studyId_textBox").Text = Study;
            Find<Button>(form, "open_button").PerformClick();
            Assert.StartsWith("Opened " + Study, logged("Opened"));
            // The LANGUAGE_ID parameter is expected to reach the viewer as "/language=12" in the
            // open request.
            Assert.Contains("/language=12", (object[])ViewerRequest("EXAM_IDENT").GetDataElement("ADD_COMMAND_LINE").Items);
            Assert.Contains("uid=" + Study, logged("Patient/study changed"));
            Publish("EXPORTMEASUREMENTTOCVIS", "MEASUREMENT_FILE_PATH", "/tmp/m.xml");
            Assert.Equal("Export measurement: /tmp/m.xml", logged("Export measurement"));

            Find<Button>(form, "storages_button").PerformClick();
            Assert.Equal("  ARCHIVE1@127.0.0.1:11112", logged("  ARCHIVE1"));
            Find<TextBox>(form, "searchKey_textBox").Text = "MRN7";
            Find<ComboBox>(form, "searchType_comboBox").SelectedItem = ESearchOnPACS.SearchByPatientID;
            Find<Button>(form, "search_button").PerformClick();
            Assert.Equal("Searched SearchByPatientID MRN7", logged("Searched"));
            Find<Button>(form, "close_button").PerformClick();
            Assert.StartsWith("Closed viewer", logged("Closed"));
            Find<Button>(form, "logout_button").PerformClick();
            // Logging out is expected to dispose the control window.
            Assert.True(form.IsDisposed);
        }

        static T Find<T>(Control form, string name) where T : Control
        {
            // The search covers child controls. No match throws on [0], and a control of another
            // type fails the cast.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>Runs the action, closing each message box it shows; returns their texts.</summary>
        static List<string> MessageBoxes(Action action)
        {
            var texts = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Message boxes are recognised by their form type name, and their text is read
                    // from the private field msgbox_text. If that field is absent, GetValue is
                    // called on null and throws.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                // The action runs on this thread, so the ticks only reach a box while that box's
                // own message loop is pumping.
                action();
            }
            return texts;
        }

        /// <summary>Every failure reaches the caller as AlveViaException, a JALRITOException.</summary>
        static ErrorType Refused(Action call)
        {
            // ThrowsAny also accepts derived types, and the next line pins the concrete class by
            // name.
            JALRITOException ex = Assert.ThrowsAny<JALRITOException>(call);
            Assert.Equal("AlveViaException", ex.GetType().Name);
            return ex.Type;
        }

        LoginForm Form(string user, string password, bool token = false)
        {
            var form = new LoginForm();
            Find<TextBox>(form, "server_textBox").Text = m_server.Server;
            Find<TextBox>(form, "username_textBox").Text = user;
            // With a token, the institution and password boxes are left untouched, and the form
            // itself is expected to have filled TokenID_textBox.
            Find<RadioButton>(form, "Token_radioButton").Checked = token;
            if (!token)
            {
                Find<TextBox>(form, "institution_textBox").Text = "MAIN";
                Find<TextBox>(form, "password_textBox").Text = password;
            }
            return form;
        }

        [Fact]
        public void LoginWindowLogsInWithPasswordOrGeneratedToken()
        {
            LoginForm byPassword = Form("alice", "secret");
            Assert.Empty(MessageBoxes(byPassword.Login));
            Assert.NotNull(byPassword.m_loginSession);
            // A fresh LoginForm is expected to show the user and server of the last successful
            // login.
            Assert.Equal("alice", Find<TextBox>(new LoginForm(), "username_textBox").Text);
            Assert.Equal(m_server.Server, Find<TextBox>(new LoginForm(), "server_textBox").Text);
            // The password contains &, =, + and %, and its login is expected to succeed without a
            // message box.
            Assert.Empty(MessageBoxes(Form("bob", "a&b=c+d %").Login));

            LoginForm byToken = Form("alice", "", token: true);
            Assert.NotEqual("", Find<TextBox>(byToken, "TokenID_textBox").Text);
            Assert.Empty(MessageBoxes(byToken.Login));
            Assert.True(((ISessionID)byToken.m_loginSession).Valid());
        }

        [Fact]
        public void RefusedLoginsAndRequests()
        {
            // Each empty field is expected to give exactly one message box with its own text.
            Assert.Equal(new[] { "Username is empty!" }, MessageBoxes(Form("", "secret").Login));
            LoginForm noServer = Form("alice", "secret");
            Find<TextBox>(noServer, "server_textBox").Text = "";
            Assert.Equal(new[] { "Server is empty!" }, MessageBoxes(noServer.Login));
            Assert.Equal(new[] { "Password is empty!" }, MessageBoxes(Form("alice", "").Login));
            LoginForm noToken = Form("alice", "", token: true);
            Find<TextBox>(noToken, "TokenID_textBox").Text = "";
            Assert.Equal(new[] { "Token ID is empty!" }, MessageBoxes(noToken.Login));

            LoginForm wrongPassword = Form("alice", "wrong");
            Assert.Equal(new[] { "Login failed!" }, MessageBoxes(wrongPassword.Login));
            Assert.Null(wrongPassword.m_loginSession);
            // A wrong server, then the right one.
            string wrongServer = "127.0.0.1:" + StandIn.FreePort();
            // The wrong server gets a version section, so the failure comes from the unreachable
            // server and not from a missing version entry.
            File.AppendAllText(Path.Combine(m_layout.UserMiv, "version.ini"), "[SERVER " + wrongServer + "]\nMIV=2.0\n");
            LoginForm retried = Form("alice", "secret");
            Find<TextBox>(retried, "server_textBox").Text = wrongServer;
            Assert.Equal(new[] { "Login failed!" }, MessageBoxes(retried.Login));
            Find<TextBox>(retried, "server_textBox").Text = m_server.Server;
            Assert.Empty(MessageBoxes(retried.Login));
            Assert.NotNull(retried.m_loginSession);
            LoginForm wrongToken = Form("alice", "", token: true);
            Find<TextBox>(wrongToken, "TokenID_textBox").Text = Guid.NewGuid().ToString();
            Assert.Equal(new[] { "Login failed!" }, MessageBoxes(wrongToken.Login));

            IClientAPI api = ClientServices.CreateClientAPI(m_server.Server);
            object session = api.Login("alice", "secret", "MAIN");
            // Viewer id "99" was never opened.
            Assert.Equal(ErrorType.ET_VIEWER_INSTANCE_NULL, Refused(() => api.CloseStudyContext("99")));
            // A plain object is not a session, so the call is expected to be refused with
            // ET_SESSIONNOTVALID.
            Assert.Equal(ErrorType.ET_SESSIONNOTVALID, Refused(() => api.GetDicomStorageCredentials(new object())));

            Assert.Equal(ErrorType.ET_DEPLOYMENT_FAILED, Assert.ThrowsAny<JALRITOException>(() => ClientServices.Deploy("127.0.0.1:" + StandIn.FreePort())).Type);

            // The hub is killed last, because nothing can reach the viewer afterwards. Dispose's
            // later Kill checks HasExited before killing again.
            m_hub.Kill();
            Assert.Equal(ErrorType.ET_VIEWER_COMMUNICATION_ERROR, Refused(() => ClientServices.CreateClientAPI(m_server.Server).Login("alice", "secret", "MAIN")));
        }
    }
}

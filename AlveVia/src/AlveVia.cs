/*
 * Logs a user in to the viewer server with an HTTP GET whose response headers carry the session,
 * then drives the viewer's plug-ins by publishing XML requests on the LineShaft hub. Every hub
 * request goes through Send, which connects on first use, tags the request with a fresh MESSAGE_ID
 * and blocks until OnNotification sees an answer with that id or the timeout passes.
 * OnNotification, called by the hub wrapper, also routes image and measurement exports to the open
 * study's ViewerContext and raises OnPatientStudyChanged for patient context changes. The open
 * study lives in m_openExam, set by OpenStudyContext and cleared by CloseStudyContext or Logout.
 * Storage servers are read from ExamsOut.dic beside the viewer executable.
 */
namespace AlveVia
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Threading;
    using CCWUVIntDecl;
    using LineshaftDotMedHelper;
    using LineShaftWrapper;
    using ErrorType = CCWUVIntDecl.ErrorType;

    /// <summary>
    /// The client API: authenticates against the viewer server over HTTP, and reaches the viewer's
    /// plug-ins through the LineShaft hub, waiting for the answer to each request.
    /// </summary>
    public class AlveVia : IClientAPI
    {
        #region Private Members
        /// <summary>
        /// Process-wide count of instances, raised with Interlocked in the constructor so that two
        /// clients in one process never share an owner id.
        /// </summary>
        private static int s_instances;
        private readonly string m_server;
        private readonly string m_viewerExecutable;
        /// <summary>
        /// Owner id used for the hub subscriptions and the plug-in load and close requests; for
        /// process 4120 and the second instance it is the plug-in constant followed by ".4120.2".
        /// </summary>
        private readonly string m_ownerInstance;
        private readonly DotMedAdapter m_adapter;
        private readonly OpenExam m_openExam = new OpenExam();
        /// <summary>
        /// Null until Connect attaches to the hub; set back to null by Logout and by Invoke when
        /// the hub is not running, so that the next Send attaches again.
        /// </summary>
        private ILineShaftWrapperAPI m_lineShaft;
        /// <summary>
        /// Last MESSAGE_ID handed out; Send raises it atomically, so the first request carries 1
        /// and concurrent requests never share an id.
        /// </summary>
        private long m_messageId;
        // Requests sent and not yet answered, by MESSAGE_ID.
        private readonly Dictionary<long, ManualResetEvent> m_pending = new Dictionary<long, ManualResetEvent>();
        /// <summary>
        /// Credentials of the last login, reused by the later hub requests; LoginWithToken leaves
        /// the password and institution empty.
        /// </summary>
        private string m_userName = string.Empty;
        private string m_password = string.Empty;
        private string m_institution = string.Empty;
        #endregion Private Members

        /// <summary>
        /// Raised from OnNotification for each patient context notification, with the patient and
        /// study fields read from it.
        /// </summary>
        public event OnMultiStudiesNotification OnPatientStudyChanged;

        /// <summary>
        /// Created by AlveVia.Factory with the executables it found for the server; the hub is
        /// attached by the LineShaft wrapper, which finds its own.
        /// </summary>
        public AlveVia(string server, string viewerExecutable, string lineShaftExecutable)
        {
            m_server = server;
            m_viewerExecutable = viewerExecutable;
            m_ownerInstance = Constants.CCWUVINT_PLUGIN + "." + System.Diagnostics.Process.GetCurrentProcess().Id + "." + Interlocked.Increment(ref s_instances);
            m_adapter = new DotMedAdapter(m_ownerInstance);
        }

        #region IClientAPI Members

        /// <summary>
        /// The HTTP authentication runs first, so a rejected login throws before the stored
        /// credentials change or the hub is touched.
        /// </summary>
        public object Login(string userName, string password, string intitution)
        {
            SessionID session = Authenticate("/getoncall?login=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password) + "&institution=" + Uri.EscapeDataString(intitution) + "&time=0");
            m_userName = userName;
            m_password = password;
            m_institution = intitution;
            // Send connects to the hub first, then waits for the plug-ins to answer this login
            // request.
            Send(id => m_adapter.CreateLoginRequest(new[] { m_server }, new[] { userName }, new[] { password }, new[] { intitution }, id),
                 Constants.LS_TOPIC_SETCONTEXT_RESPONSE_TIMEOUT);
            return session;
        }

        /// <summary>
        /// Unlike Login, sends no login request on the hub; it only attaches to it and loads the
        /// plug-in.
        /// </summary>
        public object LoginWithToken(string token, string userName)
        {
            SessionID session = Authenticate("/getsessionbytoken?login=" + Uri.EscapeDataString(userName) + "&token=" + Uri.EscapeDataString(token) + "&configName=&institution=&time=0");
            m_userName = userName;
            m_password = string.Empty;
            m_institution = string.Empty;
            // The viewer plug-in gets the session with each study (IWSESSIONTOKEN).
            Connect();
            return session;
        }

        public void Logout(object sessionId)
        {
            // Both requests need an attached hub, and Send attaches again if needed; if either one
            // fails, the exception leaves the exam context and the hub connection in place.
            ValidSession(sessionId);
            Send(id => m_adapter.CreateLogoutRequest(new[] { m_server }, new[] { m_userName }, id), Constants.LS_TOPIC_SETCONTEXT_RESPONSE_TIMEOUT);
            Send(id => m_adapter.CreatePluginCloseRequest(m_ownerInstance, Constants.CCWUVINT_PLUGIN, id), Constants.LS_TOPIC_LOADCLOSE_RESPONSE_TIMEOUT);
            m_openExam.ClearExamContext();
            m_lineShaft.Dispose();
            m_lineShaft = null;
        }

        /// <summary>
        /// Opens the first study of the list, the others as its priors, and returns the viewer id
        /// that CloseStudyContext takes.
        /// </summary>
        public object OpenStudyContext(string viewerName, IContextListener listener, OpenStudy openStudyInfo)
        {
            // A null open request, a null study list and an empty one are all rejected before any
            // state changes.
            if (openStudyInfo == null || openStudyInfo.StudyList == null || openStudyInfo.StudyList.Length == 0)
            {
                throw new AlveViaException(ErrorType.ET_ERROR_IN_PARAMETERS, "No study to open");
            }
            SessionID session = ValidSession(openStudyInfo.Session);
            OpenStudyEx openStudyEx = openStudyInfo as OpenStudyEx;

            // The study open modes ACC, NCD and STDUID are the exam types ACC, NCD and UID.
            int studyType = openStudyEx != null ? openStudyEx.nStudyOpenMode : (int)StudyOpenMode.MODE_STDUID;
            // The worklist item for the first study is then read back from m_openExam under its
            // lock, and the priors are filled in on it.
            m_openExam.SetCurrentExam(openStudyInfo.StudyList[0].StudyInstanceUID, studyType);
            DotMedAdapter.WorklistItem item;
            lock (m_openExam.m_ExamLock)
            {
                item = m_openExam.m_StudyItem;
                List<DotMedAdapter.Exam> priors = new List<DotMedAdapter.Exam>();
                // Each study after the first becomes a prior with the first study's exam type; for
                // UIDs A, B and C the item is for A with priors B and C.
                for (int i = 1; i < openStudyInfo.StudyList.Length; i++)
                {
                    DotMedAdapter.Exam prior = new DotMedAdapter.Exam();
                    prior.id = openStudyInfo.StudyList[i].StudyInstanceUID;
                    prior.stdType = item.exam.stdType;
                    priors.Add(prior);
                }
                item.exam.priors = priors.ToArray();
            }

            // The viewer id returned below is the item's itemID, not the accession number stored
            // here.
            ViewerContext context = new ViewerContext();
            context.ContextListener = listener;
            context.AccessionNumber = item.exam.id;
            if (listener != null)
            {
                context.ExportImageToCVIS += listener.OnExportImageToCVIS;
                context.ExportMeasurementToCVIS += listener.OnExportMeasurementToCVIS;
            }
            // The context is stored before the request is sent, because OnNotification drops
            // exports that arrive while no context is set.
            m_openExam.SetExamContext(context);

            // An empty server in the open request falls back to the server given at construction.
            string server = string.IsNullOrEmpty(openStudyInfo.Server) ? m_server : openStudyInfo.Server;
            try
            {
                Send(id => m_adapter.CreatePrefetchRequest(new[] { server }, new[] { m_userName }, new[] { session.ID }, new[] { m_institution },
                                                            0, new[] { item }, CommandLine(openStudyInfo), id, Constants.CCWUVINT_PLUGIN),
                     Constants.LS_TOPIC_SETCONTEXT_RESPONSE_TIMEOUT);
            }
            catch (AlveViaException)
            {
                // A failed or unanswered open removes the context just stored, so a half-opened
                // study never receives exports.
                m_openExam.ResetExamContext();
                throw;
            }
            return item.itemID;
        }

        public void SearchByKeyOnPACS(object sessionId, ESearchOnPACS searchType, string searchKey, string sSearchCriteria)
        {
            SessionID session = ValidSession(sessionId);
            // NoSearch and an empty key are rejected before anything is sent.
            if (searchType == ESearchOnPACS.NoSearch)
            {
                throw new AlveViaException(ErrorType.ET_INCORRECT_SEARCH_TYPE, "No search type given");
            }
            if (string.IsNullOrEmpty(searchKey))
            {
                throw new AlveViaException(ErrorType.ET_ERROR_IN_PARAMETERS, "No search key given");
            }

            // The viewer searches the PACS itself, told by its command line.
            List<string> commandLine = new List<string>();
            commandLine.Add("/" + Constants.JALRITO_CMD_LINE);
            // The switch is the enum member's name, so a key of 123 with member X gives "/X=123".
            commandLine.Add("/" + searchType + "=" + searchKey);
            if (!string.IsNullOrEmpty(sSearchCriteria))
            {
                // Extra criteria go on the command line as given, with no leading slash added.
                commandLine.Add(sSearchCriteria);
            }
            // The prefetch request carries no worklist items, only the command line.
            Send(id => m_adapter.CreatePrefetchRequest(new[] { m_server }, new[] { m_userName }, new[] { session.ID }, new[] { m_institution },
                                                        0, new DotMedAdapter.WorklistItem[0], commandLine.ToArray(), id, Constants.CCWUVINT_PLUGIN),
                 Constants.LS_TOPIC_SETCONTEXT_RESPONSE_TIMEOUT);
        }

        public void CloseStudyContext(object viewerId)
        {
            string contextIdent = viewerId as string;
            // Only a string id that m_openExam still holds is accepted; after a close, the same id
            // is rejected.
            if (contextIdent == null || !m_openExam.CheckValidContextIdent(contextIdent))
            {
                throw new AlveViaException(ErrorType.ET_VIEWER_INSTANCE_NULL, "Unknown viewer id");
            }
            // After a token login the stored password sent here is empty.
            Send(id => m_adapter.CreateCloseAllExamsRequest(new[] { m_server }, new[] { m_userName }, new[] { m_password }, new[] { m_institution }, id),
                 Constants.LS_TOPIC_SETCONTEXT_RESPONSE_TIMEOUT);
            // The context is cleared only after the plug-ins answered; a timeout leaves it set.
            m_openExam.ClearExamContext();
        }

        /// <summary>
        /// The storage servers of the [Storage ServersConfiguration] section of the viewer's
        /// ExamsOut.dic, each in its own [DATASOURCE#n] section.
        /// </summary>
        public DicomStorageCredentials[] GetDicomStorageCredentials(object sessionId)
        {
            ValidSession(sessionId);
            // Keeps the path up to and including its last slash or backslash: "C:\V\viewer.exe"
            // gives "C:\V\", and a bare file name gives an empty folder, so the file is looked up
            // relative to the current directory.
            string folder = m_viewerExecutable.Substring(0, m_viewerExecutable.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            string examsOut = folder + "ExamsOut.dic";
            if (!File.Exists(examsOut))
            {
                throw new AlveViaException(ErrorType.ET_ERROR_IN_PARAMETERS, examsOut + " does not exist");
            }

            // Sections are keyed by the whole trimmed header line, end key included; a repeated
            // header replaces the earlier section.
            Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> section = null;
            foreach (string entry in File.ReadAllText(examsOut).Split(Constants.CONFIG_ENTRY_DELIMITER))
            {
                string line = entry.Trim();
                if (line.Length > 0 && line[0] == Constants.START_SECTION_NAME_KEY && line[line.Length - 1] == Constants.END_SECTION_KEY)
                {
                    section = new Dictionary<string, string>();
                    sections[line] = section;
                }
                else if (section != null && line.IndexOf(Constants.NAME_VALUE_DELIMITER) > 0)
                {
                    int pos = line.IndexOf(Constants.NAME_VALUE_DELIMITER);
                    section[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim();
                }
            }

            List<DicomStorageCredentials> credentials = new List<DicomStorageCredentials>();
            Dictionary<string, string> config;
            string count;
            try
            {
                // A missing configuration section or count yields an empty array; a count of 0 or
                // less yields no iterations.
                if (sections.TryGetValue(Constants.STORAGE_SERVER_CONFIG_SECTION, out config) && config.TryGetValue(Constants.STORAGE_NUMBER, out count))
                {
                    // The count is parsed again on each pass; text that is not a number ends here
                    // as a FormatException.
                    for (int i = 1; i <= int.Parse(count); i++)
                    {
                        Dictionary<string, string> source;
                        // The section key is the data source prefix, the index and the end key; a
                        // missing numbered section is skipped, while a present one without host,
                        // port or AE title throws KeyNotFoundException.
                        if (sections.TryGetValue(Constants.DATA_SOURCE_SECTION + i + Constants.END_SECTION_KEY, out source))
                        {
                            credentials.Add(new DicomStorageCredentials(source[Constants.HOST_NAME], int.Parse(source[Constants.DICOM_PORT]), source[Constants.CALLED_AE_TITLE]));
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is KeyNotFoundException)
            {
                // Only parse and missing-key failures are wrapped, each with the file path in the
                // message.
                throw new AlveViaException(ErrorType.ET_ERROR_IN_PARAMETERS, examsOut + ": " + ex.Message, ex);
            }
            return credentials.ToArray();
        }

        #endregion IClientAPI Members

        #region Private Methods

        /// <summary>
        /// Sends a login servlet request (e.g. "/getoncall?...") to the viewer server; the answer
        /// is in the response headers: error_code and error_message, or sessionId and exid.
        /// </summary>
        private SessionID Authenticate(string servletQuery)
        {
            HttpBaseClass http = new HttpBaseClass("", "", "", 443, "");
            HttpWebResponse res;
            try
            {
                // A GET with no extra headers; HttpWebRequest.GetResponse throws WebException for
                // connection failures and for HTTP error statuses alike.
                res = (HttpWebResponse)http.CreateWebRequest("http://" + m_server + servletQuery, new NameValueCollection(), "GET", true).GetResponse();
            }
            catch (WebException e)
            {
                throw new AlveViaException(ErrorType.ET_NOSERVERAVAILABLE, "Web Exception", e);
            }
            catch (UriFormatException e)
            {
                throw new AlveViaException(ErrorType.ET_ERROR_IN_PARAMETERS, "Invalid server " + m_server, e);
            }
            // The headers are read before Close, and an error_code header wins over any session
            // headers that come with it.
            string code = res.Headers["error_code"];
            string message = res.Headers["error_message"];
            SessionID session = new SessionID();
            session.ID = res.Headers["sessionId"];
            session.ExID = res.Headers["exid"];
            res.Close();

            if (code != null)
            {
                // The code "14" maps to ET_USERNOTFOUND and any other code to ET_RESPONSEERROR;
                // the message reads "#<code> <message>".
                throw new AlveViaException(code == "14" ? ErrorType.ET_USERNOTFOUND : ErrorType.ET_RESPONSEERROR, "#" + code + " " + message);
            }
            // A response without an error still needs both sessionId and exid.
            if (session.ID == null || session.ExID == null)
            {
                throw new AlveViaException(ErrorType.ET_RESPONSEERROR, "# null session ID");
            }
            return session;
        }

        private static SessionID ValidSession(object sessionId)
        {
            SessionID session = sessionId as SessionID;
            // Anything that is not a SessionID, and any SessionID whose Valid() returns false,
            // fails the same way.
            if (session == null || !session.Valid())
            {
                throw new AlveViaException(ErrorType.ET_SESSIONNOTVALID, "Session not valid");
            }
            return session;
        }

        /// <summary>
        /// The viewer's command line for the study: the JALRITO switch and the options of the
        /// open request.
        /// </summary>
        private static string[] CommandLine(OpenStudy openStudyInfo)
        {
            List<string> commandLine = new List<string>();
            commandLine.Add("/" + Constants.JALRITO_CMD_LINE);
            // Lights and security switches are always present, as on/off and 1/0.
            commandLine.Add("/" + Constants.LIGHTS_ON_OFF_CMD_LINE + "=" + (openStudyInfo.LightsOn_Flag == UserInterfaceScheme.LightsOn ? "on" : "off"));
            commandLine.Add("/" + Constants.SECURITY_CMD_LINE + "=" + (openStudyInfo.IsSecured ? "1" : "0"));
            OpenStudyEx openStudyEx = openStudyInfo as OpenStudyEx;
            if (openStudyEx != null)
            {
                // A language switch is added only for a code other than 0 and the server's own
                // language code.
                if (openStudyEx.LanguageCode != OpenStudyEx.ServerLanguageCode && openStudyEx.LanguageCode != 0)
                {
                    commandLine.Add("/" + Constants.LANGUAGE_CMD_LINE + "=" + openStudyEx.LanguageCode);
                }
                if (!string.IsNullOrEmpty(openStudyEx.DateFormat))
                {
                    commandLine.Add("/" + Constants.DATEFORMAT_CMD_LINE + "=" + openStudyEx.DateFormat);
                }
            }
            if (openStudyInfo.TagList != null && openStudyInfo.TagList.IsValid)
            {
                List<string> tags = new List<string>();
                // Labels and descriptions are paired by index up to TagList.Length; labels A and B
                // with descriptions x and y give "A=x;B=y" after the tag switch.
                for (int i = 0; i < openStudyInfo.TagList.Length; i++)
                {
                    tags.Add(openStudyInfo.TagList.LabelList[i] + "=" + openStudyInfo.TagList.DescriptionList[i]);
                }
                commandLine.Add("/" + Constants.TAGLIST_CMD_LINE + "=" + string.Join(";", tags.ToArray()));
            }
            return commandLine.ToArray();
        }

        /// <summary>
        /// Attaches to the hub through the LineShaft wrapper of the server, subscribes to the
        /// answers and notifications, and loads this plug-in.
        /// </summary>
        private void Connect()
        {
            // Returns at once while attached, which also makes the Send call at the end of this
            // method skip straight to sending.
            if (m_lineShaft != null)
            {
                return;
            }
            ILineShaftWrapperAPI lineShaft;
            try
            {
                lineShaft = new LineShaftWrapperFactory().CreateLineShaftWrapperAPI(m_server);
            }
            catch (Exception ex)
            {
                throw new AlveViaException(ErrorType.ET_VIEWER_COMMUNICATION_ERROR, ex.Message, ex);
            }
            // A factory that returns null is treated like one that throws.
            if (lineShaft == null)
            {
                throw new AlveViaException(ErrorType.ET_VIEWER_COMMUNICATION_ERROR, "Unable to launch lineshaft/create LineShaftInterface");
            }
            // The handler is attached before any subscription is sent, so no answer can arrive
            // unseen.
            lineShaft.OnInvokeAPI += OnNotification;
            // The field is set before the Invoke calls below because Invoke publishes through it.
            m_lineShaft = lineShaft;
            // The subscriptions come before the plug-in load, so the load answer and later exports
            // and patient contexts are delivered to OnNotification.
            Invoke(m_adapter.CreateLoadResponseSubscription(m_ownerInstance));
            Invoke(m_adapter.CreateCloseResponseSubscription(m_ownerInstance));
            Invoke(m_adapter.CreateContextResponseSubscriptionSync(m_ownerInstance));
            Invoke(m_adapter.CreateSubscribeXml(Constants.JALRITO_TOPIC_EXPORTIMAGETOCVIS, ""));
            Invoke(m_adapter.CreateSubscribeXml(Constants.JALRITO_TOPIC_EXPORTMSRMTTOCVIS, ""));
            Invoke(m_adapter.CreateSubscribeXml(Constants.CCWUVINT_PATIENTCONTEXT, ""));
            Send(id => m_adapter.CreatePluginLoadRequest(m_ownerInstance, Constants.CCWUVINT_PLUGIN, id), Constants.LS_TOPIC_LOADCLOSE_RESPONSE_TIMEOUT);
        }

        private void Invoke(string xml)
        {
            try
            {
                m_lineShaft.InvokeAPI(xml);
            }
            catch (LineShaftNotRunningException ex)
            {
                // Dropping the wrapper makes the next Connect create a new one instead of reusing
                // a hub that is not running.
                m_lineShaft = null;
                throw new AlveViaException(ErrorType.ET_VIEWER_COMMUNICATION_ERROR, Constants.LINESHAFTPLUGINMANAGER + " is not running", ex);
            }
        }

        /// <summary>
        /// Publishes the request built for a new MESSAGE_ID and waits up to timeout milliseconds
        /// for the answer carrying that id.
        /// </summary>
        private void Send(Func<long, string> request, int timeout)
        {
            Connect();
            // Ids come from a shared atomic counter, so concurrent Sends wait on different events.
            long id = Interlocked.Increment(ref m_messageId);
            using (ManualResetEvent answered = new ManualResetEvent(false))
            {
                lock (m_pending)
                {
                    // The event is registered before the request goes out, so an answer arriving
                    // before WaitOne still sets it and the wait returns at once.
                    m_pending[id] = answered;
                }
                try
                {
                    Invoke(request(id));
                    // The timeout is in milliseconds; any answer carrying the id ends the wait,
                    // whatever its content.
                    if (!answered.WaitOne(timeout))
                    {
                        throw new AlveViaException(ErrorType.ET_VIEWER_COMMUNICATION_ERROR, "No answer from the viewer plug-ins");
                    }
                }
                catch (DotMedAdapterException ex)
                {
                    throw new AlveViaException(ErrorType.ET_PROTOCOL_ERROR, ex.Message, ex);
                }
                finally
                {
                    // Removal under the same lock that OnNotification holds while setting the
                    // event means no Set reaches the event once using disposes it.
                    lock (m_pending)
                    {
                        m_pending.Remove(id);
                    }
                }
            }
        }

        /// <summary>
        /// What the hub delivers: answers to our requests, the exports of the open study, and the
        /// patient context.
        /// </summary>
        private void OnNotification(string xml)
        {
            NotifyRequest notification = m_adapter.DeserializeNotifyRequest(xml);
            string topic = notification.topic.name;
            // Exports are checked before MESSAGE_ID, so an export carrying an id is never taken as
            // an answer.
            if (topic == Constants.JALRITO_TOPIC_EXPORTIMAGETOCVIS || topic == Constants.JALRITO_TOPIC_EXPORTMSRMTTOCVIS)
            {
                ViewerContext context = m_openExam.GetExamContext();
                // Exports arriving while no study is open are dropped.
                if (context == null)
                {
                    return;
                }
                if (topic == Constants.JALRITO_TOPIC_EXPORTIMAGETOCVIS)
                {
                    exportImageInfo image = new exportImageInfo();
                    image.Label = notification.GetDataElementString(Constants.JALRITO_EXPORTIMAGE_LABEL);
                    image.Description = notification.GetDataElementString(Constants.JALRITO_EXPORTIMAGE_DESCRIPTION);
                    image.Text = notification.GetDataElementString(Constants.JALRITO_EXPORTIMAGE_TEXT);
                    image.Filename = notification.GetDataElementString(Constants.JALRITO_EXPORTIMAGE_PATH);
                    image.StudyUID = notification.GetDataElementString(Constants.JALRITO_EXPORTIMAGE_STUDY_UID);
                    context.ExportImage(image);
                }
                else
                {
                    context.ExportMeasurement(notification.GetDataElementString(Constants.JALRITO_MEASUREMENT_FILE_PATH));
                }
            }
            else if (topic == Constants.CCWUVINT_PATIENTCONTEXT)
            {
                // The handler is copied first so an unsubscribe between the check and the call
                // cannot cause a null call.
                OnMultiStudiesNotification handler = OnPatientStudyChanged;
                if (handler != null)
                {
                    handler(new StudyPatientEventArgs(notification.GetDataElementString(Constants.PATIENT_LAST_NAME),
                                                      notification.GetDataElementString(Constants.PATIENT_FIRST_NAME),
                                                      notification.GetDataElementString(Constants.PATIENT_MRN),
                                                      notification.GetDataElementString(Constants.PATIENT_DOB),
                                                      notification.GetDataElementString(Constants.STUDY_DATE),
                                                      notification.GetDataElementString(Constants.STUDY_TIME),
                                                      notification.GetDataElementString(Constants.STUDY_ID),
                                                      notification.GetDataElementString(Constants.STUDY_INSTID),
                                                      notification.GetDataElementString(Constants.ACC_NUM),
                                                      notification.GetDataElementString(Constants.MODALITY)));
                }
            }
            else if (notification.GetDataElement(LineshaftDotMedHelper.Constants.LS_PARAM_MESSAGE_ID) != null)
            {
                long id = notification.GetDataElementLong(LineshaftDotMedHelper.Constants.LS_PARAM_MESSAGE_ID);
                lock (m_pending)
                {
                    ManualResetEvent answered;
                    // An id with no waiting Send, such as one that already timed out, is ignored.
                    if (m_pending.TryGetValue(id, out answered))
                    {
                        answered.Set();
                    }
                }
            }
        }

        #endregion Private Methods
    }
}

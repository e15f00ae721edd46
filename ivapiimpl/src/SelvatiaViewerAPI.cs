/*
 * Drives an external viewer program: it logs in over HTTP for a session, resolves study
 * identifiers and priors through server servlets, and starts the viewer executable with a command
 * line built from stored settings, custom switches and per-call parameters. Each started viewer is
 * a ContextID kept in m_Viewers, and its window events are routed to the Handle* methods. On a
 * final close the context is queued, and a low-priority thread started by the constructor disposes
 * queued contexts every four seconds until Dispose sets the stop flag. When performance logging is
 * on, public calls record timings that travel on the next viewer's command line and are then
 * cleared.
 */
using System;
using System.Diagnostics;
using System.IO; //for using Path 
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Collections.Specialized;
using ivapi;
using CCWUVIntDecl;

namespace ivapiimpl
{
	/// <summary>
	/// This C# file is part of the SelvatiaViewerAPI library
	/// </summary>
	internal class SelvatiaViewerAPI : ivapi.ISelvatiaViewerAPI 
	{
        /// <summary>
        /// Host, possibly with a port and a context path, that every servlet URL and viewer /server
        /// switch is built from. change_server_ip replaces it, and in session-token mode
        /// SplitServerIPandSite splits off the part from the first '/'.
        /// </summary>
        private String m_Server;

        /// <summary>
        /// Contexts started by this object. A context leaves only when its close message carries
        /// bit 128 or when CloseAllViewers clears the list, and Context_OnFocus ignores contexts
        /// not found here.
        /// </summary>
        private ArrayList m_Viewers;
        /// <summary>
        /// Backing store of m_syncClosedVwrs; the code reaches it only through that synchronized
        /// wrapper, so the event handlers and the cleanup thread can share it.
        /// </summary>
        private Queue m_ClosedVwrs;
        private Queue m_syncClosedVwrs;
        /// <summary>
        /// Runs DisposeContext; it is started in the constructor and ends only through _shouldStop.
        /// </summary>
        private Thread CleanupContextThread;
        /// <summary>
        /// Set by Dispose(true) and polled by the cleanup loop; it is volatile so the cleanup
        /// thread sees the write without a lock.
        /// </summary>
        private volatile bool _shouldStop = false;

        /// <summary>
        /// Chooses the transport switch: true gives " /dakiis" and false gives " /pipe". It is set
        /// by WEBDX, RTI and PIPE.
        /// </summary>
        private bool	m_bRTI;
        /// <summary>
        /// The nullable settings stay null until SetParameter gives them a value.
        /// formatViewerParameterSwitch emits a switch for one of them only when it has a value, so
        /// null means no switch at all.
        /// </summary>
        private bool?	m_bLightsOn;
        private bool?	m_RequestPriors;
        private bool?	m_bInFocus;
        private bool?	m_bRight;
        private int?	m_LanguageID;
        private bool    m_bUseCurtain;
        /// <summary>
        /// Transport, language and lights switches from the last formatViewerParameterSwitch call,
        /// reused on the curtain's command line by LaunchBlankViewer.
        /// </summary>
        private string  m_SavedParams;
		private bool?	m_bOnCDP;
		/// <summary>
		/// Blank viewer started by CloseStudyContext when USE_CURTAIN is on. The next
		/// CheckAndCloseCurtain closes it and queues it for disposal, so at most one exists at a
		/// time.
		/// </summary>
		private ContextID m_CurrentCurtain;
		private bool	m_bLoadDialog;
		/// <summary>
		/// When true, the four-argument Login treats its token as a session token, and
		/// SplitServerIPandSite separates a context path from m_Server.
		/// </summary>
		private bool	m_bLoginBySessionToken;
		private ESecuritySettings? m_SecurityLevel;
		
		
		
		/// <summary>
		/// The names of these values are written as they stand into the /patientsfolder switch and
		/// matched ignoring case by SetParameter.
		/// </summary>
		private enum EPatientsFolderSettings
		{
			Never = 0,
			Always,
			Separate
		}
		/// <summary>
		/// Written into the /security switch as its integer value, so Unencrypted gives "
		/// /security=0" and Encrypted gives " /security=1".
		/// </summary>
		private enum ESecuritySettings
		{
			Unencrypted = 0,
			Encrypted
		}
		/// <summary>
		/// Parameter names matched with Enum.Parse ignoring case. SetParameter and GetParameter
		/// strip '/' and '-' first, and formatViewerParameterSwitch trims and upper-cases first. In
		/// SetParameter and GetParameter, names that do not parse are handled as custom switches.
		/// </summary>
		private enum EViewerParameters
		{
			WEBDX = 0,
			LOGIN_BY_SESSION_TOKEN,
			PATIENTSFOLDER,
			REQUEST_PRIORS,
			IN_FOCUS,
			ON_RIGHT,
			LIGHTS_ON,
			LANGUAGE_ID,
			USE_CURTAIN,
			SECURITY,
			LOAD_DIALOG,
            ON_CDP,
			// aliases
			LANGUAGE,
			UNFOCUSED,
			CDP,
			LIGHTS,
			RTI,
			PIPE

		}

	    /// <summary>
	    /// Read once in the constructor from the viewer's ini file. When false, every timing method
	    /// returns without touching m_dictionaryFunctionTime and no perf switch is added.
	    /// </summary>
	    private bool  m_bPerfLoggingEnabled;

	    /// <summary>
	    /// Body of the cleanup thread. Every four seconds it drains the synchronized queue under
	    /// its SyncRoot and disposes each context, so handles of closed viewers are released away
	    /// from the event thread. The stop flag is checked only between sleeps, so up to four
	    /// seconds can pass after Dispose before the thread ends. An exception from any Dispose
	    /// call leaves both loops; it is traced, and the thread then ends, so contexts queued later
	    /// are not disposed.
	    /// </summary>
	    protected void DisposeContext()
        {
            try
            {
                while (!_shouldStop)
                {
                    ContextID ctx;
                    lock (m_syncClosedVwrs.SyncRoot)
                    {
                        // Holding SyncRoot keeps Context_OnClose from enqueuing while a drain is
                        // in progress.
                        while (m_syncClosedVwrs.Count > 0)
                        {
                            ctx = (ContextID)m_syncClosedVwrs.Dequeue();
                            Trace.WriteLine("Calling Dispose on the context");
                            ctx.Dispose();  
                        }
                    }
                    Thread.Sleep(4000 /* 4 seconds */);
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception in DisposeContext()" + e.ToString());
            }
        }

        /// <summary>
        /// Custom switches stored by SetParameter under their name as given, leading '/' or '-'
        /// included. The empty key holds a bare value that is emitted without a name.
        /// getViewerSwitches appends them to every launch.
        /// </summary>
        private Dictionary<string, string> viewerSwitches = new Dictionary<string, string>();
        private string m_ViewerExecutable = "";
        /// <summary>
        /// Emitted as /patientsfolder on study launches; LaunchBlankViewer always passes Never
        /// whatever this holds.
        /// </summary>
        private EPatientsFolderSettings? m_PatientsFolder = EPatientsFolderSettings.Never;
        private string m_UserName = "";

        /// <summary>
        /// Timing record per API name. UpdateFunctionTimeDictionary fills it, it is serialized into
        /// the /IVAPIPerfLogs switch, and it is emptied after each successful viewer start.
        /// </summary>
        private Dictionary<string, PerformanceData> m_dictionaryFunctionTime = new Dictionary<string, PerformanceData>();

		//*******************************************************************
		public SelvatiaViewerAPI(String server, String viewer_executable) 
		//*******************************************************************
		{
			// The constructor sets defaults, then reads the perf flag, which needs
			// m_ViewerExecutable already assigned, and starts the cleanup thread last. With
			// REQUEST_PRIORS true and every nullable setting null, a new object launches viewers
			// with priors requested and with no focus, side, lights, language or CDP switches.
			string strMethod="SelvatiaViewerAPI - c'tor: " + server + " " + viewer_executable + "\n";
			Trace.WriteLine(strMethod);

			m_Viewers = new ArrayList();
            m_ClosedVwrs = new Queue();
            // Queue.Synchronized lets single Enqueue and Dequeue calls come from different
            // threads. DisposeContext and Context_OnClose still lock SyncRoot so that a whole
            // drain happens as one step.
            m_syncClosedVwrs = Queue.Synchronized(m_ClosedVwrs);
			m_Server = server;
			m_ViewerExecutable = viewer_executable;
			
			m_bRTI = false;
			m_RequestPriors = true;
			m_PatientsFolder = EPatientsFolderSettings.Never;
			m_bUseCurtain = false;
			m_bLoadDialog = false;
			m_bLoginBySessionToken = false;
			m_SecurityLevel = ESecuritySettings.Unencrypted;
            m_bPerfLoggingEnabled = IsPerfLoggingEnabled();


            // BelowNormal priority keeps disposal behind normal-priority work of the host process.
            CleanupContextThread = new Thread(new ThreadStart(DisposeContext));
            CleanupContextThread.Priority = ThreadPriority.BelowNormal;
            CleanupContextThread.Start();

		}

		//*******************************************************************
		public override ivapi.ISessionID Login(String Name, String Password, String Institution)
		//*******************************************************************
		{
            // Calls the getoncall servlet with escaped credentials and reads the answer from
            // response headers, not from the body. On success the sessionId and exid headers
            // become the SessionID, and both must be present. The end time is recorded only on
            // success.
            UpdateFunctionTimeDictionary(ShortFunctionNames.LOGIN_USERNAME_PASSWORD_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
		
			string strMethod="SelvatiaViewerAPI - Login:  name=" + Name + " pswd=***" + " institution=" + Institution + "\n";
			Trace.WriteLine(strMethod);
			
			// construct http GET request	
			String method = "GET";
			String url = "http://"+ m_Server +"/getoncall?login=" + Uri.EscapeDataString(Name) + "&password=" + Uri.EscapeDataString(Password) + "&institution=" + Uri.EscapeDataString(Institution) +"&time=0";
			// Stored before the request, so it goes on the /login switch of later launches even if
			// this login fails.
			m_UserName = Name;

			NameValueCollection headers = new NameValueCollection();

			// create http Web request 
			HttpBaseClass http_req = new HttpBaseClass("", "", "", 443, "");
			HttpWebResponse res;
			try
			{
				// Any WebException, including a non-success HTTP status that GetResponse raises as
				// one, becomes ET_NOSERVERAVAILABLE.
				HttpWebRequest req = http_req.CreateWebRequest(url, headers, method, true);
				res = (HttpWebResponse)req.GetResponse();
			}
			catch (WebException e)
			{
				throw new IIVAPIException(ivapi.ErrorType.ET_NOSERVERAVAILABLE, "Web Exception", e);
			}

			// An error is signalled when the key of the first header contains "error_code". Header
			// 0's value is parsed as the code and header 1 supplies the text. Code 14 becomes
			// ET_USERNOTFOUND; any other number, or a value that does not parse, becomes
			// ET_UNKNOWN.
			if(-1 != res.Headers.GetKey(0).IndexOf("error_code"))
			{
				res.Close();
				http_req = null;
				int ErrorCode = 0;
				try{ErrorCode = int.Parse(res.Headers.Get(0));}
				catch (Exception e){throw new IIVAPIException(ivapi.ErrorType.ET_UNKNOWN, "#"+res.Headers.Get(0)+" "+res.Headers.Get(1), e);}
				
				switch (ErrorCode)
				{
					case 14: 
						throw new IIVAPIException(ivapi.ErrorType.ET_USERNOTFOUND, "#"+res.Headers.Get(0)+" "+res.Headers.Get(1)); 
					default: 
						throw new IIVAPIException(ivapi.ErrorType.ET_UNKNOWN,"#"+res.Headers.Get(0)+" "+res.Headers.Get(1));
				}
			}
			
			SessionID sess = new SessionID();
			sess.ID   = res.Headers["sessionId"];
			sess.ExID = res.Headers["exid"];
			res.Close();
			http_req = null;
			if (sess.ID == null)
				throw new IIVAPIException(ivapi.ErrorType.ET_UNKNOWN, "# null session ID");
			if (sess.ExID == null)
				throw new IIVAPIException(ivapi.ErrorType.ET_UNKNOWN, "# null session ExID");

            UpdateFunctionTimeDictionary(ShortFunctionNames.LOGIN_USERNAME_PASSWORD_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
			return sess;
		}

        public override ivapi.ISessionID Login(string sUserName, string sTokenID, string sConfigName, string sInstitution)
	    {
            // Uses the same header protocol as the three-argument Login, but the servlet depends
            // on m_bLoginBySessionToken. In token mode only sTokenID is sent, to
            // getoncallbysession, and m_UserName is left unchanged. Otherwise user, token, config
            // name and institution go to getsessionbytoken, and the user becomes m_UserName.
            UpdateFunctionTimeDictionary(ShortFunctionNames.LOGIN_TOKEN_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());

	        const string method = "GET";
			String url;
			if (m_bLoginBySessionToken)
			{
				// construct http GET request	
				url = "http://"+ m_Server  + "/getoncallbysession?session=" + Uri.EscapeDataString(sTokenID) + "&time=0";
				Trace.WriteLine("Calling getoncallbysession servlet");

			}
			else
			{
				// construct http GET request	
				url = "http://"+ m_Server +"/getsessionbytoken?login=" + Uri.EscapeDataString(sUserName) + "&token=" + Uri.EscapeDataString(sTokenID) + "&configName=" + Uri.EscapeDataString(sConfigName) + "&institution=" + Uri.EscapeDataString(sInstitution) + "&time=0";
				m_UserName = sUserName;

			}
			NameValueCollection headers = new NameValueCollection();

			// create http Web request 
			HttpBaseClass http_req = new HttpBaseClass("", "", "", 443, "");
			HttpWebResponse res;
			try
			{
				HttpWebRequest req = http_req.CreateWebRequest(url, headers, method, true);
				res = (HttpWebResponse)req.GetResponse();
			}
			catch (WebException e)
			{
				throw new IIVAPIException(ivapi.ErrorType.ET_NOSERVERAVAILABLE, "Web Exception", e);
			}

			if (-1 != res.Headers.GetKey(0).IndexOf("error_code"))
			{
				res.Close();
				http_req = null;
				int ErrorCode = 0;
				try
				{
					ErrorCode = int.Parse(res.Headers.Get(0));
				}
				catch (Exception e)
				{
					throw new IIVAPIException(ivapi.ErrorType.ET_UNKNOWN, "#" + res.Headers.Get(0) + " " + res.Headers.Get(1), e);
				}

				switch (ErrorCode)
				{
					case 14:
						throw new IIVAPIException(ivapi.ErrorType.ET_USERNOTFOUND, "#" + res.Headers.Get(0) + " " + res.Headers.Get(1));
					default:
						throw new IIVAPIException(ivapi.ErrorType.ET_UNKNOWN, "#" + res.Headers.Get(0) + " " + res.Headers.Get(1));
				}
			}

			SessionID sess = new SessionID();
			sess.ID = res.Headers["sessionId"];
			sess.ExID = res.Headers["exid"];
			res.Close();
			http_req = null;
			if (sess.ID == null)
				throw new IIVAPIException(ivapi.ErrorType.ET_UNKNOWN, "# null session ID");
			if (sess.ExID == null)
				throw new IIVAPIException(ivapi.ErrorType.ET_UNKNOWN, "# null session ExID");

            UpdateFunctionTimeDictionary(ShortFunctionNames.LOGIN_TOKEN_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
			return sess;
		}


	    //*******************************************************************
		public override ivapi.IContextID OpenStudyContext(ivapi.ISessionID session, ivapi.StudyID study, 
									 ivapi.StudyIDPresentation[] comparison_list, bool in_focus, bool on_right)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.OPENSTUDYCONTEXT_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());

            // Passes language 0. That overrides any stored LANGUAGE_ID for this launch, and
            // formatViewerParameterSwitch emits nothing for 0, so this overload starts the viewer
            // without a /language switch even when one was set with SetParameter.
            ivapi.IContextID viewingContext = OpenStudyContextEx(session, study, comparison_list, in_focus, on_right, 0);

            UpdateFunctionTimeDictionary(ShortFunctionNames.OPENSTUDYCONTEXT_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());

            return viewingContext;
		}

		//*******************************************************************
		public override ivapi.IContextID OpenStudyContextEx(ivapi.ISessionID session, ivapi.StudyID study, 
									 ivapi.StudyIDPresentation[] comparison_list, bool in_focus, bool on_right, int languageID)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.OPENSTUDYCONTEXTEX_LANGID_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
            // The flags become "True"/"False" strings and go through the list overload, where
            // getBooleanValue reads them back. They override the stored IN_FOCUS and ON_RIGHT
            // settings for this launch only.
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
			parameters.Add(new KeyValuePair<string, string>("IN_FOCUS"		, in_focus.ToString()	)); 
			parameters.Add(new KeyValuePair<string, string>("ON_RIGHT"		, on_right.ToString()	)); 
			parameters.Add(new KeyValuePair<string, string>("LANGUAGE_ID"	, languageID.ToString() ));

			ivapi.IContextID viewingContext = OpenStudyContextEx(session, study, comparison_list, parameters);

            UpdateFunctionTimeDictionary(ShortFunctionNames.OPENSTUDYCONTEXTEX_LANGID_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());

			return viewingContext;
		}

        //*******************************************************************
        public override ivapi.IContextID OpenStudyContextEx(ivapi.ISessionID session, ivapi.StudyID study,
                                     ivapi.StudyIDPresentation[] comparison_list, bool in_focus, bool on_right, int languageID, bool on_cdp)
        //*******************************************************************
        {
            UpdateFunctionTimeDictionary(ShortFunctionNames.OPENSTUDYCONTEXTEX_CDP_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
            // Same as the language overload plus ON_CDP. For example, on_cdp false suppresses "
            // /cdp" for this launch even when ON_CDP was stored as true.
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("IN_FOCUS", in_focus.ToString()));
            parameters.Add(new KeyValuePair<string, string>("ON_RIGHT", on_right.ToString()));
            parameters.Add(new KeyValuePair<string, string>("LANGUAGE_ID", languageID.ToString()));
            parameters.Add(new KeyValuePair<string, string>("ON_CDP", on_cdp.ToString()));

            ivapi.IContextID viewingContext = OpenStudyContextEx(session, study, comparison_list, parameters);

            UpdateFunctionTimeDictionary(ShortFunctionNames.OPENSTUDYCONTEXTEX_CDP_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());

            return viewingContext;
        }

		//*******************************************************************
		public override ivapi.IContextID OpenStudyContextEx(ivapi.ISessionID session, ivapi.StudyID study, 
									ivapi.StudyIDPresentation[] comparison_list, List<KeyValuePair<string, string>> parameters)
		//*******************************************************************
		{
            // Core launcher. It resolves all study ids to viewer ids, builds the command line,
            // starts the viewer process, hooks its events and maps a failed start to an exception.
            // It returns null when the viewer closed without starting and reported none of the
            // four mapped errors.
            UpdateFunctionTimeDictionary(ShortFunctionNames.OPENSTUDYCONTEXTEX_PARAMLIST_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());

            // new viewer - expecting a valid sessionId
			if (!session.Valid())
				throw new IIVAPIException(ivapi.ErrorType.ET_SESSIONNOTVALID, "Session not valid");

			// Priors are fetched only when the stored REQUEST_PRIORS setting is true and no
			// comparisons are given; a non-empty comparison list always suppresses them.
			bool bIsRetrivePriors = (m_RequestPriors == true) && (comparison_list.Length <=0);

			// Comparison mode needs a first entry with a non-empty ID, and it adds " /compareMode"
			// to the command line.
			bool bIsComparisonMode = (comparison_list.Length > 0) && (!string.IsNullOrEmpty(comparison_list[0].id.ID));

			string sIds = string.Empty; 
			// Slot 0 holds the main study and slots 1 to n hold the comparisons; for example, two
			// comparisons give a three-element array.
			ivapi.StudyID[] StudyIds = new ivapi.StudyID[comparison_list.Length + 1];
			StudyIds[0] = study;
			for (int i = 0; i < comparison_list.Length; i++)
				StudyIds[i + 1] = comparison_list[i].id;

				// Save list of Ids on the Viewer object, which keeps track of priors.
			sIds = StudyIds2Ids(session, StudyIds, bIsRetrivePriors);

			string id = session.SessionEx();

			// The resolved id string is space separated and may start with a space, so empty
			// entries are dropped before the first id is taken for /current_std.
			string[] items = sIds.Split(new Char[] { ' ' },StringSplitOptions.RemoveEmptyEntries);
			string first = items.Length > 0 ? items[0] : "";

            // Built before the process starts, so the /IVAPIPerfLogs part carries the timings
            // collected since the last successful launch, including the start times recorded by
            // this call.
            string viewerParametersSwitch = formatViewerParameterSwitch(parameters, bIsComparisonMode) + getViewerSwitches();

			ContextID viewingContext = new ContextID();
            viewingContext.StudyIdentifier = study;

			string viewerServer = "";
			string site = "";
			// Only in session-token mode can this move a context path from the server into the
			// /site switch; otherwise site stays empty.
			SplitServerIPandSite(ref viewerServer, ref site);

			// The session string from SessionEx is appended directly to the getresource and
			// getimage servlet names and used on its own as /requestbase. /viewer_api carries the
			// new context's GetThreadId value, and the resolved ids come last, after all switches.
			string args = 
				" /server=" + viewerServer +
				" /site="+site+
				" /getres=getresource" + id +
				" /getimg=getimage" + id +
				" /requestbase=" + id +
				" /compression=8 /version=3.1 /quality=2 /login=" + m_UserName + 
				" /viewer_api=" + viewingContext.GetThreadId().ToString() +
				" /current_std=" + first + //(Librarian 400 hack) Viewer should handle the current std and not Vw_manager
				viewerParametersSwitch + 
				sIds;
			
            viewingContext.ContextProcess.StartInfo = 
				new System.Diagnostics.ProcessStartInfo(m_ViewerExecutable, args);
			
			Trace.WriteLine("viewer: " + m_ViewerExecutable);
			Trace.WriteLine(args);

			try
			{
				// If Start returns false, the result is ET_CANNOTOPENPROCESS. A Win32Exception or
				// InvalidOperationException from Start is caught below, the context is disposed,
				// and the same error type is thrown.
				if (viewingContext.ContextProcess.Start())
				{
                    // Clearing only after a successful start keeps the collected timings for the
                    // next attempt when a launch fails.
                    ClearFunctionTimeDictionary();

					// Registered before the events are hooked and before WaitForViewerCommand, so
					// close and focus events raised for this context find it in m_Viewers.
					m_Viewers.Add(viewingContext);
					viewingContext.OnClose +=      new ivapi.OnWindowMessage(Context_OnClose);
                    viewingContext.OnFocus +=      new ivapi.OnWindowMessage(Context_OnFocus);
					viewingContext.OnStarted +=    new ivapi.OnWindowCommand(Context_OnStarted);
					viewingContext.OnRegistered += new ivapi.OnWindowCommand(Context_OnRegistered);
					viewingContext.OnMessage +=    new ivapi.OnWindowMessage(Context_OnMessage);
					viewingContext.OnReceivedMappedFile += new ivapi.OnWindowMessage(Context_OnReceivedMappedFile);
					viewingContext.OnReceivedReportFile += new ivapi.OnWindowMessage(Context_OnReceivedReportFile);
                    viewingContext.OnNotifyError +=new ivapi.OnWindowMessage(Context_OnNotifyError);


					// Passes the stored IN_FOCUS setting, not the per-call value from parameters.
					viewingContext.WaitForViewerCommand(m_bInFocus);

					// A viewer that closed before reporting that it started counts as a failed
					// launch. Its error code picks the exception, and an unmapped code falls
					// through to return null.
					if (viewingContext.IsClosed() && !viewingContext.IsStarted())
					{
						viewingContext.Dispose(); // release handlers
						switch (viewingContext.ViewerError())
						{
							case (int)ESelvatiaViewerErrorCode.ID_VIEWER_ERROR_STUDY_NOT_FOUND:
								throw new IIVAPIException(ivapi.ErrorType.ET_STUDY_NOT_FOUND, "StudyID not found");
	
							case (int)ESelvatiaViewerErrorCode.ID_VIEWER_ERROR_SERVER_NOT_AVAILABLE:
								throw new IIVAPIException(ivapi.ErrorType.ET_NOSERVERAVAILABLE, "Server not available");
								
							case (int)ESelvatiaViewerErrorCode.ID_VIEWER_ERROR_SESSION_NOT_FOUND:
								throw new IIVAPIException(ivapi.ErrorType.ET_SESSIONNOTVALID, "Session not valid");
								
							case (int)ESelvatiaViewerErrorCode.ID_VIEWER_ERROR_SESSION_EXPIRED:
								throw new IIVAPIException(ivapi.ErrorType.ET_SESSIONNOTVALID, "Session Expired");
						}
						viewingContext = null;
					}
					// Any curtain left by a previous CloseStudyContext is closed after the new
					// viewer's start check, and also when null is about to be returned.
					CheckAndCloseCurtain();
                    UpdateFunctionTimeDictionary(ShortFunctionNames.OPENSTUDYCONTEXTEX_PARAMLIST_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
					return viewingContext;
				}
				else
					throw new IIVAPIException(ivapi.ErrorType.ET_CANNOTOPENPROCESS, "Cannot Open process");
			}
			catch (System.ComponentModel.Win32Exception e)
			{
				viewingContext.Dispose(); // release in case of error
				throw new IIVAPIException(ivapi.ErrorType.ET_CANNOTOPENPROCESS, "Cannot Open process", e);
			}
			catch (System.InvalidOperationException e)
			{
				viewingContext.Dispose(); // release in case of error
				throw new IIVAPIException(ivapi.ErrorType.ET_CANNOTOPENPROCESS, "Cannot Open process", e);
			}
		}

		//*******************************************************************
		public override void SwapPanes(ivapi.IContextID context)
		//*******************************************************************
		{
            // Forwards to the context, and fails with ET_PROCESSISNULL when the context has no
            // process object.
            UpdateFunctionTimeDictionary(ShortFunctionNames.SWAPPANES_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			string strMethod="SelvatiaViewerAPI - SwapPanes\n";
			Trace.WriteLine(strMethod);

			if (context.ContextProcess == null) 
				throw new IIVAPIException(ivapi.ErrorType.ET_PROCESSISNULL, "Process is null");
			
			context.SwapPanes();
            UpdateFunctionTimeDictionary(ShortFunctionNames.SWAPPANES_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}

		//*******************************************************************
		public override void CloseAllViewers()
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.CLOSEALLVIEWERS_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			// Close all viewers owned by this api
			Process[] processes = System.Diagnostics.Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(m_ViewerExecutable));
		    foreach (Process p in processes)
				p.Kill();
			m_Viewers.Clear();
            UpdateFunctionTimeDictionary(ShortFunctionNames.CLOSEALLVIEWERS_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}

		//*******************************************************************
		public override void ChangeStudyUIState(ivapi.ISessionID session, ivapi.IContextID context, ivapi.UIFlags flag)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.CHANGESTUDYUISTATE_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			// Only Activate and Minimize have an effect; other flags are timed and otherwise
			// ignored.
			switch (flag)
			{
				case ivapi.UIFlags.ID_UI_Activate:
					context.Focus();
					break;
						
				case ivapi.UIFlags.ID_UI_Minimize:
					context.Minimize();
					break;
			}
            UpdateFunctionTimeDictionary(ShortFunctionNames.CHANGESTUDYUISTATE_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}

		//*******************************************************************
		public override void CloseStudyContext(ivapi.ISessionID session, ivapi.IContextID context, ivapi.SaveActionList list, bool asDone)
		//*******************************************************************
		{	
            UpdateFunctionTimeDictionary(ShortFunctionNames.CLOSESTUDYCONTEXT_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
		    string asDoneStr = asDone ? "true" :"false";
			string strMethod="SelvatiaViewerAPI - CloseStudyContext: session="+session.ID+" asDone="+asDoneStr+"\n";
			Trace.WriteLine(strMethod);

            // A viewer that has already exited is rejected before any curtain is started.
            if (context.ContextProcess == null || context.ContextProcess.HasExited)
                throw new IIVAPIException(ivapi.ErrorType.ET_PROCESSISNULL, "Process is null or has exited");
			
			// GetParameter returns "1" exactly when m_bUseCurtain is set. In that case a blank
			// viewer is started before the study viewer closes; LaunchBlankViewer first closes any
			// older curtain, and a failed start leaves m_CurrentCurtain null.
			if ("1".Equals(GetParameter("USE_CURTAIN")))
			{
				m_CurrentCurtain = LaunchBlankViewer(session);
			}
			
			context.Close(list, asDone);
            UpdateFunctionTimeDictionary(ShortFunctionNames.CLOSESTUDYCONTEXT_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}

		//*******************************************************************
		public override void Logout(ivapi.ISessionID session)
		//*******************************************************************
		{
            // Only traces and records timing; no request reaches the server and the session is
            // left as it was.
            UpdateFunctionTimeDictionary(ShortFunctionNames.LOGOUT_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			string strMethod="SelvatiaViewerAPI - Logout: session="+session.ID+"\n";
			Trace.WriteLine(strMethod);

            UpdateFunctionTimeDictionary(ShortFunctionNames.LOGOUT_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}

		//*******************************************************************
		public override void StudyContextInFocus(ivapi.IContextID context, ivapi.ISessionID session)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.STUDYCONTEXTINFOCUS_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			// A null context is accepted and does nothing; otherwise the call only checks that a
			// process object exists.
			if (context != null)
			{
				string strMethod="SelvatiaViewerAPI - StudyContextInFocus: session="+session.ID+"\n";
				Trace.WriteLine(strMethod);

				if (context.ContextProcess == null) 
					throw new IIVAPIException(ivapi.ErrorType.ET_PROCESSISNULL, "Process is null");
			}
            UpdateFunctionTimeDictionary(ShortFunctionNames.STUDYCONTEXTINFOCUS_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}

		//*******************************************************************
		private String Webresponse2String(HttpWebResponse webresponse)
		//*******************************************************************
		{
            // Reads the whole response body as UTF-8 in chunks of up to 256 characters, echoes
            // each chunk to the console, and returns the text; an empty body yields an empty
            // string. The stream is closed here, but callers still close the response.
            String sFile = String.Empty;

            using (System.IO.Stream s = webresponse.GetResponseStream())
            {
                Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                
                // Pipe the stream to a higher level stream reader with the required encoding format. 
                using (StreamReader readStream = new StreamReader(s, encode))
                {
                    Console.WriteLine("\r\nResponse stream received.");

                    char[] read = new char[256];

                    // Read 256 charcters at a time.    
                    int count = readStream.Read(read, 0, 256);
                    Console.WriteLine("HTML...\r\n");
                    while (count > 0)
                    {
                        // Dump the 256 characters on a string and display the string onto the console.
                        String str = new String(read, 0, count);
                        sFile = sFile.Insert(sFile.Length, str);
                        Console.Write(str);
                        count = readStream.Read(read, 0, 256);
                    }
                    Console.WriteLine("");

                    // Release the resources of stream object.
                    readStream.Close();
                }
                s.Close();
            }
				return sFile;
		}

		//*******************************************************************
		private void ParsePriorsReponse(String sResponse, PriorsResponse[] response)
		//*******************************************************************
		{
			try
			{
				// In the response, a "[RESULT#n]" line selects entry n-1 of response, and the
				// "KEY=value" lines after it fill that entry. For example,
				// "[RESULT#2]\r\nNCD=5;6\r\nAPRIORS=7" sets response[1].m_ncds to "5;6" and
				// m_priors to "7". Blank lines are dropped by the split.
				string[] lines = sResponse.Split(new string[]{"\r\n"},
					StringSplitOptions.RemoveEmptyEntries);
				PriorsResponse result = null;
				int iCurResult = -1;
				
				foreach (string line in lines)
				{
					string prefix = "[RESULT#";
					int resIndex = line.IndexOf(prefix);
					if ( resIndex != -1 )
					{
						int postIndex = line.IndexOf("]");
						// For "[RESULT#2]" the prefix ends at index 8 and ']' is at index 9, so
						// the one-character text "2" is parsed.
						string val = line.Substring(resIndex + prefix.Length,postIndex - 
							(resIndex+prefix.Length));// e.g. "]RESULT#2"
						iCurResult = int.Parse(val);
						result = response[iCurResult-1];
					}
					else
					{
						// Only the text between the first and second '=' becomes the value, so a
						// value containing '=' is cut at that point.
						string[] parts = line.Split('=');
						if (parts.Length > 0)
						{
							string val = parts.Length > 1 ? parts[1] : "";
							// Empty or blank values are skipped, keeping what the PriorsResponse
							// already held, and ARCHIVE_STATUS and unknown keys are ignored. The
							// catch turns three cases into ET_PRIORLISTPARSE: an NCD or APRIORS
							// line before any result header, a result number outside the array,
							// and a number that does not parse.
							if (val.Trim().Length > 0)
							switch(parts[0])
							{
								case "ARCHIVE_STATUS":
									break;
								case "NCD":
									result.m_ncds = val;
									break;
								case "APRIORS":
									result.m_priors = val;
									break;
							}
						}
					}
				}
				
			}
			catch (Exception e)
			{
				throw new IIVAPIException(ivapi.ErrorType.ET_PRIORLISTPARSE, "Error parsing GetPriors response.", e);
			}
		}

		//*******************************************************************
		public override void change_server_ip(String new_ip)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.CHANGESERVERIP_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			// Takes effect only for later requests and launches; running viewers keep the server
			// they were started with.
			m_Server = new_ip;
            UpdateFunctionTimeDictionary(ShortFunctionNames.CHANGESERVERIP_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}


		//*******************************************************************
		public override ivapi.IStudyList GetPriorList(ivapi.ISessionID session, ivapi.StudyID study)
		//*******************************************************************
		{
            // The study is first resolved to a viewer id. The studylist servlet is then asked for
            // its priors by POST, and ParseStudyList parses the text body.
            UpdateFunctionTimeDictionary(ShortFunctionNames.GETPRIORLIST_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			string strMethod="SelvatiaViewerAPI - GetPriorList: session="+session.ID+"study= " + study.ID + "\n";
			Trace.WriteLine(strMethod);

			String id = StudyId2Id(session, study);

			HttpWebResponse res = WebResponse(session, 
				"studylist", "Command=GetPriorsList&ncdstudy=" + id, "POST"); 

			String sPriors = Webresponse2String(res);
			res.Close();
			StudyList listStudies = ParseStudyList(sPriors);
			
            UpdateFunctionTimeDictionary(ShortFunctionNames.GETPRIORLIST_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
			return listStudies;
		}

		//*******************************************************************
		public override void DisplayStudy(ivapi.ISessionID session, ivapi.IContextID context, ivapi.StudyIDPresentation[] sl, bool on_right)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.DISPLAYSTUDY_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			// A null context makes the call do nothing apart from timing.
			if (context != null)			
			{			
				context.Focus(); // strong requirements for windows focus to succeed !!!!!				
											
				string arg = on_right ? "true" : "false";
				string strMethod = "SelvatiaViewerAPI - DisplayStudy: session=" + session.ID + "on_right= " + arg + "\n";
				Trace.WriteLine(strMethod);

				string outval = string.Empty;
				// Entries with an empty ID are skipped, and each resolved id gets a trailing
				// comma; for example, plain study IDs "A", "" and "B" give "A,B,".
				for (int i = 0; i < sl.Length; i++)
				{
					string val = string.Empty;
					if (sl[i].id.ID.Length > 0)
					{
						val = StudyId2Id(session, sl[i].id);
						outval += val;
						outval += ",";
					}
				}

				// on_right decides which command is sent with the list in the mapped file.
				ESelvatiaViewerAPI cmde = (on_right)
					? ESelvatiaViewerAPI.ID_VIEWER_API_CMD_DIS_ON_RIGHT_FROM_LIB
					: ESelvatiaViewerAPI.ID_VIEWER_API_CMD_DIS_ON_LEFT_FROM_LIB;
				((ContextID)context).SendMappedFile(outval, cmde);

			}
            UpdateFunctionTimeDictionary(ShortFunctionNames.DISPLAYSTUDY_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}

        //*******************************************************************
        public override void AddComparison(ivapi.ISessionID sessionId, ivapi.IContextID context, ivapi.StudyIDPresentation[] comparisons)
        //*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.ADDCOMPARISON_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
            // A null context returns early, before the end time is recorded.
            if (context == null)
            {
                return;
            }

            // Whether a comma follows an entry depends on its position in the input array, not on
            // which entries were kept. For example, "A" and "B" give "A,B", with no comma after
            // the last entry.
            string outStr = string.Empty;
            for (int i = 0; i < comparisons.Length; i++)
            {
                string studyId = string.Empty;
                if (comparisons[i].id.ID.Length > 0)
                {
                    studyId = StudyId2Id(sessionId, comparisons[i].id);
                    outStr += studyId;
                    if (i < comparisons.Length - 1)
                    {
                        outStr += ",";
                    }
                }
            }

            ((ContextID)context).SendMappedFile(outStr, ESelvatiaViewerAPI.ID_VIEWER_API_CMD_ADD_COMPARISON);
            UpdateFunctionTimeDictionary(ShortFunctionNames.ADDCOMPARISON_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
        }

		
		//*******************************************************************
		private String AccessionNumber2StudyId(ivapi.ISessionID session, String accession_number)
		//*******************************************************************
		{
			// Posts the accession number unescaped to the process_command servlet and returns the
			// response body unchanged as the id.
			HttpWebResponse res = WebResponse(session, 
				"process_command", "action=An2Id&an=" + accession_number, "POST"); 
			String sId = Webresponse2String(res);
			res.Close();
			return sId;
		}


        private PriorsResponse[] GetStudyIDAndAnatPriors(ivapi.ISessionID session, ivapi.StudyID[] ids, bool get_priors, bool get_ncd)
        //*******************************************************************
        // get both StudyId and APriors
        //*******************************************************************
        {
            // The action names the requested parts. For example, get_ncd and get_priors both true
            // give "NCD,APRIORS", and get_ncd alone gives "NCD".
            string sPriors = string.Empty;
            if (get_ncd)
                sPriors += "NCD";
            if (get_priors)
            {
                if (sPriors.Length > 0)
                    sPriors += ",";
                sPriors += "APRIORS";
            }

            HttpWebResponse res = null;
            // All ids are sent under the parameter chosen by the first id's type, so callers pass
            // arrays that hold a single type; StudyIds2Ids groups them that way beforehand.
            switch (ids[0].Type)
            {
                case ivapi.EStudyType.StudyInstanceUID:
                    res = WebResponse(session,
                       "getpriors", "action=" + sPriors + "&studyuid=" + IdsAsString(ids,","), "POST");
                    break;
                case ivapi.EStudyType.AccessionNumber:
                    res = WebResponse(session,
                    "getpriors", "action=" + sPriors + "&accession=" + IdsAsString(ids,","), "POST");
                    break;
            }

            string sResult = Webresponse2String(res);
            res.Close();

            // One PriorsResponse per requested id, in request order, so "[RESULT#n]" in the answer
            // refers to the n-th id sent.
            PriorsResponse[] results = new PriorsResponse[ids.Length];
            int cur = 0;
            foreach (ivapi.StudyID id in ids)
            {
                PriorsResponse result = new PriorsResponse(id);
                results[cur++] = result;
            }
            ParsePriorsReponse(sResult, results);
            return results;

        }

        /// <summary>
        /// Joins the ID strings with delim; for example, "a", "b" and "c" with "," give "a,b,c". An
        /// empty array gives an empty string.
        /// </summary>
        private string IdsAsString(ivapi.StudyID[] ids,string delim)
        {
            string sIds = string.Empty;
            if (ids.Length > 0)
            {
                sIds = ids[0].ID;
                for (int i = 1; i < ids.Length; i++)
                    sIds += string.Format("{0}{1}", delim, ids[i].ID);
            }
            return sIds;
        }
        

        private PriorsResponse[] GetAnatPriors(ivapi.ISessionID session, ivapi.StudyID[] ids)
        //*******************************************************************
        //  get only the priors(NCD priors are ignored)
        //*******************************************************************
        {
            // Requests only APRIORS and sends the ids in the ncd parameter, for ids that are
            // already viewer ids.
            string sPriors = string.Empty;
            string sResult = string.Empty;

            sPriors += "APRIORS";

            // The using block closes the response even when reading the body throws.
            using (HttpWebResponse res = WebResponse(session,
                 "getpriors", "action=" + sPriors + "&ncd=" + IdsAsString(ids,","), "POST"))
            {
                sResult = Webresponse2String(res);
                res.Close();
            }

            PriorsResponse[] results = new PriorsResponse[ids.Length];
            int cur = 0;
            foreach (ivapi.StudyID id in ids)
            {
                PriorsResponse result = new PriorsResponse(id);
                results[cur++] = result;
            }
            ParsePriorsReponse(sResult, results);
            return results;
        }


		//*******************************************************************
		private String StudyId2Id(ivapi.ISessionID session, ivapi.StudyID study_id)
		// convert StudyId or accession into web-viewer-id.
		//*******************************************************************
		{
			String val = string.Empty;
			// Plain study IDs pass through unchanged. Accession numbers and instance UIDs are
			// resolved by the server, which is asked for NCD ids only and no priors.
			switch (study_id.Type)
			{
				case ivapi.EStudyType.StudyID:
					val = study_id.ID;
					break;
				case ivapi.EStudyType.AccessionNumber:
					{
                        ivapi.StudyID[] ids = new ivapi.StudyID[] { study_id };
                        PriorsResponse[] results = GetStudyIDAndAnatPriors(session,ids,false, true);
						foreach (PriorsResponse result in results)
						{
							// Semicolons in the NCD list become spaces, with a leading space; for
							// example, "11;12" gives " 11 12". If one study resolves to several
							// ids, all of them are returned.
							val += " " + result.m_ncds.Replace(";"," ");
						}
					}
					break;
				case ivapi.EStudyType.StudyInstanceUID:
					{
                        ivapi.StudyID[] ids = new ivapi.StudyID[] { study_id };
                        PriorsResponse[] results = GetStudyIDAndAnatPriors(session,ids,false, true);
						foreach (PriorsResponse result in results)
						{
							val += " " + result.m_ncds.Replace(";"," ");
						}
					}
					break;
			}

			// A blank result means the server gave no ids, and it is reported as
			// ET_STUDY_NOT_FOUND.
			if (val.Trim().Length == 0)
				throw new IIVAPIException(ivapi.ErrorType.ET_STUDY_NOT_FOUND, "StudyID not found");

			// TrimStart with an empty array trims white space, so " 11 12" is returned as "11 12".
			return val.TrimStart(new char[] { });
		}


        private string ProcessPriorsResults(ref PriorsResponse[] results)
        {
            // Appends each response's NCD ids and then its priors, space separated; for example,
            // ncds "11" with priors "20;21" give " 11 20 21". A response with no NCD ids throws
            // ET_STUDY_NOT_FOUND after its text was appended, which discards the whole result.
            string sOutput = string.Empty;
            foreach (PriorsResponse presp in results)
            {
                sOutput += " " + presp.m_ncds.Replace(";", " ");
                if (presp.m_ncds.Length == 0)
                {
                    throw new IIVAPIException(ivapi.ErrorType.ET_STUDY_NOT_FOUND, "StudyID not found");
                }
                sOutput += " " + presp.m_priors.Replace(";", " ");
            }
            return sOutput;
        }

		//*******************************************************************
		private String StudyIds2Ids(ivapi.ISessionID session, ivapi.StudyID[] study_ids, bool get_priors)
		// convert StudyId or accession into web-viewer-id
		//*******************************************************************
		{
			String val = string.Empty;
            ArrayList accStudyIds = new ArrayList();
            ArrayList ncdStudyIds = new ArrayList();
            ArrayList uidStudyIds = new ArrayList();
            PriorsResponse[] results = null;

            // Splits the ids by type so that each server request carries only one type.
            foreach (ivapi.StudyID id in study_ids)
            {
                switch (id.Type)
                {
                    case ivapi.EStudyType.AccessionNumber:
                        accStudyIds.Add(id);
                        break;
                    case ivapi.EStudyType.StudyID:
                        ncdStudyIds.Add(id);
                        break;
                    case ivapi.EStudyType.StudyInstanceUID:
                        uidStudyIds.Add(id);
                        break;
                }
            }
            // The output follows the groups, not the input order: accession numbers first, then
            // instance UIDs, then plain study IDs. OpenStudyContextEx takes the first id of the
            // returned string as /current_std.
            if (accStudyIds.Count > 0)
            {
                ivapi.StudyID[] ids = (ivapi.StudyID[])accStudyIds.ToArray(typeof(ivapi.StudyID));
                results = GetStudyIDAndAnatPriors(session,ids, get_priors, true);
                val += ProcessPriorsResults(ref results);
            }
 
            if (uidStudyIds.Count > 0)
            {
                ivapi.StudyID[] ids = (ivapi.StudyID[])uidStudyIds.ToArray(typeof(ivapi.StudyID));
                results = GetStudyIDAndAnatPriors(session,ids, get_priors,true);
                val += ProcessPriorsResults(ref results);
            }

            // Plain study IDs need a server call only when priors are wanted; otherwise they are
            // joined with spaces as given.
            if (ncdStudyIds.Count > 0)
            {
                if (get_priors)
                {
                    ivapi.StudyID[] ids = (ivapi.StudyID[])ncdStudyIds.ToArray(typeof(ivapi.StudyID));
                    results = GetAnatPriors(session,ids);
                    val += ProcessPriorsResults(ref results);
                }
                else
                    val += IdsAsString((ivapi.StudyID[])ncdStudyIds.ToArray(typeof(ivapi.StudyID)), " ");
            }

			// Only an entirely empty result is rejected, which includes an input array whose ids
			// have none of the three types.
			if (val.Length == 0)
				throw new IIVAPIException(ivapi.ErrorType.ET_STUDY_NOT_FOUND, "StudyID not found");

			return val;
		}


		//*******************************************************************
		public override void MarkStudy(ivapi.ISessionID session, ivapi.StudyID study, ivapi.EMarkStudyID mark)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.MARKSTUDY_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			string strMethod="SelvatiaViewerAPI - MarkStudy: session="+session.ID+"study= " + study.ID + mark+"\n";
			Trace.WriteLine(strMethod);

			String sAction = string.Empty;
			// The four marks map to servlet actions. Any other enum value leaves sAction empty and
			// is rejected before the study is resolved.
			switch (mark)
			{
				case ivapi.EMarkStudyID.ID_MARK_STUDY_AS_DICTATED: 
					sAction = "markDictated";
					break;
				case ivapi.EMarkStudyID.ID_MARK_STUDY_AS_REVIEWED: 
					sAction = "markReviewed";
					break;
				case ivapi.EMarkStudyID.ID_UNMARK_STUDY_AS_DICTATED: 
					sAction = "unMarkDictated";
					break;
				case ivapi.EMarkStudyID.ID_UNMARK_STUDY_AS_REVIEWED:
					sAction = "unMarkReviewed";
					break;
			}
			if (sAction.Length == 0)
				throw new IIVAPIException(ivapi.ErrorType.ET_ERROR_IN_PARAMETERS, "Illegal study mark");

			String id = StudyId2Id(session, study);
			// Sent as GET, and the response is only closed; success means WebResponse found no
			// error header.
			HttpWebResponse res = WebResponse(session, 
				"modifystudy", "action=" + sAction + "&id=" + id, "GET"); 
			res.Close();
            UpdateFunctionTimeDictionary(ShortFunctionNames.MARKSTUDY_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}

		//*******************************************************************
		private StudyList ParseStudyList(String sFile)
		/*----Studyist Example-----------------------
		Number of Studies=1
		[STUDY 1]
		0x10003=100000
		site=00000
		0x2=0
		0x4=0x1nh nh usage
		0x5=0x0
		0x8=0
		0x40001=1
		0x40002=0
		nh=nh usage
		[/STUDY 1]
		
		0x00080020=0
		0x20013=16970
		error message=0
		*/
		//*******************************************************************
		{
			// An empty body is reported as ET_PRIORLISTEMPTY, which is a different error from a
			// body without the count line.
			if (sFile.Length == 0)
			{
				throw new IIVAPIException(ivapi.ErrorType.ET_PRIORLISTEMPTY, "'Number of Studies=' not found");	
			}
			StudyList list = new StudyList();
			const string Num = "Number of Studies=";
			int pos;
			// find number of studies
			pos = sFile.IndexOf(Num);
			if (-1 == pos)
				throw new IIVAPIException(ivapi.ErrorType.ET_PRIORLISTPARSE, "'Number of Studies=' not found");
			// remove 'Num' string
			sFile  = sFile.Remove(0, pos + Num.Length);
			// read number of studies
			pos = sFile.IndexOf("\r\n");
			// By now the text starts right after "Number of Studies=", so for "1\r\n[STUDY 1]..."
			// the count is "1". A count that is not an int throws FormatException, which is not
			// wrapped here.
			String Studies = sFile.Substring(0, pos);
			int nStudies = int.Parse(Studies);
			// read all the studies
			for(int i = 0; i < nStudies; ++i)
			{
				StudyInfo info = new StudyInfo();
				list.Add(info);
				// remove lines up to and with the study's header, past the closing tag of the one before
				pos = sFile.IndexOf("]\r\n", sFile.IndexOf("[STUDY"));
				sFile = sFile.Remove(0, pos + 3);
				// read all parameters, up to the next header or the closing tag "[/STUDY n]"
				while ((sFile.Length!=0) && (sFile[0]!='['))
				{
					// Parameters are read until the next line that starts with '[' or the end of
					// the text. Lines after the last study's closing tag, like the trailing ones
					// in the example, are never read.
					ivapi.Param param = ReadParam(ref sFile);
					info.Add(param);
				}
			}
			return list;
		}

		//*******************************************************************
		private ivapi.Param ReadParam(ref String Input)
		//*******************************************************************
		{
			// Consumes one "name=value\r\n" line from Input. The value is typed as a DateTime if
			// it parses as one, otherwise as an int, otherwise as a string; for example, "0x5=0x0"
			// fits neither of the first two and stays the string "0x0".
			ivapi.Param param = new ivapi.Param();
			int pos = Input.IndexOf("=");
			param.name = Input.Substring(0, pos);
			Input = Input.Remove(0, pos + 1);

			pos = Input.IndexOf("\r\n");
	
			// try dateTime
			try
			{
				// The date is tried before the int, so a value that DateTime.Parse accepts never
				// becomes an int.
				System.DateTime aDateTime = System.DateTime.Parse(Input.Substring(0, pos));
				param.val = aDateTime;
				Input = Input.Remove(0, pos + 2);
				return param;
			}
			catch(System.Exception){}	
			// try int
			try
			{
				int n = int.Parse(Input.Substring(0, pos));
				param.val = n;
				Input = Input.Remove(0, pos + 2);
				return param;
			}
			catch(System.Exception){}

			// try string
			param.val = Input.Substring(0, pos);
			// The literal text "null" and an empty value both become a null val.
			if (((String)param.val == "null") || ((String)param.val == string.Empty))
				param.val = null;

			// Removing pos + 2 characters drops the value together with its "\r\n".
			Input = Input.Remove(0, pos + 2);
			return param;
		}

		//*******************************************************************
		private void Context_OnClose(ivapi.IContextID context, IntPtr cmd)
		//*******************************************************************
		{
            // Records the time from the last CloseStudyContext start to this close event as the
            // callback time.
            UpdateFunctionTimeDictionary(ShortFunctionNames.CLOSESTUDYCONTEXT_API, ivapi.PerfDataUpdateType.CALLBACKTIME, get_current_time());
		    
            bool bShutDown = false;

			// Bit 128 in cmd marks a final close: the context leaves m_Viewers, and after
			// HandleOnClose runs its handlers are detached and it is queued for the cleanup
			// thread. Without the bit only HandleOnClose runs, and the context stays tracked.
			if ((cmd.ToInt32() & /*USE_CONTEXT_CLOSE_CALLBACK*/128)!=0)
			{
				m_Viewers.Remove(context);
				bShutDown = true;
			}
			// Runs for every close message; when the bit is set, the context has already left
			// m_Viewers.
			HandleOnClose(context, cmd);

			if (bShutDown)
			{
				// Removing a newly created delegate works because delegates compare by target and
				// method, so each line removes the handler added at launch.
				context.OnClose		-= new ivapi.OnWindowMessage(Context_OnClose);
                context.OnFocus     -= new ivapi.OnWindowMessage(Context_OnFocus);
				context.OnStarted	-= new ivapi.OnWindowCommand(Context_OnStarted);
				context.OnMessage	-= new ivapi.OnWindowMessage(Context_OnMessage);
				((ContextID)context).OnReceivedMappedFile	-= new ivapi.OnWindowMessage(Context_OnReceivedMappedFile);
				((ContextID)context).OnReceivedReportFile	-= new ivapi.OnWindowMessage(Context_OnReceivedReportFile);
                ((ContextID)context).OnNotifyError          -= new ivapi.OnWindowMessage(Context_OnNotifyError);
                // The context is taken out of the application's message filters before it is
                // queued for disposal.
                Application.RemoveMessageFilter((ContextID)context);
                // Enqueued under SyncRoot so it never lands in the middle of a drain; the cleanup
                // thread disposes it within about four seconds.
                lock (m_syncClosedVwrs.SyncRoot)
                {
                    m_syncClosedVwrs.Enqueue(context); // so that we can release this context's handle
                }
			}
		}

        private void Context_OnNotifyError(ivapi.IContextID context, IntPtr cmd)
        {
            HandleOnNotifyError(context, cmd);
        }

        /// <summary>
        /// Focus events are forwarded only for contexts still in m_Viewers, so events from a viewer
        /// after its final close are dropped.
        /// </summary>
        private void Context_OnFocus(ivapi.IContextID context, IntPtr cmd)
        {
            // check whether the context exists in the ArrayList m_Viewers
            if (m_Viewers.Contains(context))
            {
                HandleOnFocus(context, cmd);
            }

        }

		private void Context_OnRegistered(ivapi.IContextID context)
		{
			HandleOnRegistered(context);
		}
		private void Context_OnStarted(ivapi.IContextID context)
		{
			HandleOnStarted(context);
		}
		private void Context_OnMessage(ivapi.IContextID context, IntPtr WParam)
		{
			HandleOnMessage(context, WParam);
		}
		private void Context_OnReceivedMappedFile(ivapi.IContextID context, IntPtr fileHandle)
		{
			HandleOnReceivedMappedFile(context, fileHandle);
		}

		private unsafe void Context_OnReceivedReportFile(ivapi.IContextID context, IntPtr hReportFile)
		{
			// Maps a read-only view of the whole object the handle refers to; offset and size zero
			// select everything.
			IntPtr ptr = Win32API.MapViewOfFile(hReportFile, 
				Win32API.FILE_MAP_READ, 
				0, 0, 0);
			
			// this loop is one of the "hotspots" that we are concern with performance.
			byte* pByte = (byte*)ptr.ToPointer();
			int dwLength = 0;
			// The text is UTF-16, so bytes are checked in pairs until a pair of zero bytes ends
			// it. For "ab", the loop stops with dwLength 4 and the extra 2 makes it 6. The view
			// must contain a 16-bit terminator at an even offset.
			while (pByte[dwLength] != 0 || pByte[dwLength + 1] != 0)
				dwLength += 2;
			dwLength += 2; // move to after second 0 and add space for NULL
			
			byte[] buffer = new byte[dwLength];
			
			for (int i = 0; i < dwLength; i++)
				buffer[i] = pByte[i];

			Encoding encodingPost2000 = new UnicodeEncoding();
			
			// UnicodeEncoding is little-endian UTF-16. The copied terminator decodes to a trailing
			// '\0' character, which stays at the end of the second part.
			string repData = encodingPost2000.GetString(buffer);
			
			// Exactly two parts are expected; for example, "id::text" gives "id" and "text". Empty
			// pieces are dropped before counting, so "::text" gives one part and is ignored, but
			// the view is still unmapped and the handle closed.
			string[] splitted_rep = repData.Split(new string[]{"::"},StringSplitOptions.RemoveEmptyEntries);
			
			Win32API.UnmapViewOfFile(ptr);
			if (splitted_rep.Length == 2)
				HandleOnReceivedReportFile(context, splitted_rep[0], splitted_rep[1]);
            // The handle received with the event is closed here, so handlers must not use it
            // afterwards.
            Win32API.CloseHandle(hReportFile);
		}

		//*******************************************************************
		public override void AcknowledgeReport(ivapi.IContextID context, bool flag, string sTransactionID)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.ACKNOWLEDGEREPORT_TRANSID_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			context.AcknowledgeReport(flag, sTransactionID);
            UpdateFunctionTimeDictionary(ShortFunctionNames.ACKNOWLEDGEREPORT_TRANSID_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}
		//*******************************************************************
		public override void AcknowledgeReport(ivapi.IContextID context, bool flag)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.ACKNOWLEDGEREPORT_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			context.AcknowledgeReport(flag);
            UpdateFunctionTimeDictionary(ShortFunctionNames.ACKNOWLEDGEREPORT_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
		}

		//*******************************************************************
		private ContextID GetContextByThreadId(IntPtr handler)
		//*******************************************************************
		{
			// Searches m_Viewers linearly by m_ViewerMainThreadId and returns null when no context
			// matches.
			int hnd = handler.ToInt32();
			foreach(ContextID context in m_Viewers)
				if (context.m_ViewerMainThreadId == hnd)
					return context;
			return null;
		}

		//*******************************************************************
		private HttpWebResponse WebResponse(ivapi.ISessionID session, String servlet, String cmd, String method)
		//*******************************************************************
		{
			// new viewer - expecting a valid sessionId
			if (!session.Valid())
				throw new IIVAPIException(ivapi.ErrorType.ET_SESSIONNOTVALID, "Session not valid");

            // The URL joins the server, servlet name, session string from SessionEx and command
            // text without separators, so any delimiters must already be in the session string or
            // in cmd.
            string id = session.SessionEx();

			String url = "http://" + m_Server + "/" + servlet + id + cmd;
			try
			{
				HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
				req.Method = method;
				// Requests time out after 5000 milliseconds.
				req.Timeout = 5000;
				if ("POST".Equals(method))
				{
					// Every POST body is a single space, so ContentLength is 1 and the command
					// travels only in the URL.
					string post_args = " "; // patch - temporary till viewer bring content to the client side			
					ASCIIEncoding encoding = new ASCIIEncoding();
					byte[] data = encoding.GetBytes(post_args);
			
					req.ContentType = "application/x-www-form-urlencoded";
					req.ContentLength = post_args.Length;
					using (Stream req_stream = req.GetRequestStream())
					{
						using (BinaryWriter stream = new BinaryWriter(req_stream))
						{
							stream.Write(data, 0, data.Length);
							stream.Close();
						}
						req_stream.Close();
					}
				}
			
				HttpWebResponse res = (HttpWebResponse)req.GetResponse();
				// Errors arrive as error_code and error_message headers on an otherwise normal
				// response. The response is closed before throwing; on success the caller must
				// close it.
				String Code		= res.Headers.Get("error_code");
				String Message	= res.Headers.Get("error_message");
				if (Code != null)
				{
					res.Close();
					if (Message == null)
						Message = string.Empty;
					int ErrorCode = 0;
					try{ErrorCode = int.Parse(Code);}
					catch (Exception e){throw new IIVAPIException(ivapi.ErrorType.ET_UNKNOWN, "#"+Code+" "+Message, e);}
				
					// 12 and 13 map to ET_SESSIONNOTVALID, 14 to ET_USERNOTFOUND, and any other
					// number to ET_UNKNOWN. An empty message is replaced by a text naming the
					// case.
					switch (ErrorCode)
					{
						case 12: 
							Message = Message == string.Empty ? " Session not found " : Message;
							throw new IIVAPIException(ivapi.ErrorType.ET_SESSIONNOTVALID, "#"+Code+" "+Message); 
						case 13:
							Message = Message == string.Empty ? " Session expired " : Message;
							throw new IIVAPIException(ivapi.ErrorType.ET_SESSIONNOTVALID, "#"+Code+" "+Message); 
						case 14:
							Message = Message == string.Empty ? " User not found " : Message;
							throw new IIVAPIException(ivapi.ErrorType.ET_USERNOTFOUND, "#"+Code+" "+Message); 
						default: 
							throw new IIVAPIException(ivapi.ErrorType.ET_UNKNOWN, "#"+Code+" "+Message); 
					}
				}
				return res;
			}
			catch (WebException e)
			{
				// A connect failure and every other WebException both become ET_NOSERVERAVAILABLE;
				// only the message differs.
				if (e.Status == WebExceptionStatus.ConnectFailure)
					throw new IIVAPIException(ivapi.ErrorType.ET_NOSERVERAVAILABLE, "Server not available", e);
				else
					throw new IIVAPIException(ivapi.ErrorType.ET_NOSERVERAVAILABLE, "Web Exception", e); // unknown exception
			}
		}

		//*******************************************************************
		private void CheckAndCloseCurtain()
		//*******************************************************************
		{
			// Closes the curtain with an empty save list and not done, detaches its started
			// handler and queues it for disposal. Its OnClose handler stays attached, so a final
			// close message from it still reaches Context_OnClose.
			if (null!=m_CurrentCurtain)
			{
				m_CurrentCurtain.Close(new ivapi.SaveActionList(), false);
				m_CurrentCurtain.OnStarted -= new ivapi.OnWindowCommand(Context_OnStarted);
				m_syncClosedVwrs.Enqueue(m_CurrentCurtain);
				m_CurrentCurtain = null;
			}
		}
		
		//*******************************************************************
		private ContextID LaunchBlankViewer(ivapi.ISessionID session)
		//*******************************************************************
		{
			
			
			// new viewer - expecting a valid sessionId
			if (!session.Valid())
				throw new IIVAPIException(ivapi.ErrorType.ET_SESSIONNOTVALID, "Session not valid");

			// Only one curtain exists at a time, so an older one is closed before a new one
			// starts.
			CheckAndCloseCurtain();
			
			string id = session.SessionEx();
            ContextID context = new ContextID();

			string viewerServer = "";
			string site = "";
			SplitServerIPandSite(ref viewerServer, ref site);

			// Unlike study launches, security is always 0 and patients folder always Never. Only
			// the transport, language and lights switches saved by the last
			// formatViewerParameterSwitch call are added; custom switches and perf logs are left
			// out.
			string args = 
				" /server=" + viewerServer +
				" /site="+site+
				" /getres=getresource" + id +
				" /getimg=getimage" + id +
                " /requestbase=" + id +
				" /security=0 /viewer_api=" + context.GetThreadId().ToString() +
				m_SavedParams + 
				" /blank /patientsfolder="+EPatientsFolderSettings.Never;
			
            context.ContextProcess.StartInfo = 
				new System.Diagnostics.ProcessStartInfo(m_ViewerExecutable, args);
			
			Trace.WriteLine("viewer: " + m_ViewerExecutable);
			Trace.WriteLine("[Curtain] " + args);

			try
			{
				if (context.ContextProcess.Start())
				{
					// Only close, started and registered events are hooked, so focus and message
					// events from a curtain are not handled.
					m_Viewers.Add(context);
					context.OnClose +=      new ivapi.OnWindowMessage(Context_OnClose);
					context.OnStarted +=    new ivapi.OnWindowCommand(Context_OnStarted);
					context.OnRegistered += new ivapi.OnWindowCommand(Context_OnRegistered);

					// Passes false as the focus setting, whatever IN_FOCUS holds.
					context.WaitForViewerCommand(new bool?(false));

					if (context.IsClosed() && !context.IsStarted())
					{
						Trace.WriteLine("SelvatiaViewerAPI - LaunchBlankViewer() failed to start viewer\n");
                        context.Dispose(); // release handlers
                        context = null;
					}
					// Failures return null instead of throwing, so CloseStudyContext still closes
					// the study when no curtain could start.
					return context;
				}
				else
					Trace.WriteLine("SelvatiaViewerAPI - LaunchBlankViewer() failed to start viewer process\n");
			}
			catch	(System.ComponentModel.Win32Exception e)
			{
				Trace.WriteLine("SelvatiaViewerAPI - LaunchBlankViewer() failed on Win32Exception\n"+e);
			}
			catch(System.InvalidOperationException e)
			{
				Trace.WriteLine("SelvatiaViewerAPI - LaunchBlankViewer() failed on InvalidOperationException\n"+e);
			}
            context.Dispose(); // release in case of error
            return null;
        }

		//*******************************************************************
		public override ivapi.IContextID LaunchViewer(ivapi.ISessionID session)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.LAUNCHVIEWER_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
            // Equivalent to the list overload with no extra switches; the list is created here, so
            // the switches added to it reach no caller.
            ivapi.IContextID viewer = LaunchViewer(session, new List<KeyValuePair<string, string>>());
            UpdateFunctionTimeDictionary(ShortFunctionNames.LAUNCHVIEWER_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
			return viewer;
		}

		//*******************************************************************
		public override ivapi.IContextID LaunchViewer(ivapi.ISessionID session, List<KeyValuePair<string, string>> inputSwitchList)
		//*******************************************************************
		{
            UpdateFunctionTimeDictionary(ShortFunctionNames.LAUNCHVIEWER_INPUTSWITCHLIST_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());
			// new viewer - expecting a valid sessionId
			if (!session.Valid())
				throw new IIVAPIException(ivapi.ErrorType.ET_SESSIONNOTVALID, "Session not valid");
			
			string id = session.SessionEx();
            ContextID viewingContext = new ContextID();

			// These standard switches are added to the caller's list, which this call changes. In
			// getViewerSwitches they override stored custom switches with the same names. m_Server
			// is used without splitting, and the empty /site value is emitted as a bare "/site".
			inputSwitchList.Add(new KeyValuePair<string,string>("/server",m_Server));
			inputSwitchList.Add(new KeyValuePair<string,string>("/site", ""));			
			inputSwitchList.Add(new KeyValuePair<string,string>("/getres","getresource" + id));
			inputSwitchList.Add(new KeyValuePair<string,string>("/getimg","getimage" + id));
			inputSwitchList.Add(new KeyValuePair<string,string>("/requestbase", id));
			inputSwitchList.Add(new KeyValuePair<string,string>("/viewer_api", viewingContext.GetThreadId().ToString()));
			inputSwitchList.Add(new KeyValuePair<string,string>("/login", m_UserName));
			

			// With an empty parameter list only the stored settings produce switches, and no study
			// ids are passed. This call also refreshes m_SavedParams.
			string viewerParametersSwitch = formatViewerParameterSwitch(new List<KeyValuePair<string, string>>(), false) + getViewerSwitches(inputSwitchList);

			viewingContext.ContextProcess.StartInfo = 
				new System.Diagnostics.ProcessStartInfo(m_ViewerExecutable, viewerParametersSwitch);
			
			Trace.WriteLine("viewer: " + m_ViewerExecutable);
			Trace.WriteLine("[LaunchViewer] " + viewerParametersSwitch);

			try
			{
				if (viewingContext.ContextProcess.Start())
				{
                    ClearFunctionTimeDictionary();

                    m_Viewers.Add(viewingContext);
					viewingContext.OnClose +=      new ivapi.OnWindowMessage(Context_OnClose);
					viewingContext.OnFocus +=      new ivapi.OnWindowMessage(Context_OnFocus);
					viewingContext.OnStarted +=    new ivapi.OnWindowCommand(Context_OnStarted);
					viewingContext.OnRegistered += new ivapi.OnWindowCommand(Context_OnRegistered);
					viewingContext.OnMessage +=    new ivapi.OnWindowMessage(Context_OnMessage);
					viewingContext.OnReceivedMappedFile += new ivapi.OnWindowMessage(Context_OnReceivedMappedFile);
					viewingContext.OnReceivedReportFile += new ivapi.OnWindowMessage(Context_OnReceivedReportFile);

					// WaitForViewerCommand is not called before this check, so it sees the state
					// right after Start; on this early return the end time is not recorded.
					if (viewingContext.IsClosed() && !viewingContext.IsStarted())
					{
						Trace.WriteLine("SelvatiaViewerAPI - LaunchViewer() returning null\n");
						return null;
					}
					CheckAndCloseCurtain();
                    UpdateFunctionTimeDictionary(ShortFunctionNames.LAUNCHVIEWER_INPUTSWITCHLIST_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());

					return viewingContext;
				}
				else
					throw new IIVAPIException(ivapi.ErrorType.ET_CANNOTOPENPROCESS, "Cannot Open process");
			}
			catch (System.ComponentModel.Win32Exception e)
			{
				viewingContext.Dispose(); // release in case of error
				throw new IIVAPIException(ivapi.ErrorType.ET_CANNOTOPENPROCESS, "Cannot Open process", e);
			}
			catch (System.InvalidOperationException e)
			{
				viewingContext.Dispose(); // release in case of error
				throw new IIVAPIException(ivapi.ErrorType.ET_CANNOTOPENPROCESS, "Cannot Open process", e);
			}
		}

		//*******************************************************************
		public override void SetParameter(string ParameterName, string ParameterValue)
		//*******************************************************************
		{
			try
			{
                UpdateFunctionTimeDictionary(ShortFunctionNames.SETPARAMETER_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());

				// Surrounding whitespace, '/' and '-' are removed and case is ignored, so
				// "/In_Focus" and "-in_focus" both select IN_FOCUS. Any ArgumentException in this
				// block goes to the catch, whether it comes from an unknown or empty name or from
				// Enum.Parse on a bad SECURITY value. The catch stores the name as a custom switch
				// when it starts with '/' or '-' or is empty.
				EViewerParameters parameter = (EViewerParameters)Enum.Parse(typeof(EViewerParameters), ParameterName.Trim().Replace("/", "").Replace("-", ""), true);
				switch (parameter)
				{
					case EViewerParameters.RTI:
						m_bRTI = true;
					    break;
					case EViewerParameters.PIPE:
						m_bRTI = false;
					    break;
					case EViewerParameters.WEBDX:
						// Only "0" and "1" change the mode; any other value leaves it unchanged.
						switch (ParameterValue.ToUpper())
						{
							case "0":
								m_bRTI = false;
								break;
							case "1":
								m_bRTI = true;
								break;
						}
						break;
						
					case EViewerParameters.LIGHTS_ON:
					case EViewerParameters.LIGHTS:
						// getBooleanValue keeps the current value for text it does not recognize,
						// so a bad value never resets a setting.
						m_bLightsOn = getBooleanValue(ParameterValue, m_bLightsOn);
						break;
						
					case EViewerParameters.UNFOCUSED:
						m_bInFocus = false;
						break;
						
					case EViewerParameters.IN_FOCUS:
						m_bInFocus = getBooleanValue(ParameterValue, m_bInFocus);
						break;
						
					case EViewerParameters.ON_RIGHT:
						// An empty value counts as true here and for LOAD_DIALOG, so "/on_right"
						// with no value turns the option on.
						ParameterValue = ParameterValue.Length == 0 ? "True" : ParameterValue;
						m_bRight = getBooleanValue(ParameterValue, m_bRight);
						break;
						
					case EViewerParameters.LANGUAGE_ID:
					case EViewerParameters.LANGUAGE:
						int value;
						// A value that is not an integer is ignored.
						if ( Int32.TryParse(ParameterValue.Trim(), out value) ) 
							m_LanguageID = value;
						break;
						
					case EViewerParameters.REQUEST_PRIORS:
						m_RequestPriors = getBooleanValue(ParameterValue, m_RequestPriors);
						break;
						
					case EViewerParameters.PATIENTSFOLDER:
						try
						{
							// An unknown folder name is ignored and the previous setting is kept.
							m_PatientsFolder = (EPatientsFolderSettings)System.Enum.Parse(typeof(EPatientsFolderSettings), ParameterValue, true);
						}
						catch (ArgumentException)
						{}
						break;
						
					case EViewerParameters.USE_CURTAIN:
						// Converted to bool? so getBooleanValue can return the old value; an
						// unrecognized value leaves the setting as it was.
						bool? boolValue = m_bUseCurtain;
						boolValue = getBooleanValue(ParameterValue, boolValue);
						m_bUseCurtain = boolValue == true;
						break;
					case EViewerParameters.LOAD_DIALOG:
						ParameterValue = ParameterValue.Length == 0 ? "True" : ParameterValue;
						bool? _boolValue = m_bLoadDialog;
						_boolValue = getBooleanValue(ParameterValue, _boolValue);
						m_bLoadDialog = _boolValue == true;
						break;

					// The bare CDP form always turns CDP on, while ON_CDP reads a value.
					case EViewerParameters.CDP:  // old style - CDP
						m_bOnCDP = true;						
						break;
	
					case EViewerParameters.ON_CDP: // new syntax - on_cdp=true/false
						bool? _cdpValue = m_bOnCDP;
						_cdpValue = getBooleanValue(ParameterValue, _cdpValue);
						m_bOnCDP = _cdpValue;
						break;
					case EViewerParameters.SECURITY:
						// Accepts a name or a number, ignoring case, so "encrypted" and "1" both
						// give Encrypted. A value Enum.Parse rejects raises ArgumentException into
						// the catch below.
						m_SecurityLevel = (ESecuritySettings) Enum.Parse(
							typeof(ESecuritySettings), ParameterValue, true);
						break;
						
					case EViewerParameters.LOGIN_BY_SESSION_TOKEN:
					    switch (ParameterValue.ToUpper())
					    {
					        case "0":
					            m_bLoginBySessionToken = false;
					            break;
					        case "1":
					            m_bLoginBySessionToken = true;
					            break;
					    }
					    break;
				}
                UpdateFunctionTimeDictionary(ShortFunctionNames.SETPARAMETER_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
			}
			catch (ArgumentException)
			{
				// store all switches starting with / or -
                //<switchname>[ = <value>][<value>][“”]
				if (ParameterName.StartsWith("/") || ParameterName.StartsWith("-") || ParameterName.Length == 0)
				{
					// Keys keep their original form, so "/foo" and "-foo" are two different
					// switches; setting a name again replaces its value.
					if (viewerSwitches.ContainsKey(ParameterName))
						viewerSwitches[ParameterName] = ParameterValue;
					else
					{
						// add the switch
						viewerSwitches.Add(ParameterName, ParameterValue);
					}
				}
                UpdateFunctionTimeDictionary(ShortFunctionNames.SETPARAMETER_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
			}
		}

		private string getViewerSwitches()
		{
			// Stored custom switches plus the perf-log switch, with no per-call overrides.
			return getViewerSwitches(new List<KeyValuePair<string, string>>());
		}
		private string getViewerSwitches(List<KeyValuePair<string, string>> inputSwitchList)
		{
			string switchStr = string.Empty;
			string switchStrNoParam = string.Empty;
			// Merges a copy of viewerSwitches with the per-call list so the stored switches stay
			// unchanged; a per-call key replaces a stored value with the same key.
			Dictionary<string, string> switchDict = new Dictionary<string, string>(viewerSwitches);
			foreach (KeyValuePair<string, string> switchToOverwrite in inputSwitchList)
			{
				if (switchDict.ContainsKey(switchToOverwrite.Key))
					switchDict[switchToOverwrite.Key] = switchToOverwrite.Value;
				else
				{
					switchDict.Add(switchToOverwrite.Key, switchToOverwrite.Value);
				}
			}
            
			// A named switch becomes " key=value", or " key" when the value is empty, and
			// empty-key values are appended afterwards as bare text. For example, stored
			// {"/a":"1","":"x"} with input {"/b":""} gives " /a=1 /b x", with named switches in
			// the dictionary's enumeration order.
			foreach (KeyValuePair<string, string> sw in switchDict)
			{
				if (sw.Key.Length == 0)
					switchStrNoParam = switchStrNoParam + " " + sw.Value;
				else
				{
					switchStr = switchStr + " " + sw.Key + (sw.Value.Length > 0 ? "="+sw.Value : "");
				}
			}
			// When logging is on, the perf-log switch always comes last.
			return switchStr + switchStrNoParam + GetCommandLineParamForIVAPIPerfLogs();
		}

		private string formatViewerParameterSwitch( List<KeyValuePair<string, string>> parameters, bool isComparison)
		{
			// Starts from the stored settings and lets this call's parameters override them in
			// locals; no stored field changes except m_SavedParams.
			bool rti                         = m_bRTI           ;
		    bool? inFocus                    = m_bInFocus        ;
		    bool? right                      = m_bRight          ;
		    bool? lightsOn                   = m_bLightsOn       ;
		    int?  languageID                 = m_LanguageID      ;
		    bool? cdp						 = m_bOnCDP			;

		    foreach (KeyValuePair<string, string> param in parameters)
		    {
		    	// Keys are upper-cased and parsed as EViewerParameters. Nothing here catches the
		    	// ArgumentException an unknown key raises, so it reaches the caller.
		    	EViewerParameters parameter = (EViewerParameters) Enum.Parse(typeof(EViewerParameters), param.Key.Trim().ToUpper(), true);
                string value = param.Value;
                int iValue;
                switch (parameter)
		    	{
		    		case EViewerParameters.WEBDX             : if      ("1".Equals(value.Trim())) rti         = true;
                                                         else if ("0".Equals(value.Trim())) rti         = false; break;
		    		// An unrecognized value falls back to the stored field, not to a value set
		    		// earlier in this loop.
		    		case EViewerParameters.IN_FOCUS          : inFocus          = getBooleanValue(value, m_bInFocus)       ; break;
		    		case EViewerParameters.ON_RIGHT          : right            = getBooleanValue(value, m_bRight)         ; break;
		    		case EViewerParameters.LIGHTS_ON         : lightsOn         = getBooleanValue(value, m_bLightsOn)      ; break;
		    		case EViewerParameters.LANGUAGE_ID       : if (Int32.TryParse(value.Trim(), out iValue)) languageID = iValue; break; 
		    		case EViewerParameters.ON_CDP            : cdp				= getBooleanValue(value, m_bOnCDP)		   ; break;
		    		// These names are accepted but do not change any switch.
		    		case EViewerParameters.LOGIN_BY_SESSION_TOKEN       : break;
					case EViewerParameters.PATIENTSFOLDER:break;
					case EViewerParameters.REQUEST_PRIORS:break;
				}
		    }
		    
		    string switchRTI                 = ""      ;
		    string switchInFocus             = ""      ;
		    string switchOnRight             = ""      ;
		    string switchLightsOn            = ""      ;
		    string switchLanguageID          = ""      ;
		    string switchLoadDialog          = m_bLoadDialog ? " /load_dialog" : "";

		    string switchPatientsFolder		 = "";
		    string switchSecurityLevel		 = "";
		    string switchOnCDP				 = "";

			string switchIsComparison = "";
		    
		    // For example, with RTI off, focus false, right true, language 2, comparison on,
		    // folder Never and security Unencrypted, the result is " /pipe /unfocused /on_right
		    // /language=2 /compareMode /patientsfolder=Never /security=0". Focus true adds
		    // nothing; only false adds " /unfocused".
		    switchRTI = rti ? " /dakiis" : " /pipe";
			switchPatientsFolder = m_PatientsFolder.HasValue 
				? " /patientsfolder=" + System.Enum.GetName(typeof(EPatientsFolderSettings),m_PatientsFolder) : "Never";
            if (inFocus .HasValue) switchInFocus = inFocus .Value ? string.Empty   : " /unfocused" ;
            if (right   .HasValue) switchOnRight = right   .Value ? " /on_right"   : string.Empty   ;
            if (lightsOn.HasValue) switchLightsOn= lightsOn.Value ? " /lights=on"  : " /lights=off" ;
            // A language of 0 adds no /language switch, the same as an unset language.
            if (languageID.HasValue)  if (languageID != 0 || !languageID.HasValue) switchLanguageID = " /language=" + languageID.ToString(); 
            if (m_SecurityLevel.HasValue) switchSecurityLevel = " /security=" + (int) m_SecurityLevel;
			if (cdp.HasValue) switchOnCDP = cdp.Value ? " /cdp" : "";

			if (isComparison) switchIsComparison = " /compareMode";
			// Saved on every call, including calls from LaunchViewer that have no parameters.
			m_SavedParams = switchRTI + switchLanguageID + switchLightsOn; // Used for spawning blanks later
		    return switchRTI + switchInFocus + switchOnRight + switchLanguageID + switchLightsOn + switchIsComparison +
				   switchPatientsFolder + switchLoadDialog + switchSecurityLevel + switchOnCDP;					 
		

		}
		private bool? getBooleanValue(string value, bool? defaultValue)
		{
			// Matching ignores case: "yes", "Y", "1" and "t" give true, and "no", "0" and "f" give
			// false. Anything else, including empty text, returns defaultValue.
			switch (value.ToUpper()) 
			{
				case "0"    :
				case "FALSE":
				case "NO"   :
				case "N"    :
				case "F"    : return false;
				case "1"    :
				case "TRUE" :
				case "YES"  :
				case "Y"    :
				case "T"    : return true;
				default     : return defaultValue;
			}
		}
		//*******************************************************************
		public override string GetParameter(string ParameterName)
		//*******************************************************************
		{
			try
			{
				// Names are normalized as in SetParameter. Nullable settings return the empty
				// string when unset and "True", "False" or the number otherwise. RTI, PIPE,
				// UNFOCUSED and CDP always return an empty string.
				EViewerParameters parameter = (EViewerParameters)Enum.Parse(typeof(EViewerParameters), ParameterName.Trim().Replace("/","").Replace("-",""), true);
				switch (parameter)
				{
					case EViewerParameters.RTI :
					case EViewerParameters.PIPE :
						return string.Empty;
					case EViewerParameters.WEBDX  :
						return m_bRTI ? "1" : "0";
						
					case EViewerParameters.UNFOCUSED:
						return string.Empty;
					case EViewerParameters.IN_FOCUS:
						return m_bInFocus.ToString();
					case EViewerParameters.ON_RIGHT:
						return m_bRight.ToString();
					case EViewerParameters.LIGHTS_ON:
					case EViewerParameters.LIGHTS:
						return m_bLightsOn.ToString();
					case EViewerParameters.LANGUAGE_ID:
					case EViewerParameters.LANGUAGE:
						return m_LanguageID.ToString();
					case EViewerParameters.REQUEST_PRIORS:
						return m_RequestPriors.ToString();
					case EViewerParameters.PATIENTSFOLDER:
						return m_PatientsFolder.HasValue
							? System.Enum.GetName(typeof(EPatientsFolderSettings),m_PatientsFolder)
							: "Never";
						
					case EViewerParameters.USE_CURTAIN:
						// Returns "1" or "0"; CloseStudyContext compares the result with "1".
						return m_bUseCurtain ? "1" : "0";
					case EViewerParameters.CDP:
						return string.Empty;
					case EViewerParameters.ON_CDP:
						return m_bOnCDP.ToString();
					case EViewerParameters.SECURITY:
						return Convert.ToString((int)m_SecurityLevel);
					case EViewerParameters.LOAD_DIALOG:
						return m_bLoadDialog ? "1" : "0";
				}
				return string.Empty;
			}
			catch (ArgumentException)
			{
				// might be a custom switch 
				if (viewerSwitches.ContainsKey(ParameterName))
					return viewerSwitches[ParameterName];

			}
			return string.Empty;
		}

        //*******************************************************************
        public override bool RemoveParameter(string ParameterName)
        //*******************************************************************
        {
            UpdateFunctionTimeDictionary(ShortFunctionNames.REMOVEPARAMETER_API, ivapi.PerfDataUpdateType.START_TIME, get_current_time());

            // remove all switches starting with / or -
            if (ParameterName.StartsWith("/") || ParameterName.StartsWith("-") || ParameterName.Length == 0)
            {
                // Only custom switches can be removed, and a known setting is never reset here.
                // Returns true only when an entry was actually removed.
                if (viewerSwitches.ContainsKey(ParameterName))
                {
                    UpdateFunctionTimeDictionary(ShortFunctionNames.REMOVEPARAMETER_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
                    return viewerSwitches.Remove(ParameterName);
                }
            }

            UpdateFunctionTimeDictionary(ShortFunctionNames.REMOVEPARAMETER_API, ivapi.PerfDataUpdateType.END_TIME, get_current_time());
            return false;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Dispose(true) only asks the cleanup thread to stop.
            if (disposing)
            {
                // do not handle delete of m_Viewers they are references to the dll user
                _shouldStop = true;
            }
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        //*******************************************************************
        public override void CDImport()
        //*******************************************************************
        {
            UpdateFunctionTimeDictionary(ShortFunctionNames.CDIMPORT_API, 
                                                ivapi.PerfDataUpdateType.START_TIME, 
                                                get_current_time());
            string viewerFolder = "";
            // The importer is looked for beside the viewer executable. For "C:\V\" followed by the
            // searched name, the name starts at index 5 and the folder becomes "C:\V", without the
            // backslash. The match ignores case; when the name is absent or at index 0, the folder
            // comes from FindViewerFolder instead.
            if(m_ViewerExecutable.Length > 0)
            {
                string miv2Lib = "Miv2Lib.exe";
                int iPos = m_ViewerExecutable.IndexOf(miv2Lib, StringComparison.OrdinalIgnoreCase);
                if (iPos > 0)
                {
                    viewerFolder = m_ViewerExecutable.Substring(0, iPos - 1);
                }
            }

            if (viewerFolder == "")
            {
                // If the ini lookup finds nothing, the folder stays empty and the path becomes
                // "\ImpDcmCD.exe", which normally fails the existence check and throws
                // ET_CDIMPORT_NOT_FOUND.
                FindViewerFolder(ref viewerFolder);

                string exeFilePath = viewerFolder + "\\ImpDcmCD.exe";
                if (System.IO.File.Exists(exeFilePath))
                {
                    // The importer is started with the server and a fixed port switch and is not
                    // waited for; the two branches differ only in how the folder was found.
                    string args = " /server=" + m_Server + " /port=104";
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(exeFilePath, args);

                    System.Diagnostics.Process.Start(startInfo);

                }
                else
                {
                    throw new IIVAPIException(ivapi.ErrorType.ET_CDIMPORT_NOT_FOUND, exeFilePath + " not found!");
                }
            }
            else
            {
                string exeFilePath = viewerFolder + "\\ImpDcmCD.exe";
                if (System.IO.File.Exists(exeFilePath))
                {
                    string args = " /server=" + m_Server + " /port=104";
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(exeFilePath, args);

                    System.Diagnostics.Process.Start(startInfo);

                }
                else
                {
                    throw new IIVAPIException(ivapi.ErrorType.ET_CDIMPORT_NOT_FOUND, exeFilePath + " not found!");
                }
            }
            UpdateFunctionTimeDictionary(ShortFunctionNames.CDIMPORT_API, 
                                                ivapi.PerfDataUpdateType.END_TIME, get_current_time());


        }
        //*******************************************************************
        public override void DicomImport()
        //*******************************************************************
        {
            UpdateFunctionTimeDictionary(ShortFunctionNames.DICOMIMPORT_API, 
                                                ivapi.PerfDataUpdateType.START_TIME, 
                                                get_current_time());
            string viewerFolder = "";
            // Same folder search as CDImport, but it launches ImpDicom.exe and reports
            // ET_DICOM_IMPORT_NOT_FOUND when that file is absent.
            if(m_ViewerExecutable.Length > 0)
            {
                string miv2Lib = "Miv2Lib.exe";
                int iPos = m_ViewerExecutable.IndexOf(miv2Lib, StringComparison.OrdinalIgnoreCase);
                if (iPos > 0)
                {
                    viewerFolder = m_ViewerExecutable.Substring(0, iPos - 1);
                }
            }

            if (viewerFolder == "")
            {
                FindViewerFolder(ref viewerFolder);

                string exeFilePath = viewerFolder + "\\ImpDicom.exe";
                if (System.IO.File.Exists(exeFilePath))
                {
                    string args = " /server=" + m_Server + " /port=104";
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(exeFilePath, args);

                    System.Diagnostics.Process.Start(startInfo);

                }
                else
                {
                    throw new IIVAPIException(ivapi.ErrorType.ET_DICOM_IMPORT_NOT_FOUND, exeFilePath + " not found!");
                }
            }
            else
            {
                string exeFilePath = viewerFolder + "\\ImpDicom.exe";

                if (System.IO.File.Exists(exeFilePath))
                {

                    string args = " /server=" + m_Server + " /port=104";
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(exeFilePath, args);

                    System.Diagnostics.Process.Start(startInfo);

                }
                else
                {

                    throw new IIVAPIException(ivapi.ErrorType.ET_DICOM_IMPORT_NOT_FOUND, exeFilePath + " not found!");
                }
            }
            UpdateFunctionTimeDictionary(ShortFunctionNames.DICOMIMPORT_API, 
                                                ivapi.PerfDataUpdateType.END_TIME, 
                                                get_current_time());
        }


        public static string ProgramFilesDir()
        {
            //
            // We are looking for the x86 program files vs 64 bit
            //
            string  prog_files = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");

            // On 64-bit Windows the ProgramFiles(x86) variable exists and names the 32-bit folder;
            // elsewhere it is absent, and the ProgramFiles special folder is used instead.
            if(prog_files == null)
            {
                prog_files = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
        
            return prog_files;
        }

        /**
         ***********************************************************************
         * @fn         GetVersionIniPath
         * @brief      get path of Version.ini WebDx 
         * @par        Description 
         *             path of version.ini will be "ProgramFiles\Selvatia.3\Miv" for XP.
         *             For other platforms the path will be   
         *             for Vista: %systemdrive%\users\%username%\appdata\local\Selvatia.3\Miv.
         *             for windows 7: %systemdrive%\users\%username%\appdata\local\Selvatia.3\Miv.
         * 
         * @return    Returns the full path of the Version.ini file
         * @bug        none
         ***********************************************************************
         */
        public static string GetVersionIniPath()
        {
            string SpecialFolder; 
            //
            // Check of OS Version is equal or greater than 6.
            // We will only use 6.0, 6.1, ...
            // We return for the OS version "6.1.7600.65536"
            //
            if(Environment.OSVersion.Version.Major >= 6)
            {
                //
                // Vista or later are using Vista special folders
                //
                SpecialFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); 
            }
            else
            {
                //
                // Earlier versions of Windows are using the Program File path
                //
                SpecialFolder = ProgramFilesDir(); 
            }

            // The path is built without checking that the file exists; FindViewerFolder catches
            // the exception a missing file causes.
            string local = SpecialFolder + "\\Selvatia.3\\Miv";
            string vers = local + "\\version.ini";

            return vers;

        }
        /**
         ***********************************************************************
         * @fn         FindViewerFolder
         * @brief      Find WebDx viewer folder path of SelvatiaViewer
         * @par        Description 
         *             Read the version.ini file and will find the server key
         *             specified by m_Server. For the server key shall be specified for
         *             the keys the line with "MIV"
         * 
         * @param      String&   viewerFolder viewer folder       
         * @return     none
         * @bug        none
         ***********************************************************************
         */
        protected void FindViewerFolder(ref string viewerFolder)
        {
            // Reads the ini and stops at the first matching section and key; viewerFolder is
            // changed only when a subfolder value is found.
            string vers = GetVersionIniPath();  
        
            // Any failure, including a missing ini file, is swallowed and leaves viewerFolder
            // unchanged; the result is traced either way.
            try
            {

                using (StreamReader sr = new StreamReader(vers))
                {
                    string line;
                    bool found = false;

                    // After trimming leading whitespace, a line must start with this header built
                    // from m_Server as it stands; for example, m_Server "host1" needs "[SERVER
                    // host1]". A port or context path in m_Server must appear in the header too.
                    string key = "[SERVER " + m_Server + "]";

                    while((line = sr.ReadLine()) != null)
                    {
                        //
                        // Always compate to the right size and not from the beginning of the string
                        //
                        if(line.Trim().StartsWith(key) == true)
                        {
                            found = true;
                            break;
                        }
                    }

                    // Within the section, the first line starting with "MIV" supplies the
                    // subfolder; for example, "MIV=Prod" gives "Prod". Scanning stops at the next
                    // line starting with '[' or at a MIV line without '='.
                    if(found == true)
                    {
                        string miv_subfolder = "";
                        while((line = sr.ReadLine()) != null) 
                        {
                            if(line.Trim().StartsWith("["))
                            {
                                // Start of a new item            	
                                break;
                            }
                            //
                            // Always compate to the right size and not from the beginning of the string
                            //
                            if(line.Trim().StartsWith("MIV")== true)
                            {
                                int iPos = line.IndexOf('=');

                                if(iPos <= 0)
                                {
                                    // No '=' found
                                    break;
                                }

                                miv_subfolder = line.Substring(iPos+1).Trim();

                                break;
                            }
                        }

                        if(miv_subfolder.Length > 0)
                        {
                            string strDir;

                            //
                            // Get the Program File Directory
                            //
                            strDir = ProgramFilesDir();                

                            strDir =  strDir + "\\Selvatia.3\\MIV";

                            // The folder is always placed under ProgramFilesDir, whichever folder
                            // the ini was read from.
                            viewerFolder = strDir + "\\" + miv_subfolder;

                            //
                            // Check for the existence of the path
                            //
                            System.IO.File.Exists(viewerFolder);
                        }
                    }
                }		                
            }
            catch(Exception)
            {
            }
            finally
            {
                System.Diagnostics.Trace.Write("Find Viewer Folder: ");
                System.Diagnostics.Trace.WriteLine(viewerFolder);
            }
        }
        private double get_current_time()
        {
            // Milliseconds since the Unix epoch in UTC, kept as a double so fractions survive
            // until rounding.
            TimeSpan diff = System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1, 0, 0, 0));
            return diff.TotalMilliseconds;
        }

        private void UpdateFunctionTimeDictionary(string strFuncName, ivapi.PerfDataUpdateType ePerfDataUpdateType, double dValue)
        {
            // START stores the start time and resets the end. END stores the end and sets the
            // elapsed text when the end is after a nonzero start. CALLBACKTIME sets the callback
            // text from the stored start without changing it. For example, start 1000.0 and end
            // 1250.5 give "251", since midpoints round away from zero.
            if(m_bPerfLoggingEnabled == true)
            {
                PerformanceData objPerfData;
            
                // An entry is created on any update type, so an END with no earlier START adds an
                // entry whose elapsed text is never set.
                if (m_dictionaryFunctionTime.TryGetValue(strFuncName, out objPerfData) == false)
                {
                    objPerfData = new PerformanceData();
                }

                switch(ePerfDataUpdateType)
                {
                    case ivapi.PerfDataUpdateType.START_TIME:
                    {
                        objPerfData.m_dStartTime = dValue;
                        objPerfData.m_dEndTime = 0;
                        break;
                    }
                    case ivapi.PerfDataUpdateType.END_TIME:
                    {
                        objPerfData.m_dEndTime = dValue;
                        if (objPerfData.m_dEndTime > objPerfData.m_dStartTime && objPerfData.m_dStartTime != 0)
                        {
                            double ele_time = objPerfData.m_dEndTime - objPerfData.m_dStartTime;
                            int roundedTime = (int)System.Math.Round(ele_time, MidpointRounding.AwayFromZero);
                            objPerfData.m_strFuncExecTime = roundedTime.ToString();
                        }
                        break;
                    }
                    case ivapi.PerfDataUpdateType.CALLBACKTIME:
                    {
                        if (dValue > objPerfData.m_dStartTime && objPerfData.m_dStartTime != 0)
                        {
                            double ele_time = dValue - objPerfData.m_dStartTime;
                            int roundedTime = (int)System.Math.Round(ele_time, MidpointRounding.AwayFromZero);
                            objPerfData.m_strCallBackTime = roundedTime.ToString();
                        }
                        break;
                    }
                }
                // Written back in every case, which also stores an entry created above.
                m_dictionaryFunctionTime[strFuncName] = objPerfData;
            }
        }

        private void ClearFunctionTimeDictionary()
        {
            if(m_bPerfLoggingEnabled == true)
            {
                // Called right after a viewer process starts, so each launch carries the timings
                // gathered since the previous launch.
                m_dictionaryFunctionTime.Clear();
            }
        }

        private string GetCommandLineParamForIVAPIPerfLogs()
        {
            if(m_bPerfLoggingEnabled == true)
            {
                // The switch is " /IVAPIPerfLogs=", then "name:timestamp:exectime;" for each
                // entry, then ",", then "name:callback;" for entries that have a callback time,
                // then ",". One entry A with no click time, exec "250" and no callback gives "
                // /IVAPIPerfLogs=A::250;,,", and an empty dictionary gives " /IVAPIPerfLogs=,,".
                string strExecTimes = " /IVAPIPerfLogs=";

                string strIVAPIPerfLogs = "";
                foreach (KeyValuePair<string, PerformanceData> kvp in m_dictionaryFunctionTime)
                {
                    string strTimestamp = "";
                    // The timestamp is the offset from the stored /study_click_time switch, and it
                    // is empty when that switch is absent.
                    strTimestamp = CalcTimeStamp(kvp.Value.m_dStartTime);
                    strExecTimes += kvp.Key + ":" + strTimestamp + ":" + kvp.Value.m_strFuncExecTime + ";";

                    if (kvp.Value.m_strCallBackTime.Length != 0)
                    {
                        strIVAPIPerfLogs += kvp.Key + ":" + kvp.Value.m_strCallBackTime + ";";
                    }
                }
                strExecTimes += "," + strIVAPIPerfLogs + ",";
                return strExecTimes;
            }
            else
            {
                return string.Empty;
            }
        }

        private string CalcTimeStamp(double dStartTime)
        {

            string strTimestamp = "";
            string strApplLaunchTime = "";
            //
            // This part will be only for open viewer. This /time switch will be provided in this function.
            //
            if (viewerSwitches.ContainsKey("/study_click_time"))
            {
                strApplLaunchTime = viewerSwitches["/study_click_time"];
            }
            if (strApplLaunchTime.Length != 0 && dStartTime != 0)
            {
                double dTimestamp = Convert.ToDouble(strApplLaunchTime);
                double dCalcTime = dStartTime - dTimestamp;
                int roundedTime = (int)System.Math.Round(dCalcTime, MidpointRounding.AwayFromZero);
                if (roundedTime != 0)
                {
                    strTimestamp = roundedTime.ToString();
                }
            }
            return strTimestamp;
        }

        private bool IsPerfLoggingEnabled()
        {
            string strProductName = "";
            // The subfolder name is the text between "MIV\" and "\Miv2Lib.exe" in the executable
            // path; for example, "C:\Apps\MIV\Prod\Miv2Lib.exe" gives iPos 12, the backslash at
            // 16, and "Prod". The ini is then looked up in that subfolder under the same local or
            // program-files folder as version.ini. Logging is off when the file does not exist.
            if (m_ViewerExecutable.Length > 0)
            {
                const string strMiv2ExeName = "\\Miv2Lib.exe";
                const string strMivFolderName = "MIV\\";
                int iPos = m_ViewerExecutable.IndexOf(strMivFolderName, StringComparison.OrdinalIgnoreCase);
                iPos = iPos + strMivFolderName.Length;

                int iLastBackSlash = m_ViewerExecutable.IndexOf(strMiv2ExeName, StringComparison.OrdinalIgnoreCase);
                if (iPos > 0 && iLastBackSlash > 0)
                {
                    strProductName = m_ViewerExecutable.Substring(iPos, iLastBackSlash - iPos);
                }

                string SpecialFolder;
                //
                // Check of OS Version is equal or greater than 6.
                // We will only use 6.0, 6.1, ...
                // We return for the OS version "6.1.7600.65536"
                //
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    //
                    // Vista or later are using Vista special folders
                    //
                    SpecialFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                }
                else
                {
                    //
                    // Earlier versions of Windows are using the Program File path
                    //
                    SpecialFolder = ProgramFilesDir();
                }

                string strLocalPath = SpecialFolder + "\\Selvatia.3\\Miv\\";
                string strMiv2IniFilePath = strLocalPath + strProductName + "\\Miv2.ini";
                if (System.IO.File.Exists(strMiv2IniFilePath))
                {
                    return ReadLoggingValueinMiv2IniFile(strMiv2IniFilePath);
                }
            }
            return false;
        }

        protected bool ReadLoggingValueinMiv2IniFile(string strFilePath)
        {
            using (StreamReader miv2file = new StreamReader(strFilePath))
            {
                string line;
                bool found = false;

                // The first "Logging" line in the "[PERFORMANCE]" section decides. The text after
                // '=' is not trimmed, so only an exact "Logging=1" enables logging, while
                // "Logging= 1" or "Logging=1 " gives false. A missing section or key also gives
                // false.
                string key = "[PERFORMANCE]";  
            
                while((line = miv2file.ReadLine()) != null)
                {
                    //
                    // Always compate to the right size and not from the beginning of the string
                    //
                    if(line.Trim().StartsWith(key) == true)
                    {
                        found = true;
                        break;
                    }
                }

                if(found == true)
                {
                    string strStatus = "";
                    while((line = miv2file.ReadLine()) != null) 
                    {
                        if(line.Trim().StartsWith("["))
                        {
                            // Start of a new item            
                            break;
                        }
                        //
                        // Always compate to the right size and not from the beginning of the string
                        //
                        if(line.Trim().StartsWith("Logging")== true)
                        {
                            int iPos = line.IndexOf('=');

                            if(iPos <= 0)
                            {
                                // No '=' found
                                break;
                            }

                            strStatus = line.Substring(iPos+1);

                            break;
                        }
                    }

                    if(strStatus.Length > 0)
                    {
                        if(strStatus.CompareTo("1") == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return false;
        }

		private void SplitServerIPandSite(ref string serverForDisplay, ref string site)
		{
			serverForDisplay = m_Server;
			// Only in session-token mode is a context path split off; for example, "host:8080/ctx"
			// gives site "/ctx" and server "host:8080". Without a '/', or with '/' at index 0,
			// both values stay as they came in. Callers pass site as empty, which the check below
			// relies on to mean nothing was found.
			if (m_bLoginBySessionToken)
			{
				int siteIndex = m_Server.IndexOf(@"/");
				if (siteIndex > 0)
				{
					site = m_Server.Substring(siteIndex, m_Server.Length - siteIndex);
					System.Diagnostics.Trace.WriteLine("Site = " + site);
				}
				if (!site.Equals(""))
				{
					serverForDisplay = m_Server.Remove(siteIndex);
					System.Diagnostics.Trace.WriteLine("Removing context root " + site + " from server. Now server = " + serverForDisplay);
				}
			}
		}
	};

}

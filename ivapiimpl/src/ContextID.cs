using System;
using System.Diagnostics;								// for trace
using System.Threading;									// for ManualResetEvent
using System.Runtime.InteropServices;					// for pinvoke
using System.Windows.Forms;								// for window messages
using ivapi;											// interfaces

namespace ivapiimpl
{
    /// <summary>
    /// Receives viewer messages through the native listener base and also as a message filter on
    /// this thread's message loop, so the same message IDs are handled on both paths.
    /// </summary>
    public class ContextID :
        ivapiimpl_cpp.CViewerListener,
        ivapi.IContextID,
        IMessageFilter
    {
        private nint m_hFileMapping;
        private nint m_pViewOfFile;

        public int m_ViewerMainThreadId;                        // viewer main thread id
        private bool m_ViewerStarted;                           // Viewer started status
        private bool m_ViewerClosed;                            // viewer closed status
        private int m_nViewerError;                             // viewer error
        /// <summary>
        /// Signalled once the viewer's first message (start or error) arrives, or when the process
        /// exits before starting; WaitForViewerCommand blocks on it.
        /// </summary>
        public ManualResetEvent m_mre = new ManualResetEvent(false);
        private bool disposed = false;                          // Track whether Dispose has been called.
        public int ViewerMainThreadId() { return m_ViewerMainThreadId; }
        public bool IsStarted() { return m_ViewerStarted; }
        public void SetStarted(bool bStarted) { m_ViewerStarted = bStarted; }
        public void SetClosed(bool bClosed) { m_ViewerClosed = bClosed; }
        public bool IsClosed() { return m_ViewerClosed; }
        public void SetViewerError(int nError) { m_nViewerError = nError; }
        public int ViewerError() { return m_nViewerError; }
        /// <summary>
        /// Waits until Viewer send the IVAPIMSG_VIEWER_READY message
        /// </summary>
        public void WaitForViewerCommand(Nullable<bool> bFocus)
        {
            // Wait for the viewer
            m_mre.WaitOne();

            // If the viewer does not exist
            if (!IsStarted() || IsClosed())
                return;

            // Viewer command has been received
            OnStarted(this);

            // Are we doing a focus message ?
            if (bFocus == true && OnFocus != null)
            {
                // A focus value of 1 is raised here after start-up; messages from the viewer pass
                // their own parameter instead.
                OnFocus(this, (nint)1);
            }             
        }

        private Process         proc;                           // Process object
        public System.Diagnostics.Process ContextProcess
        {
            get {
                // proc is null after Dispose, so this property throws from then on, including
                // inside SendMappedFile.
                if( proc == null )
                {
                    throw new ivapi.IIVAPIException( ivapi.ErrorType.ET_PROCESSISNULL , "Process is null" );
                }			
                return proc; }
        }
        private ivapi.StudyID   m_StudyIdentifier;              // study identifier
        public ivapi.StudyID StudyIdentifier
        {
            get { return m_StudyIdentifier; }
            set { m_StudyIdentifier = value; }
        }
        private bool            m_Registered;

        public ContextID()
        {
            m_StudyIdentifier.ID = string.Empty;
            m_StudyIdentifier.Type = ivapi.EStudyType.StudyID;
            proc = new Process();
            // Exited is only raised when EnableRaisingEvents is true, and proc_Exited depends on
            // it for crash and close detection.
            proc.EnableRaisingEvents = true;
            proc.Exited += new EventHandler(proc_Exited);
            m_Registered = false;
            Application.AddMessageFilter(this);
            Application.Idle += new EventHandler(Application_Idle);
            // The viewer's echoed REGISTER_LISTENER raises OnRegistered, which sets m_Registered
            // and stops the Idle retries.
            OnRegistered += new ivapi.OnWindowCommand(ContextID_OnRegistered);
        }

        void proc_Exited(object sender, EventArgs e)
        {
            // If the process exits before any start message, it is treated as a crash. Marking it
            // closed and setting the event lets WaitForViewerCommand return without raising
            // OnStarted.
            if (!IsStarted())
            {
                System.Diagnostics.Trace.WriteLine("Detected crash in viewer on OpenStudyContext");
                SetClosed(true);
                m_mre.Set();
            }
            else if (!IsClosed())
            {
                // An exit after start with no closing message is reported as a close and exit,
                // so the close handler releases the context.
                int flags = 0;
                ivapi.SaveActionList acList = new SaveActionList();
                acList.EnableAction(ESaveActionID.ID_CLOSE_OPTION_CLOSE_STUDY_AND_EXIT, true);
                flags = acList.ToFlags();
                if (OnClose != null)
                    OnClose(this, (nint)flags);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The disposed flag makes repeat calls do nothing. The finalizer path passes false, so
            // it leaves the event and the Process object alone.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Explicitly remove the message filter when disposing - can't rely on its destructor
                    // being called in a timely fashion.

                    Application.RemoveMessageFilter(this);
                    Application.Idle -= new EventHandler(Application_Idle);
                    OnRegistered -= new OnWindowCommand(ContextID_OnRegistered);

                    m_mre.Close();      // Manual reset event
                    m_mre = null;
                    proc.Close();       // Process object
                    proc.Dispose();
                    proc = null;
                    m_StudyIdentifier.ID = ""; 
                }

                // Call base class implementation.
                base.Dispose(disposing);

                // Explicitly remove the message filter when disposing - can't rely on its destructor
                // being called in a timely fashion.

                Application.RemoveMessageFilter(this); 

                disposed = true;
            }
        }


        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }


        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~ContextID()
        {
            Dispose(false);
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            try
            {
                // This posts the register request on every idle pass until the viewer answers.
                // lParam carries this thread's ID so the viewer knows where to post back.
                if (!m_Registered)
                {
                    Win32API.PostThreadMessage(m_ViewerMainThreadId, (uint)ESelvatiaViewerAPI.ID_VIEWER_SENDER_OBJECT, (int)ESelvatiaViewerAPI.ID_VIEWER_API_CMD_REGISTER_LISTENER, (int)GetThreadId());
                }
            }
            catch (System.InvalidOperationException)
            {
                // Ignore - probably not yet registered as a child of the main thread.
            }
        }

        public event OnWindowCommand OnRegistered;
        public event OnWindowCommand OnStarted;
        public event OnWindowMessage OnFocus;
        public event OnWindowMessage OnClose;
        public event OnWindowMessage OnMessage;
        public event OnWindowMessage OnReceivedMappedFile;
        public event OnWindowMessage OnReceivedReportFile;
        public event OnWindowMessage OnNotifyError;

        public override void OnViewerMessage(IntPtr WParam, IntPtr LParam)
        {
            // wParam packs the message ID in the low 16 bits and a parameter above them. For
            // example, 196626 = 3*65536 + 18, which gives ID 18 and parameter 3.
            int iMessage = WParam.ToInt32();
            int iMsgID = iMessage % 65536;
            int iMsgParam = iMessage / 65536;

            // Notify personal callback

            // If viewer has started
            if (IsStarted())
            {
                switch (iMsgID)
                {
                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_VIEWER_CLOSING:
                        SetClosed(true);
                        if( OnClose != null )
                        OnClose(this, (nint)iMsgParam);
                        break;

                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_IVAPI_FOCUS:
                        if (OnFocus != null)
                            OnFocus(this, (nint)iMsgParam);
                        break;

                    case (int)ESelvatiaViewerAPI.ID_VIEWER_API_CMD_REGISTER_LISTENER:
                        if (OnRegistered != null)
                            OnRegistered(this);
                        break;

                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_VIEWER_READY:
                        break;

                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_RECEIVED_MAPPED_FILE:
                        if (OnReceivedMappedFile != null)
                            OnReceivedMappedFile(this, LParam );
                        break;

                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_RECEIVED_REPORT_FILE:
                        if (OnReceivedReportFile != null)
                            OnReceivedReportFile(this, LParam);
                        break;

                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_NOTIFY_ERROR:
                        if (OnNotifyError != null)
                            OnNotifyError(this, LParam);
                        break;

                    default:
                        break;
                }

                // OnMessage gets the raw packed wParam after any specific event has been raised.
                if (OnMessage != null)
                    OnMessage(this, WParam);
            }
            else
            {
                // Before start-up, the first message decides the outcome. NOTIFY_ERROR marks the
                // context closed and stores lParam as the error code. Any other message marks it
                // started and takes lParam as the viewer's main thread ID.
                m_mre.Reset();

                // Did the viewer report an error on start
                if (iMsgID == (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_NOTIFY_ERROR)
                {
                    SetClosed(true);
                    SetViewerError((int)LParam);
                }
                else
                {
                    SetStarted(true);
                }

                // Start the viewer
                if (iMsgID != (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_NOTIFY_ERROR)
                {
                    // Get MainThreadID
                    m_ViewerMainThreadId = (int)LParam;
                }

                // Reset it even when the viewer has closed
                m_mre.Set();
            }           
        }

        /// <summary>
        /// Handles viewer messages that arrive in this thread's queue and uses the same wParam
        /// split. Returning true consumes the message; other messages pass through. This path does
        /// not change the started or closed state.
        /// </summary>
        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == (int)ESelvatiaViewerAPI.ID_VIEWER_SENDER_OBJECT)
            {
                int iMessage = m.WParam.ToInt32();
                int iMsgID = iMessage % 65536;
                int iMsgParam = iMessage / 65536;

                switch (iMsgID)
                {
                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_VIEWER_CLOSING:
                        if (OnClose != null)
                            OnClose(this, (nint)iMsgParam);
                        break;

                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_IVAPI_FOCUS:
                        if (OnFocus != null)
                            OnFocus(this, (nint)iMsgParam);
                        break;

                    case (int)ESelvatiaViewerAPI.ID_VIEWER_API_CMD_REGISTER_LISTENER:
                        if (OnRegistered != null)
                            OnRegistered(this);
                        break;

                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_VIEWER_READY:
                        break;

                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_RECEIVED_MAPPED_FILE:
                        if (OnReceivedMappedFile != null)
                            OnReceivedMappedFile(this,m.LParam);
                        break;

                    case (int)ESelvatiaViewerAPI.ID_IVAPI_MSG_RECEIVED_REPORT_FILE:
                        if (OnReceivedReportFile != null)
                            OnReceivedReportFile(this,m.LParam);
                        break;

                    default:
                        break;
                }

                if (OnMessage != null)
                    OnMessage(this, m.WParam);
                return true;
            }
            return false;
        }

        private void ContextID_OnRegistered(IContextID context)
        {
            m_Registered = true;
        }

        public void Focus()
        {
            // lParam is this process's ID.
            Win32API.PostThreadMessage(m_ViewerMainThreadId, (uint)ESelvatiaViewerAPI.ID_VIEWER_SENDER_OBJECT, (int)ESelvatiaViewerAPI.ID_VIEWER_API_CMD_FOCUS_VIEWER, System.Diagnostics.Process.GetCurrentProcess().Id);
        }

        public void Close(SaveActionList list, bool asDone)
        {
            // A command is only posted while the process is running and its thread ID is known.
            // The filter and Idle handler are removed in every case, so no more messages are
            // handled through the loop.
            if (proc != null)
            {
                if (!proc.HasExited && m_ViewerMainThreadId > 0)
                {
                    // Done sends CLOSE with flags 0. Otherwise it sends CLOSEALLSTUDIES with the
                    // list's flags, so list is only read when asDone is false.
                    int iMessageID = asDone ? (int)ESelvatiaViewerAPI.ID_VIEWER_API_CMD_CLOSE : (int)ESelvatiaViewerAPI.ID_VIEWER_API_CMD_CLOSEALLSTUDIES;
                    int flags = asDone ? 0 : list.ToFlags();

                    Win32API.PostThreadMessage(m_ViewerMainThreadId, (uint)ESelvatiaViewerAPI.ID_VIEWER_SENDER_OBJECT, iMessageID, flags);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Context::Close() Attempting to close a viewer that has exited or m_ViewerMainThreadId is 0\n");
                }
            }

            Application.RemoveMessageFilter(this);
            Application.Idle -= new EventHandler(Application_Idle);
        }

        public void SwapPanes()
        {
            Win32API.PostThreadMessage(m_ViewerMainThreadId, (uint)ESelvatiaViewerAPI.ID_VIEWER_SENDER_OBJECT, (int)ESelvatiaViewerAPI.ID_VIEWER_API_CMD_SWAP_PANE, 0);
        }

        public void Minimize()
        {
            Win32API.PostThreadMessage(m_ViewerMainThreadId, (uint)ESelvatiaViewerAPI.ID_VIEWER_SENDER_OBJECT, (int)ESelvatiaViewerAPI.ID_VIEWER_API_CMD_MINIMIZE, 0);
        }

        public void AcknowledgeReport(bool flag , string sTransactionID )
        {
            // Text is "flag::id". For example, true with "T42" becomes "1::T42".
            sTransactionID = (Convert.ToInt32(flag)).ToString() + "::" + sTransactionID;
            SendMappedFile(sTransactionID, ESelvatiaViewerAPI.ID_VIEWER_API_CMD_ACKNOWLEDGE_REPORT);
        }

        public void AcknowledgeReport(bool flag)
        {  
            // This overload sends a fixed transaction ID.
            const string sTransactionID = "DummyTransactionID";
            string sTempTransactionID = (Convert.ToInt32(flag)).ToString() + "::" + sTransactionID;
            SendMappedFile(sTempTransactionID, ESelvatiaViewerAPI.ID_VIEWER_API_CMD_ACKNOWLEDGE_REPORT);
        }

        /// <summary>
        /// Writes the text into a named page-file mapping ("StudyList" plus the viewer process ID),
        /// duplicates the handle into the viewer process and posts the duplicated value as lParam.
        /// </summary>
        public void SendMappedFile( string FileText , ivapi.ESelvatiaViewerAPI MessageID )
        {
            // Open the memory mapped file with a read/write security set
            
            m_hFileMapping = Win32API.CreateFileMappingW( Win32API.INVALID_HANDLE_VALUE, IntPtr.Zero,
                /*PAGE_READWRITE*/0x04, 0, FileText.Length + 1, "StudyList" + this.ContextProcess.Id.ToString() );
            
            // If creation fails, this throws before anything is mapped or posted.
            if (m_hFileMapping == IntPtr.Zero)
            {
                throw new ivapi.IIVAPIException(ivapi.ErrorType.ET_FILEMAPINGERROR, "Cannot open File for mapping");
            }

            m_pViewOfFile = Win32API.MapViewOfFile( m_hFileMapping, 
                                                    /*FILE_MAP_ALL_ACCESS*/983071, 
                                                    0, 
                                                    0, 
                                                    0);

            // get the pointer to the memory alloced to the mapping
            unsafe
            {
                // Copy the text to the memory alloced for it
                byte* pData = (byte*)((IntPtr)m_pViewOfFile).ToPointer();
                // Only the low byte of each char is kept, one byte per character.
                char[] chars =  FileText.ToCharArray();
                int j = 0;
                for (j = 0; j < FileText.Length; j++)
                {
                    // NEED TO CONVERT UNICODE STRING FROM INTERNAL .NET STRING TO ASCII FOR NATIVE VIEWER
                    pData[ j ] = (byte)chars[j];
                }
                // The terminator goes at index Length, which is why the mapping is sized Length +
                // 1.
                pData[ j ] = (byte)0;
                IntPtr remoteHandle = new IntPtr(0);
                // Duplication has to happen before CloseHandle below, so that the viewer's handle
                // keeps the mapping object alive after this process releases its own.
                Win32API.DuplicateHandle(System.Diagnostics.Process.GetCurrentProcess().Handle, this.m_hFileMapping, this.ContextProcess.Handle, ref remoteHandle, 0xf001f, false, 0);
                
                if (m_pViewOfFile != IntPtr.Zero)
                    Win32API.UnmapViewOfFile(m_pViewOfFile);

                if (m_hFileMapping != IntPtr.Zero)
                    Win32API.CloseHandle(m_hFileMapping);
                
                // Send a message
                Win32API.PostThreadMessage(m_ViewerMainThreadId, (uint)ESelvatiaViewerAPI.ID_VIEWER_SENDER_OBJECT, (int)MessageID, remoteHandle.ToInt32());
            }
        }
    }
}

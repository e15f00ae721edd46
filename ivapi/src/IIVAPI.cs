// Selvatia Viewer API
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

namespace ivapi
{
    #region Public Selvatia API class

    /// <summary>
    /// Base class for ISelvatiaViewerAPI implementations.
    /// </summary>
    /// <remarks>
    /// This classs provides the basic functionality to monitor contexts until they are destroyed.
    /// It also provides the definitions of events and stubs for the methods to be implemented. 
    /// An event is always triggered when a command is received from the Selvatia Viewer, so clients
    /// don't really have to register to these events.
    /// </remarks>    
    public abstract class ISelvatiaViewerAPI : IDisposable
    {
        #region Methods to be implemented

        /// <summary>
        /// Authenticates the user on the server.
        /// </summary>
        /// <param name="userName">The user name for the user.</param>
        /// <param name="password">The user password.</param>
        /// <param name="institution">The institution the user works for.</param>
        /// <returns>An object representing the user session.</returns>
        public abstract ISessionID Login(string userName, string password, string intitution);
        
        /// <summary>
        /// Authenticates the user using a valid security token.
        /// </summary>
        /// <param name="sUserName">The user name for the user.</param>
        /// <param name="sTokenID">The security token.</param>
        /// <param name="sConfigName">The configuration to connect to.</param>
        /// <param name="sInstitution">The institution the user works for.</param>
        /// <returns>An object representing the user session.</returns>
        public virtual ISessionID Login(string sUserName, string sTokenID, string sConfigName, string sInstitution) 
        {
            // Token login is optional for implementations; the base version always throws
            // ET_METHODNOTIMPL, so a caller must be ready to fall back to the password Login.
            throw new IIVAPIException(ErrorType.ET_METHODNOTIMPL, "Login method using token authentication not implemented");
        }
        
        /// <summary>
        /// Logs the session out from the server. This is an optional call, the session is implicitly logged out when closed.
        /// </summary>
        /// <param name="session">The session to log out.</param>
        public abstract void Logout (ISessionID session);
        
        /// <summary>
        /// Launches the Selvatia Viewer with a single study and a (possibly empty) list of comparison studies.
        /// Any option on the URL will be dropped if needed to specify a comparison (e.g. start in full screen mode).
        /// </summary>
        /// <param name="study">The study to view.</param>
        /// <param name="comparison_list">The comparison studies.</param>
        /// <param name="in_focus">If true the Selvatia Viewer will be activated.</param>
        /// <param name="on_right">If true the Selvatia Viewer will be opened on the second monitor (if available).</param>
        /// <returns>An object that identifies the context.</returns>
        public abstract IContextID OpenStudyContext (ISessionID session, StudyID study, StudyIDPresentation [] comparison_list, bool in_focus, bool on_right);
        public abstract IContextID OpenStudyContextEx (ISessionID session, StudyID study, StudyIDPresentation[] comparison_list, bool in_focus, bool on_right, int languageID);
        /// <summary>
        /// Overloads with a body are optional, while the abstract ones are required. Calling an
        /// overload that is not overridden always throws ET_METHODNOTIMPL rather than falling back
        /// to another overload.
        /// </summary>
        public virtual IContextID OpenStudyContextEx (ISessionID session, StudyID study, StudyIDPresentation[] comparison_list, bool in_focus, bool on_right, int languageID, bool on_cdp) 
        {
            throw new IIVAPIException(ErrorType.ET_METHODNOTIMPL, "OpenStudyContextEx method not implemented");
        }
        /// <summary>
        /// The parameter-list overload is abstract, so every implementation has to support it,
        /// unlike the on_cdp overload above.
        /// </summary>
        public abstract IContextID OpenStudyContextEx(ISessionID session, StudyID study, StudyIDPresentation[] comparison_list, List<KeyValuePair<string, string>> parameters);

        /// <summary>
        /// Like the other optional members, the base LaunchViewer always throws ET_METHODNOTIMPL
        /// unless a derived class overrides it.
        /// </summary>
        public virtual IContextID LaunchViewer(ISessionID session, List<KeyValuePair<string, string>> instanceParameters)
        {
            throw new IIVAPIException(ErrorType.ET_METHODNOTIMPL, "LaunchViewer method not implemented");
        }

        public virtual IContextID LaunchViewer(ISessionID session)
        {
            throw new IIVAPIException(ErrorType.ET_METHODNOTIMPL, "LaunchViewer method not implemented");
        }

        /// <summary>
        /// Closes all the Selvatia Viewer windows and applications.
        /// If this process is the parent process or the only window open on the client, the application will close
        /// </summary>
        public abstract void CloseAllViewers ();
        
        /// <summary>
        /// Closes a study context in the Selvatia Viewer.
        /// </summary>
        /// <param name="session">The session object used to open the context. This may belong to a different login.</param>
        /// <param name="context">The context the client wants to close.</param>
        /// <param name="list">A list of action the Selvatia Viewer can perform on close.</param>
        /// <param name="asDone">Mark the study as done instead of reviewed when closing the study.</param>
        public abstract void CloseStudyContext (ISessionID session, IContextID context, SaveActionList list, bool asDone);
        
        /// <summary>
        /// Brings a study context to focus in Selvatia Viewer.
        /// </summary>
        /// <param name="context">The context the client wants to brings on front.</param>
        /// <param name="session">session object</param>
        public abstract void StudyContextInFocus (IContextID context, ISessionID session);

        /// <summary>
        /// Swaps the panes (primary and comparison studies) in a study context.
        /// </summary>
        /// <param name="context">The context to be swapped.</param>
        public abstract void SwapPanes (IContextID context);

        /// <summary>
        /// Gets the list of prior studies for a given study.
        /// </summary>
        /// <param name="session">The session object within which the request is process.</param>
        /// <param name="study">The primary study.</param>
        /// <returns></returns>
        public abstract IStudyList GetPriorList (ISessionID session, StudyID study);
        
        /// <summary>
        /// Displays a different set of studies in a study context.
        /// </summary>
        /// <param name="session">The session used to open the context.</param>
        /// <param name="context">The context where the studies need to be loaded.</param>
        /// <param name="sl">The studies to load.</param>
        /// <param name="on_right">If true the studies will be displayed in right position.</param>
        public abstract void DisplayStudy (ISessionID session, IContextID context, StudyIDPresentation [] sl, bool on_right);
        
        /// <summary>
        /// Adds one or more comparisons to a study context already loaded in memory.
        /// This is compatible with the current SelvatiaViewer library.
        /// </summary>
        /// <param name="sessionId">The session handle used by the API to loggin on the server.</param>
        /// <param name="context">Handle to the Selvatia Viewer Context to which the comparisons are added.</param>
        /// <param name="comparisons">A list of comparison studies</param>
        public abstract void AddComparison (ISessionID sessionId, IContextID context, StudyIDPresentation[] comparisons);
        
        /// <summary>
        /// Marks a study as reviewed or as dictated.
        /// </summary>
        /// <param name="session">The session to use to connect to the server.</param>
        /// <param name="study">The study to mark.</param>
        /// <param name="mark">The study state or action to perform.</param>
        public abstract void MarkStudy (ISessionID session, StudyID study, EMarkStudyID mark);

        /// <summary>
        /// Changes the IP address from where the Selvatia Viewer takes its configurations data.
        /// These configurations are vendor specific (i.e. they do depend on the vendor signature of the executable)
        /// </summary>
        /// <param name="new_ip">The new ip address for the configurations server.</param>
        public abstract void change_server_ip (string new_ip);

        /// <summary>
        /// The base version always throws and never returns a bool, so the return value only has
        /// meaning in a derived class.
        /// </summary>
        public virtual bool RemoveParameter(string ParameterName)
        {
            throw new IIVAPIException(ErrorType.ET_METHODNOTIMPL, "RemoveParameter method not implemented");
        }

        /// <summary>
        /// Sets a customizable API parameter which gets sent to the Server. This parameter is meant for customization.
        /// </summary>
        /// <param name="ParameterName">The parameter name.</param>
        /// <param name="ParamaterValue">The parameter value.</param>
        public abstract void SetParameter(string ParameterName, string ParamaterValue);

        /// <summary>
        /// Gets the value of a customizable API parameter.
        /// </summary>
        /// <param name="ParameterName">The parameter name.</param>
        /// <returns>The parameter value.</returns>
        public abstract string GetParameter(string ParameterName);

        /// <summary>
        /// Sends an acknowledgement to a report already received.
        /// </summary>
        /// <param name="context">The context in which the report was received.</param>
        /// <param name="flag">True/false - flag each time you call this method.</param>
        /// <param name="sTransactionID">Optional TransactionID sent when waiting for a report file acknowledgment.</param>
        public abstract void AcknowledgeReport(IContextID context, bool flag, string sTransactionID);

        /// <summary>
        /// Sends an acknowledgement to a reports already received.
        /// </summary>
        /// <param name="context">The context in which the report was received.</param>
        /// <param name="flag">True/false - flag each time you call this method.</param>
        public abstract void AcknowledgeReport(IContextID context, bool flag);

        /// <summary>
        /// Change the UI state(activate/minimize) of the viewer 
        /// </summary>
        /// <param name="session">the session object used to open the context</param>
        /// <param name="context">the context the client would like to change state</param>
        /// <param name="flag">flag(Activate/Minimize) to change the state</param>
        public abstract void ChangeStudyUIState(ISessionID session, IContextID context, UIFlags flag);

        /// <summary>
        /// CD import functionality
        /// </summary>
        public virtual void CDImport() 
        {
        }

        /// <summary>
        /// Dicom File Import functionality
        /// </summary>
        public virtual void DicomImport() 
        {
        }

        /// <summary>
        /// Because the base Dispose throws, a using block around an implementation that does not
        /// override it throws IIVAPIException when the block ends.
        /// </summary>
        public virtual void Dispose()
        {
            throw new IIVAPIException(ErrorType.ET_METHODNOTIMPL, "Dispose method not implemented");
        }

        #endregion
        #region Events

        /// <summary>
        /// Defines a delegate for an event that fires when a context gets focus. 
        /// OnFocus can be called when a window gets focus (this happens even if the focus is regained).
        /// </summary>
        public event OnWindowMessage OnFocus; 
        /// <summary>
        /// Defines a delegate for an event that fires when a context is loaded into memory. 
        /// OnStarted is called when a the application finishes loading a context.
        /// </summary>
        public event OnWindowCommand OnStarted; // OnStarted received when whole Viewer is loaded.
         /// <summary>
        /// Defines a delegate for an event that fires when a context is closed. 
        /// The set of studies display in the Viewer does not need to match with those used in the 
        /// opening call. 
        /// In particular the viewer window cannot close when in edit mode for an annotation.
        /// When this happens, the viewer reports hand parameter has zero value, so that the client
        /// application is unaware of the reason for the event. This can happen only in a key image 
        /// selection scenario.
        /// </summary>
       public event OnWindowMessage OnClose; 
        /// <summary>
        /// Defines a delegate for an event called when a new context is registered.
        /// Some applications send messages to the SelvatiaViewer immediately after starting the viewer.
        /// If they are sent even before viewer is registered, OnRegistered gets called, which is an ideal
        /// place to send the message to the viewer.
        /// </summary>
        public event OnWindowCommand OnRegistered; 
        /// <summary>
        /// Defines a delegate for an event that arises on message commands.
        /// </summary>
       public event OnWindowMessage OnMessage; 
        /// <summary>
        /// Notification of a file mapped from the viewer
        /// </summary>
        public event OnWindowMessage OnReceivedMappedFile;

        /// <summary>
        /// Notification of a error from the viewer.
        /// </summary>
        public event OnWindowMessage OnNotifyError;

        /// <summary>
        /// Notification of a report file generation
        /// </summary>
        public event OnWindowMessageReportFile OnReceivedReportFile;

        /// <summary>
        /// Notification of a report file generation and inclusion of TransactionID
        /// </summary>
        public event OnWindowMessageReportFileV1 OnReceivedReportFileV1;

        /// <summary>
        /// Called when the OnFocus event is fired, to perform derived class specific handling
        /// </summary>
        protected virtual void HandleOnFocus (IContextID context, IntPtr WParam)
        {
            // The null check is needed because raising an event with no subscribers would throw
            // NullReferenceException. With no handler attached, the notification is simply
            // dropped.
            if (OnFocus != null) OnFocus (context, WParam);
        }

        /// <summary>
        /// Called when the OnStarted event is fired, to perform derived class specific handling
        /// </summary>
        protected virtual void HandleOnStarted (IContextID context)
        {
            if (OnStarted != null) OnStarted (context);
        }

        /// <summary>
        /// Called when the OnClose event is fired, to perform derived class specific handling
        /// </summary>
        protected virtual void HandleOnClose (IContextID context, IntPtr WParam)
        {
            if (OnClose != null) OnClose (context, WParam);
        }

        /// <summary>
        /// Called when the OnRegistered event is fired, to perform derived class specific handling
        /// </summary>
        protected virtual void HandleOnRegistered (IContextID context)
        {
            if (OnRegistered != null) OnRegistered (context);
        }

        /// <summary>
        /// Called when the OnMessage event is fired, to perform derived class specific handling
        /// </summary>
        protected virtual void HandleOnMessage (IContextID context, IntPtr WParam)
        {
            if (OnMessage != null) OnMessage (context, WParam);
        }

        /// <summary>
        /// Mapped-file notifications are forwarded with the raw WParam, so it is up to the handler
        /// to interpret the pointer.
        /// </summary>
        protected virtual void HandleOnReceivedMappedFile (IContextID context, IntPtr WParam)
        {
            if (OnReceivedMappedFile != null) OnReceivedMappedFile (context, WParam);
        }

        protected virtual void HandleOnReceivedReportFile (IContextID context, string file_paths, string sTransactionID)
        {
            // The V1 event, which carries the transaction ID, fires before the older two-argument
            // event. A subscriber to both gets two calls for each report, and an exception thrown
            // in the first handler stops the second from firing.
            if (OnReceivedReportFileV1 != null) OnReceivedReportFileV1 (context, file_paths, sTransactionID);
            if (OnReceivedReportFile != null) OnReceivedReportFile (context, file_paths);
            
        }

        /// <summary>
        /// The error notification passes LParam, not WParam like the other message events, although
        /// the delegate parameter is named WParam.
        /// </summary>
        protected virtual void HandleOnNotifyError (IContextID context, IntPtr LParam)
        {
            if (OnNotifyError != null) OnNotifyError (context, LParam);
        }
        #endregion
    }

    #endregion
    #region SelvatiaViewerAPI Exception class and associated enumeration

    /// <summary>
    /// The type of error
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Exception thrown when no specific information is available.
        /// </summary>
        ET_UNKNOWN,
        /// <summary> 
        /// Exception thrown in reply to Login() if provided password cannot be authenticated for given user.
        /// </summary>
        ET_USERNOTFOUND,
        /// <summary> 
        /// Exception thrown in case of connection problems to the authentication server 
        /// </summary>
        ET_NOSERVERAVAILABLE,
        /// <summary> 
        /// Exception thrown if API fails to properly (de-)serializeXML data
        /// </summary>
        ET_RESPONSEERROR, 
        /// <summary> 
        /// Exception thrown in response to a call with session object that the server claims not initialized
        /// </summary>
        ET_SESSIONNOTVALID,
        /// <summary> 
        /// Exception thrown when the system was unable to create the viwer process.
        /// </summary>
        ET_CANNOTOPENPROCESS,
        /// <summary>
        /// Exception thrown when attempting to access a Process that has been assigned but not yet exited.
        /// </summary>
        ET_PROCESSREADONLY,
        /// <summary>
        /// Exception thrown when attempting to access a null process
        /// </summary>
        ET_PROCESSISNULL,
        /// <summary>
        /// Exception thrown when the priors list cannot be resolved.
        /// </summary>
        ET_PRIORLISTPARSE,
        /// <summary>
        /// Exception thrown when the server return a empty priors list.
        /// </summary>
        ET_PRIORLISTEMPTY,
        /// <summary>
        /// Exception thrown when it is not possible to receive/open mapped file.
        /// </summary>
        ET_FILEMAPINGERROR,
        /// <summary>
        /// Exception thrown when the parameters of a call are in error.
        /// </summary>
        ET_ERROR_IN_PARAMETERS,
        /// <summary>
        /// Exception thrown when the study was not found on the network.
        /// </summary>
        ET_STUDY_NOT_FOUND,
        /// <summary>
        /// Exception thrown when the method is not implemented.
        /// </summary>
        ET_METHODNOTIMPL,
        /// <summary>
        /// Exception thrown when CD import functionality is not available for this application.
        /// </summary>
        ET_CDIMPORT_NOT_FOUND,
        /// <summary>
        /// Exception thrown when DICOM File Import functionality is not available for this application.
        /// </summary>
        ET_DICOM_IMPORT_NOT_FOUND
     }

    /// <summary>
    /// The return of methods is never null, the null value
    /// is identified by an exception in which the errortype
    /// is validated and defines the exception
    /// </summary>
    public class IIVAPIException : Exception
    {
        /// <summary>
        /// Set only by the constructors and exposed read-only through Type; callers branch on this
        /// value rather than on the message text.
        /// </summary>
        private ErrorType m_eType;

        public ErrorType Type
        {
            get
            {
                return m_eType;
            }
        }

        /// <summary>
        /// The override only returns base.Message, so the text is whatever was passed to the
        /// constructor.
        /// </summary>
        public override string Message
        {
            get
            {
                return base.Message;
            }
        }

        /// <summary>
        /// Without arguments the kind is ET_UNKNOWN and the message is the default Exception text.
        /// </summary>
        public IIVAPIException()
        {
            m_eType = ErrorType.ET_UNKNOWN;
        }

        public IIVAPIException (ErrorType errorType, string message) : base (message)
        {
            m_eType = errorType;
        }

        public IIVAPIException (ErrorType errorType, string message, Exception innerException) : base (message, innerException)
        {
            m_eType = errorType;
        }
    }

    #endregion
    #region Manage Language IDs

    /// <summary>
    /// Language management class
    /// </summary>
    public class languageInfo
    {
        static public int getLangIDByName(string langName)
        {
            // string.Compare with two arguments is culture-sensitive and case-sensitive, so
            // "english" does not match "English" and falls to the default. A null name matches
            // nothing and also returns 9.
            if ( 0 == string.Compare(langName, "Chinese (Simplified)") )
            {
                return 4;
            }
            else if ( 0 == string.Compare(langName, "German"))
            {
                return 7;
            }
            else if ( 0 == string.Compare(langName, "English"))
            {
                return 9;
            }
            else if ( 0 == string.Compare(langName, "Spanish"))
            {
                return 10;
            }
            else if ( 0 == string.Compare(langName, "French"))
            {
                return 12;
            }
            else if ( 0 == string.Compare(langName, "Hebrew"))
            {
                return 13;
            }
            else if ( 0 == string.Compare(langName, "Italian"))
            {
                return 16;
            }
            else if ( 0 == string.Compare(langName, "Japanese"))
            {
                return 17;
            }
            else if ( 0 == string.Compare(langName, "Korean"))
            {
                return 18;
            }
            else if ( 0 == string.Compare(langName, "Portuguese"))
            {
                return 22;
            }
            else if ( 0 == string.Compare(langName, "Esperanto"))
            {
                // Unlike the other codes, this one is not a small sequential number; it is kept
                // exactly as the viewer expects.
                return 512;
            }
            else if ( 0 == string.Compare(langName, "Portuguese (Brazil)"))
            {
                return 1046;
            }
            else 
            {
                // if nothing found thue default return english
                return 9;
            }
        }

        /// <summary>
        /// Lists the same names that getLangIDByName recognises, in the same order; a name added to
        /// one of them needs to be added to the other.
        /// </summary>
        public static string [] langNameList =
        {
            "Chinese (Simplified)",
            "German",
            "English",
            "Spanish",
            "French",
            "Hebrew",
            "Italian",
            "Japanese",
            "Korean",
            "Portuguese",
            "Esperanto",
            "Portuguese (Brazil)"
        };
    };

    #endregion
    #region Viewer general exit options

    /// <summary>
    /// Some of the save options are exclusive or depend on other.
    /// </summary>
    public class SaveActionList
    {
        /// <summary>
        /// Must equal the number of ESaveActionID members, whose values run 0 to 11 and are used
        /// directly as array indexes and bit positions. A new action needs both this count and
        /// ToText updated, otherwise indexing by the new ID goes past the end of the array.
        /// </summary>
        public const int OPTIONS_COUNT      = 12;
        private SaveAction [] m_SaveActions;

        /// <summary>
        /// Class constructor initializes all of the options to false
        /// </summary>
        public SaveActionList ()
        {
            // A new array of structs already holds false in every slot; clear() only states that
            // starting state explicitly.
            m_SaveActions = new SaveAction [OPTIONS_COUNT];
            clear ();
        }

        public SaveAction this [ESaveActionID index]
        {
            get
            {
                // SaveAction is a struct, so this returns a copy: setting Value on the result does
                // not change the list. EnableAction is the way to change an action.
                return m_SaveActions[(int) index];
            }
        }

        public void EnableAction (ESaveActionID id, bool Value)
        {
            // The element is written in place in the array, which is the only way a change to a
            // struct element is kept. An ID outside 0 to 11 throws IndexOutOfRangeException.
            m_SaveActions[(int) id].Value = Value;
        }
        
        public int ToFlags ()
        {
            int flags = 0;
            int i = 0;
            int bit = 1;

            // TotalLength equals OPTIONS_COUNT, so exactly twelve bits are produced and the
            // highest possible result is 4095; the int range is never approached.
            while (i < TotalLength)
            {
                // Action i is packed into bit 2^i, so the ESaveActionID numbers double as bit
                // positions. For example, with MARK_STUDY_AS_REVIEWED (3) and
                // FINISH_UP_IN_THE_BACKGROUND (8) enabled, the result is 8 + 256 = 264.
                flags |= m_SaveActions[i].Value ? bit : 0;
                ++i; 
                bit *= 2;
            }

            return flags;
        }

        public void FromFlags (int flags)
        {
            // Every slot is overwritten by the loop below anyway, so after this call the state
            // depends only on the flags passed in and not on earlier calls.
            this.clear ();
            for (int i = 0 ; i < OPTIONS_COUNT ; i++ )
            {
                // Bit i of flags sets action i, the inverse of ToFlags; any bit at position 12 or
                // higher is ignored, so only the low twelve bits matter. For example, flags 0x0011
                // enables SAVE_PRESENTATION_STATE (bit 0) and SAVE_KEY_IMAGES (bit 4).
                m_SaveActions [i].Value = ((flags & (1 << i)) == 0) ? false : true;
            }
        }

        public static int TotalLength
        {
            get 
            { 
                return OPTIONS_COUNT; 
            }
        }

        /// <summary>
        /// converts the current object into a textual form used by other methods.
        /// </summary>
        /// <returns>text string of the option</returns>
        public string ToText ()
        {
            // Each enabled action adds its tag followed by a tab, so a non-empty result always
            // ends with a tab, and an empty string means no action is enabled. Tags appear in ID
            // order, not in the order they were enabled.
            string output = "";

            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_SAVE_PRESENTATION_STATE].Value) output += "<Save presentation state>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_SAVE_WINDOWS_POSITION].Value) output += "<Save windows positions>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_MARK_STUDY_AS_DICTATED].Value) output += "<Mark as dictated>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_MARK_STUDY_AS_REVIEWED].Value) output += "<Mark as reviewed>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_SAVE_KEY_IMAGES].Value) output += "<Save key images>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_SAVE_CREATED_SERIES].Value) output += "<Save created series>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_PRINT_KEY_IMAGES].Value) output += "<Print key images>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_CLOSE_STUDY_AND_EXIT].Value) output += "<Close and exit>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_FINISH_UP_IN_THE_BACKGROUND].Value) output += "<Finish in the background>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_LOAD_PRESENTATION_STATE_IN_STARTUP].Value) output += "<Load presentation state at startup>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_MARK_STUDY_AS_QCED].Value) output += "<Mark as QC'd>\t";
            if (m_SaveActions [(int) ESaveActionID.ID_CLOSE_OPTION_SAVE_AW_3D_OBJECT].Value) output += "<Save AW 3D Object>\t";

            return output;
        }

        /// <summary>
        /// Clears all the options.
        /// </summary>
        private void clear ()
        {
            for (int i = 0 ; i < OPTIONS_COUNT ; i++ )
            {
                m_SaveActions [i].Value = false;
            }
        }
    };

    /// <summary>
    /// A single action flag that can be performed when the viewer closes.
    /// </summary>
    public struct SaveAction
    {
        /// <summary>
        /// Default false, which is the disabled state used by a fresh SaveActionList.
        /// </summary>
        private bool Val;

        public bool Value
        {
            get
            {
                return Val;
            }
            set
            {
                Val = value;
            }
        }
    }

    /// <summary>
    /// Definition of the actions available for the viewer upon closing.
    /// </summary>
    public enum ESaveActionID
    {
        /// <summary>
        /// The source application will take care of managing the presentation state.
        /// </summary>
        ID_CLOSE_OPTION_SAVE_PRESENTATION_STATE    = 0,
        /// <summary>
        /// This has no effect
        /// </summary>
        ID_CLOSE_OPTION_SAVE_WINDOWS_POSITION      = 1,
        /// <summary>
        /// Mark the study as dictated (this action is mutually exclusive with ID_CLOSE_OPTION_MARK_STUDY_AS_REVIEWED)
        /// </summary>
        ID_CLOSE_OPTION_MARK_STUDY_AS_DICTATED     = 2,
        /// <summary>
        /// Mark the study as reviewed (this action is mutually exclusive with ID_CLOSE_OPTION_MARK_STUDY_AS_DICTATED)
        /// </summary>
        ID_CLOSE_OPTION_MARK_STUDY_AS_REVIEWED     = 3,
        /// <summary>
        /// Save the key images in the study. This option is applicable only if the study has already key images. If the study is not
        /// marked as done, then there is no implication.
        /// </summary>
        ID_CLOSE_OPTION_SAVE_KEY_IMAGES            = 4,
        /// <summary>
        /// Save the series created in the study.
        /// </summary>
        ID_CLOSE_OPTION_SAVE_CREATED_SERIES        = 5,
        /// <summary>
        /// Print the key images of the study. This option is applicable only if the study has already key images.
        /// </summary>
        ID_CLOSE_OPTION_PRINT_KEY_IMAGES           = 6,
        /// <summary>
        /// Closes the viewer window sending the last message into the message queue.
        /// </summary>
        ID_CLOSE_OPTION_CLOSE_STUDY_AND_EXIT       = 7,
        /// <summary>
        /// The viewer runs a separate process for uploading the studies to the Archive. After marking a study as reviewed or as dictated the study is "force closed" by sending a WM_CLOSE
        /// message into the window pool and the process is forked, so that the viewer is closed immediately and the selected closing actions are performed separately in another process.
        /// </summary>
        ID_CLOSE_OPTION_FINISH_UP_IN_THE_BACKGROUND= 8,
        /// <summary>
        /// Normally, upon closing a study, the presentation state that is found in the study will be saved e.g. if the source application issues a save presentation state when
        /// closing the study. However, if you want that the presentation state that is already stored in the image set is loaded upon closing you should use this option, ideal if you have a presentation state comming already with the series.
        /// </summary>
        ID_CLOSE_OPTION_LOAD_PRESENTATION_STATE_IN_STARTUP = 9,
        /// <summary>
        /// Mark the study as completed quality control
        /// </summary>
        ID_CLOSE_OPTION_MARK_STUDY_AS_QCED          = 10,
        /// <summary>
        /// Save 3D object generated
        /// </summary>
        ID_CLOSE_OPTION_SAVE_AW_3D_OBJECT           = 11,
    }

    #endregion
    #region Study presentation options

    /// <summary>
    /// Definition of the ways a study can be presented.
    /// </summary>
    public enum EStudyPresentation
    {
        /// <summary>
        /// The numeric values are fixed explicitly, so reordering the members keeps the same codes.
        /// </summary>
        ID_PRESENT_WHOLE           = 0,
        ID_PRESENT_PRINT_PAGE_ONLY = 1,
        ID_PRESENT_IMAGES_ONLY     = 2
    }

    #endregion
    #region Mark study pattern

    /// <summary>
    /// Definition of the ways a study can be marked on the server
    /// </summary>
    public enum EMarkStudyID
    {
        /// <summary>
        /// The codes are fixed explicitly; marking and unmarking are separate values, not a flag
        /// combined with a direction.
        /// </summary>
        ID_MARK_STUDY_AS_DICTATED   = 0,
        ID_MARK_STUDY_AS_REVIEWED   = 1,
        ID_UNMARK_STUDY_AS_DICTATED = 2,
        ID_UNMARK_STUDY_AS_REVIEWED = 3
    }

    #endregion
    #region Context object

    /// <summary>
    /// Context identifier, this object is returned upon opening a study and is later used to specify the study context.
    /// </summary>
    public interface IContextID
    {
        /// <summary>
        /// Gives out the (child) process that handles the context, null if no process is running
        /// </summary>
        Process ContextProcess {get;}

        /// <summary>
        /// Gives out the identifier of the study shown in the context.
        /// </summary>
        StudyID StudyIdentifier {get;}

        /// <summary>
        /// brings the window context to the front
        /// </summary>
        void Focus ();

        /// <summary>
        /// The client can close the context if not already closed, send is self defined message or 
        /// specify what to do to which study.
        /// </summary>
        /// <param name="list">The list of the actions to do upon close.</param>
        /// <param name="asDone">Mark the study as done instead of reviewed when closing the study.</param>
        void Close (SaveActionList list, bool asDone);

        /// <summary>
        /// Swaps the panes (primary and comparison) in a study context.
        /// </summary>
        void SwapPanes ();

        /// <summary>
        /// Unlike Focus, Minimize and the AcknowledgeReport overloads have no documented contract
        /// here; what they do is left to the implementation.
        /// </summary>
        void Minimize ();

        void AcknowledgeReport (bool flag);

        void AcknowledgeReport (bool flag, string sTransactionID);

        /// <summary>
        /// Defines a delegate for an event that fires when a context gets focus. 
        /// OnFocus can be called when a window gets focus (this happens even if the focus is regained).
        /// </summary>
        event OnWindowMessage OnFocus; 

        /// <summary>
        /// Defines a delegate for an event that fires when a context is loaded into memory. 
        /// OnStarted is called when a the application finishes loading a context.
        /// </summary>
        event OnWindowCommand OnStarted; // OnStarted received when whole Viewer is loaded.

        /// <summary>
        /// Defines a delegate for an event that fires when a context is closed. 
        /// The set of studies display in the Viewer does not need to match with those used in the 
        /// opening call. 
        /// In particular the viewer window cannot close when in edit mode for an annotation.
        /// When this happens, the viewer reports hand parameter has zero value, so that the client
        /// application is unaware of the reason for the event. This can happen only in a key image 
        /// selection scenario.
        /// </summary>
        event OnWindowMessage OnClose; 
        
        /// <summary>
        /// Defines a delegate for an event called when a new context is registered.
        /// Some applications send messages to the SelvatiaViewer immediately after starting the viewer.
        /// If they are sent even before viewer is registered, OnRegistered gets called, which is an ideal
        /// place to send the message to the viewer.
        /// </summary>
        event OnWindowCommand OnRegistered; 
        
        /// <summary>
        /// Defines a delegate for an event that arises on message commands.
        /// </summary>
        event OnWindowMessage OnMessage;
    };

    #endregion
    #region Session object

    /// <summary>
    /// Session identifier, this object is returned by a login procedure and is used in all subsequent calls.
    /// </summary>
    public interface ISessionID
    { 
        /// <summary>
        /// Gets the session ID, literal encoding.
        /// </summary>
        string ID	{get;}   

        /// <summary>
        /// Gets the modified session as a string, so that it can be transmitted accross applications.
        /// </summary>
        string ExID {get;}

        /// <summary>
        /// Determines whether a session object is valid.
        /// </summary>
        bool Valid ();

        /// <summary>
        /// Gets the modified session as a string, so that it can be transmitted accross applications.
        /// </summary>
        string SessionEx();
    };

    #endregion
    #region Study identifiers

    /// <summary>
    /// Different types of identification codes
    /// </summary>
    public enum EStudyType
    {
        /// <summary>
        /// No explicit values are given, so the codes follow declaration order (0, 1, 2); inserting
        /// a member shifts the codes of those after it.
        /// </summary>
        AccessionNumber,
        StudyID,
        StudyInstanceUID
    }

    /// <summary>
    /// A Study identifier, new type of study ID identification based on 3 possible identification scheme.
    /// </summary>
    public struct StudyID
    {
        /// <summary>
        /// The meaning of ID depends on Type. As a struct with public fields, the default instance
        /// has a null ID and Type AccessionNumber.
        /// </summary>
        public string ID;
        public EStudyType Type;
    }

    /// <summary>
    /// A structure joining a study identifier and it's presentation as one instance
    /// </summary>
    public struct StudyIDPresentation
    {
        /// <summary>
        /// A default instance has a null study ID and Presentation ID_PRESENT_WHOLE, since that
        /// member has the value 0.
        /// </summary>
        public StudyID id;
        public EStudyPresentation Presentation; // presentation of the specific study
    }

    #endregion
    #region Windows delegates

    /// <summary>
    /// Defines the generic callback function pointer for events fired on message commands.
    /// </summary>
    public delegate void OnWindowMessage (IContextID context, IntPtr WParam);
    /// <summary>
    /// Defines a simple callback function  pointer for some messages
    /// </summary>
    public delegate void OnWindowCommand (IContextID context);
    /// <summary>
    /// Defined a callback function pointer for notify of file(s) report generation
    /// </summary>
    public delegate void OnWindowMessageReportFile (IContextID context, string file_paths);
    /// <summary>
    /// Defined a callback function pointer for notify of file(s) report generation
    /// </summary>
    public delegate void OnWindowMessageReportFileV1 (IContextID context, string file_paths, string sTransactionID);

    #endregion

    #region StudyList interface

    /// <summary>
    /// A study information container (AW "Study")
    /// </summary>
    public interface IStudyInfo
    {
        /// <summary>
        /// Two indexers are available, by position and by key; how a missing key is reported
        /// depends on the implementation.
        /// </summary>
        Param this[int index]
        {
            get;
        }

        Param this[string key]
        {
            get;
        }

        void AddParam (Param p);
        void RemoveParam (Param p);
    }

    /// <summary>
    /// A study list (AW "Series")
    /// </summary>
    public interface IStudyList : IList
    {
        /// <summary>
        /// This hides the object indexer of IList with a typed one; accessing the list through
        /// IList returns object.
        /// </summary>
        IStudyInfo this [int index]
        {
            get;
        }

        IStudyInfo AddStudy ();
        void RemoveStudy (IStudyInfo si);
    }

    #endregion

    #region Factory interface

    /// <summary>
    /// An interface for factory generation style access to the API.
    /// </summary>
    public interface IFactory
    {
        /// <summary>
        /// Connects to the Selvatia Viewer running on the given server.
        /// </summary>
        /// <param name="server">The IP address of the Selvatia Viewer server.</param>
        /// <param name="executable">Should be always equal to NULL.</param>
        /// <returns>A base class for all API classes.</returns>
        ISelvatiaViewerAPI CreateSelvatiaViewerAPI (string server, string executable);
    };
    #endregion

    /// <summary>
    /// Error codes that are bubbled up (WParam)
    /// </summary>
    public enum ESelvatiaViewerErrorCode
    {
        /// <summary>
        /// No particular error. 
        /// </summary>
        ID_VIEWER_ERROR_NONE		  = 0,
        /// <summary>
        /// A generic error occurred. This is normally accompanied by a message string.
        /// </summary>
        ID_VIEWER_ERROR_UNKNOWN		  = 1,
        /// <summary>
        /// The viewer has been forced to close (probably due to an internal error situation) and therefore cannot be closed again.
        /// </summary>
        ID_VIEWER_ERROR_CANNOT_CLOSE  = 2,
        /// <summary>
        /// The study has been closed on the server, hence no more study data is available. Study not found or invalid study id transmitted to the viewer
        /// </summary>
        ID_VIEWER_ERROR_STUDY_NOT_FOUND  = 3,
        /// <summary>
        /// An error occured in the software and communication is impossible.
        /// </summary>
        ID_VIEWER_ERROR_SERVER_NOT_AVAILABLE  = 4,        
        /// <summary>
        /// Viewer failed to find study or a connection was terminated.
        /// </summary>
        ID_VIEWER_ERROR_SESSION_NOT_FOUND  = 5,
        /// <summary>
        /// Viewer failed session must be renewed.
        /// </summary>
        ID_VIEWER_ERROR_SESSION_EXPIRED  = 6,
    };

    /// <summary>
    /// Constants used to specify the action of changing the viewer UI state
    /// when ChangeStudyUIState is invoked
    /// </summary>
    public enum UIFlags
    {
        /// <summary>
        /// 0 means activate, so a default UIFlags value activates the viewer rather than minimizing
        /// it.
        /// </summary>
        ID_UI_Activate = 0,
        ID_UI_Minimize = 1,
    }

    /// <summary>
    /// Assorted performance monitoring
    /// </summary>
    public enum PerfDataUpdateType
    {
        /// <summary>
        /// Explicit values keep the codes stable if members are reordered.
        /// </summary>
        START_TIME = 0,
        END_TIME = 1,
        CALLBACKTIME = 2,
    }

    /// <summary>
    /// Definition of the parameters of the call to be used when invoking a custom method.
    /// </summary>
    public class Param
    {
        /// <summary>
        /// val is untyped, so the receiver has to cast it according to name; both fields start out
        /// null.
        /// </summary>
        public object val;
        public string name;

        public Param()
        {

        }
    }

}

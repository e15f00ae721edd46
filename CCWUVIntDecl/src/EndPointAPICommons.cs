using System.Security.Permissions;


namespace CCWUVIntDecl
{
    // Deploy mode
    public enum EClientMode
    {
        ID_Matterhorn = 1,
        ID_Andromeda = 2,
        ID_Medora = 3,
        /// <summary>
        /// Sentinel after the last mode, not a mode itself.
        /// </summary>
        ID_MAX,
    };


    // study opening mode
    public enum StudyOpenMode
    {
        /// <summary>
        /// Values start at 0 and the rest follow in order, so reordering changes the numbers.
        /// </summary>
        MODE_ACC = 0,
        MODE_NCD,
        MODE_STDUID,
    };

    public delegate void OnMultiStudiesNotification(StudyPatientEventArgs eventArgs);

    public enum ESearchOnPACS
    {
        NoSearch = 0,
        SearchByStudyID = 1,
        SearchByPatientID = 2,
    };

    public enum PatientFolderSettings
    {
        /// <summary>
        /// Default value 0 is NEVER.
        /// </summary>
        NEVER,
        OnViewer,
        OnClient
    }

    public enum UserInterfaceScheme
    {
        LightsOn = 0,
        LightsOff
    };

    public enum ErrorType
    {
        ET_UNKNOWN,	            //! Unknown error occurred.
        ET_USERNOTFOUND,	    //! Attempt to login as non-existing user.
        ET_NOSERVERAVAILABLE,   //! No DEFAULT server found.
        ET_RESPONSEERROR,       //! Response error. 
        ET_SESSIONNOTVALID,     //! Current session is invalid.
        ET_PROCESSISNULL,       //! Interviewer process is not initialized.
        ET_PRIORLISTPARSE,      //! Failed to parse prior list XML from server.
        ET_PRIORLISTEMPTY,      //! Prior list is empty.
        ET_FILEMAPINGERROR,	    //! Failed to map view to output buffer.
        ET_ERROR_IN_PARAMETERS, //! Parameters passed to method are incorrect
        ET_STUDY_NOT_FOUND,		//! Searching for study, which doesn't exist.
        ET_METHODNOTIMPL,		//! Method called is not implemented.
        ET_NULL_PTR,
        ET_DEPLOYMENT_FAILED,   //! Generated when deployment failed
        ET_NON_ADMIN_USER,      //! Generated when access is denied because only administrator has access.
        ET_EXCEPTION_CAUGHT,    //! Generated when error in code was caught by exception handler.
        ET_INCORRECT_SEARCH_TYPE,
        ET_VIEWER_INSTANCE_NULL,
        ET_VIEWER_NOT_CLOSED,
        ET_VIEWER_COMMUNICATION_ERROR,
        ET_PROTOCOL_ERROR,
        /// <summary>
        /// ET_NONE is last, so it is not the default value 0; ET_UNKNOWN is.
        /// </summary>
        ET_NONE,
    }

    // Language Identifiers
    // from \Program Files\Microsoft SDKs\Windows\v6.0\include\WinNT.h
    public enum LanguageID
    {
        Chinese_Simplified = 0x04,
        German = 0x07,
        English = 0x09,
        Spanish = 0x0A,
        French = 0x0C,
        Hebrew = 0x0D,
        Italian = 0x10,
        Japanese = 0x11,
        Korean = 0x12,
        Portuguese = 0x16,
        /// <summary>
        /// This is a sub-language bit on its own, not a primary language.
        /// </summary>
        Esperanto = 0x0200,
        /// <summary>
        /// Sets the sub-language bit on the Portuguese primary ID, giving 0x0416.
        /// </summary>
        Portuguese_Brazil = (Portuguese | 0x0400)
    }

}

namespace AlveVia
{
    /// <summary>
    /// Topic, parameter and configuration names shared with the plugin manager and viewer; the
    /// strings must match the other side exactly.
    /// </summary>
    internal static class Constants
    {
        #region Constants
        
        //Topic and Parameter names for communication with the plugin manager
        public const string LS_TOPIC_LOAD = "LOAD";
        /// <summary>
        /// Answer to this topic is awaited for up to LS_TOPIC_SETCONTEXT_RESPONSE_TIMEOUT
        /// milliseconds.
        /// </summary>
        public const string LS_TOPIC_SETCONTEXT = "LS_PLUGIN_SETCONTEXT";
        public const string LS_TOPIC_CTX_CTRL_MESSAGE = "CTX_CTRL_MESSAGE";


        //LS parameters for communication with the plugin manager
        public const string LS_PARAM_OWNERINSTANCE = "OWNERINSTANCE";
        public const string LS_PARAM_MODULENAME = "MODULENAME";
        public const string LS_PARAM_APPNAME = "APPNAME";
        public const string LS_PARAM_CONTEXT_IDENT = "CONTEXT_IDENT";


        // 10 Seconds could be a reasonable time for Context Manager 
        // and Hanging Protocol Viewer to response to LS_TOPIC_LOAD
        public const int LS_TOPIC_LOADCLOSE_RESPONSE_TIMEOUT = 10000;

        // 45 Seconds could be a reasonable time for Context Manager
        // and Hanging Protocol Viewer to response to LS_TOPIC_SETCONTEXT
        public const int LS_TOPIC_SETCONTEXT_RESPONSE_TIMEOUT = 45000;

        /// <summary>
        /// Parameter names sent to the viewer plugin; each string is the key the receiver looks up.
        /// </summary>
        public const string VIEWER_PLUGIN = "ViewerPlugin";
        public const string VIEWER_PLUGIN_PARAM_NOWAITDLG = "NOWAITDLG";
        public const string VIEWER_PLUGIN_PARAM_REQPRIORS = "REQUEST_PRIORS";
        public const string VIEWER_PLUGIN_PARAM_UNFOCUSED = "UNFOCUSED";
        public const string VIEWER_PLUGIN_PARAM_CTXCONTROLLER = "CTXCONTROLLER";
        public const string VIEWER_PLUGIN_PARAM_IWSESSIONTOKEN = "IWSESSIONTOKEN";
        public const string VIEWER_PLUGIN_PARAM_EXAM_IDENT = "EXAM_IDENT";
        public const string VIEWER_PLUGIN_PARAM_SERVERIP = "SERVER";
        public const string VIEWER_PLUGIN_PARAM_LANGUAGE = "LANGUAGE";
        public const string VIEWER_PLUGIN_PARAM_GETRES = "GETRES";
        public const string VIEWER_PLUGIN_PARAM_GETIMG = "GETIMG";
        public const string VIEWER_PLUGIN_PARAM_REQUESTBASE = "REQUESTBASE"; //HTTPBASE
        public const string VIEWER_PLUGIN_PARAM_LOGIN = "LOGIN";
        public const string VIEWER_PLUGIN_PARAM_VIEWERPATH = "VIEWERPATH";
        public const string VIEWER_PLUGIN_PARAM_LIGHTS_ON_OFF = "LIGHTS";
        public const string VIEWER_PLUGIN_PARAM_PATIENTSFOLDER = "PATIENTSFOLDER";
        public const string VIEWER_PLUGIN_PARAM_SECURITY = "SECURITY";
        public const string LS_PARAM_CC_PLUGIN_AVOID_REPLAY = "CC_PLUGIN_AVOID_REPLAY";

        // ContextCrontroller needs to know which context. It is context id
        public const string VIEWER_PLUGIN_PARAM_CURRENT_CONTEXT_INDEX = "CURRENT_CONTEXT_INDEX";   
              
        /// <summary>
        /// Same text as JALRITO_PLUGIN_NAME; changing one without the other makes the two names differ.
        /// </summary>
        public const string CCWUVINT_PLUGIN = "CCWUVIntPlugin";

        //Parameters defined to be received as context.
        public const string CCWUVINT_PATIENTCONTEXT = "CCWUVINTPLUGINCONTEXT";
        public const string PATIENT_LAST_NAME = "PATIENT_LAST_NAME";
        public const string PATIENT_FIRST_NAME = "PATIENT_FIRST_NAME";
        public const string PATIENT_DOB = "PATIENT_DOB";
        public const string PATIENT_MRN = "PATIENT_MRN";
        public const string ACC_NUM = "ACC_NUM";
        public const string STUDY_DATE = "STUDY_DATE";
        public const string STUDY_TIME = "STUDY_TIME";
        public const string STUDY_ID = "STUDY_ID";
        public const string STUDY_INSTID = "STUDY_INSTID";
        public const string MODALITY = "MODALITY";

        public const string JALRITO_TOPIC_EXPORTIMAGETOCVIS = "EXPORTIMAGETOCVIS";
        public const string JALRITO_TOPIC_EXPORTMSRMTTOCVIS = "EXPORTMEASUREMENTTOCVIS";
        public const string JALRITO_OWNER_ID = "OWNER_ID";
        public const string JALRITO_MEASUREMENT_FILE_PATH = "MEASUREMENT_FILE_PATH";
        public const string JALRITO_EXPORTIMAGE_LABEL = "LABEL";
        public const string JALRITO_EXPORTIMAGE_DESCRIPTION = "DESCRIPTION";
        public const string JALRITO_EXPORTIMAGE_TEXT = "TEXT";
        public const string JALRITO_EXPORTIMAGE_PATH = "IMAGE_PATH";
        public const string JALRITO_EXPORTIMAGE_STUDY_UID = "STUDY_UID";
        public const string JALRITO_PLUGIN_NAME = "CCWUVIntPlugin";
        
        //LineShaftPluginManager
        public const string LINESHAFTPLUGINMANAGER = "LineShaftPluginManager";

        //QIDO/WADORS Storages/Servers found on ExamsOut.dic
        public const string STORAGE_SERVER_CONFIG_SECTION = "[Storage ServersConfiguration]";
        /// <summary>
        /// Has no closing bracket; the data source number and "]" follow this prefix in the section
        /// name.
        /// </summary>
        public const string DATA_SOURCE_SECTION = "[DATASOURCE#";
        public const string STORAGE_NUMBER = "Number of Storages";
        public const string HOST_NAME = "HostName";
        public const string CALLED_AE_TITLE = "Called AE Title";
        public const string DICOM_PORT = "Port";

        // General section-name delimiters
        public const char NAME_VALUE_DELIMITER = '=';
        /// <summary>
        /// Section names are enclosed in these brackets, matching STORAGE_SERVER_CONFIG_SECTION.
        /// </summary>
        public const char START_SECTION_NAME_KEY = '[';
        public const char END_SECTION_KEY = ']';
        /// <summary>
        /// Entries are split on "\n" only, so a "\r" from CRLF line endings may stay at the end of
        /// a value.
        /// </summary>
        public const char CONFIG_ENTRY_DELIMITER = '\n';
        
        //Commad line strings
        public const string JALRITO_CMD_LINE = "JALRITO";
        public const string DATEFORMAT_CMD_LINE = "DateFormat";
        public const string TAGLIST_CMD_LINE = "TAGLIST";
        public const string LIGHTS_ON_OFF_CMD_LINE = "lights";
        public const string EXCLUDE_MONITOR_CMD_LINE = "ExcludeMonitor";
        public const string LANGUAGE_CMD_LINE = "language";
        public const string SECURITY_CMD_LINE = "security";

        /// <summary>
        /// Both together give a 30 second session interval when counted in 1000 millisecond ticks.
        /// </summary>
        public const int SESSION_TIMER_INTERVAL_SECONDS = 30;
        public const int SESSION_TIMER_MILLISECONDS = 1000;

        // 20 Seconds could be a reasonable time for LineshaftDotMed to response to JALRITO_TOPIC_SETCONTEXT
        public const int JALRITO_TOPIC_SETCONTEXT_CONTEXT_IDENT_RESPONSE_TIMEOUT= 20000;

        #endregion Constants
    }
}

/*
 * Holds shared names as compile-time strings: message topics, parameter keys and plugin
 * identifiers, plus the worklist window state enum. Because every member is const, each value is
 * copied into the calling assembly at build time, so changing a value here means rebuilding those
 * callers as well.
 */
namespace LineshaftDotMedHelper
{
    /// <summary>
    /// This class was created to separate constants from the WrapperInterface.
    /// Classes that wrap the WrapperInterface do not have to have the enums and constants
    /// that are defined here, they just need to use them
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The members SHOW, MINIMIZE and HIDE spell the same text as the WORKLIST_STATE_* strings,
        /// so ToString() on those members gives a matching value; CLOSE has no string counterpart
        /// in this class.
        /// </summary>
        public enum WorklistState
        {
            SHOW,
            MINIMIZE,
            HIDE,
            CLOSE
        }

        /// <summary>
        /// Field names and values differ here: LS_TOPIC_LOAD holds LS_PLUGIN_LOAD, and string
        /// matching sees only the value. Four topics have a companion whose value appends
        /// _RESPONSE; VIEWER_ERROR has none.
        /// </summary>
        public const string LS_TOPIC_LOAD = "LS_PLUGIN_LOAD";
        public const string LS_TOPIC_LOAD_RESPONSE = "LS_PLUGIN_LOAD_RESPONSE";
        public const string LS_TOPIC_CLOSE = "LS_PLUGIN_CLOSE";
        public const string LS_TOPIC_CLOSE_RESPONSE = "LS_PLUGIN_CLOSE_RESPONSE";
        public const string LS_TOPIC_VIEWER_ERROR = "VIEWER_ERROR";
        public const string LS_TOPIC_CTX_CTRL_MESSAGE = "CTX_CTRL_MESSAGE";
        public const string LS_TOPIC_CTX_CTRL_MESSAGE_RESPONSE = "CTX_CTRL_MESSAGE_RESPONSE";
        public const string LS_PLUGIN_SETCONTEXT_RESPONSE = "LS_PLUGIN_SETCONTEXT_RESPONSE";
        public const string LS_TOPIC_SETCONTEXT = "LS_PLUGIN_SETCONTEXT";

        public const string LS_PARAM_OWNERINSTANCE = "OWNERINSTANCE";
        public const string LS_PARAM_MODULENAME = "MODULENAME";
        public const string LS_PARAM_OWNER_TYPE = "OWNER_TYPE";
        public const string LS_PARAM_MESSAGE_ID = "MESSAGE_ID";
        public const string LS_PARAM_CONTEXT_IDENT = "CONTEXT_IDENT";

        // For cross-check
        public const string LS_PARAM_APPNAME = "APPNAME";
        public const string LS_PARAM_REPORTING_APPPATH = "REPORTING_APPPATH";
        public const string LS_PARAM_NONENCRYPTED_PASSWORD = "NONENCRYPTED_PASSWORD";
        /// <summary>
        /// Under case-sensitive comparison, such as default string equality, this key ("Password")
        /// and PLUGIN_PARAM_PWD ("PASSWORD") are two distinct keys.
        /// </summary>
        public const string PARAM_PASSWORD = "Password";

        public const string LS_PARAM_CC_PLUGIN_CONTEXT = "CC_PLUGIN_CONTEXT";
        public const string LS_PARAM_CACHE_CC_PLUGIN_CONTEXT = "CACHE_CC_PLUGIN_CONTEXT";

        /// <summary>
        /// The value uses mixed case (LineShaftPluginManager), unlike most keys here, so it only
        /// matches when written exactly this way.
        /// </summary>
        public const string LINESHAFTPLUGINMANAGER = "LineShaftPluginManager";

        public const string VIEWER_PLUGIN_PARAM_LANGUAGE = "LANGUAGE";
        public const string VIEWER_PLUGIN_PARAM_REQPRIORS = "REQUEST_PRIORS";
        public const string VIEWER_PLUGIN_PARAM_UNFOCUSED = "UNFOCUSED";
        public const string VIEWER_PLUGIN_PARAM_NOWAITDLG = "NOWAITDLG";
        public const string VIEWER_PLUGIN_PARAM_DEBUG_NEW = "DEBUG_NEW";
        public const string VIEWER_PLUGIN_PARAM_STDCLICKTIME = "STUDY_CLICK_TIME";
        public const string VIEWER_PLUGIN_PARAM_CDP = "CDP";
        public const string VIEWER_PLUGIN_PARAM_ASDONE = "ASDONE";
        public const string VIEWER_PLUGIN_PARAM_DONE_FLAGS = "DONE_FLAGS";
        public const string VIEWER_PLUGIN_PARAM_EXAM_IDENT = "EXAM_IDENT";
        public const string VIEWER_PLUGIN_PARAM_CURR_CTXT = "CURRENT_CONTEXT_INDEX";
        public const string VIEWER_PLUGIN_PARAM_CMDLINE_ARGS = "ADD_COMMAND_LINE";

        public const string VIEWER_PLUGIN = "ViewerPlugin";

        public const string VIEWER_PLUGIN_PARAM_SYNC_PLUGIN_CONTEXT_LIST = "SYNC_PLUGIN_CONTEXT_LIST";
        public const string VIEWER_PLUGIN_PARAM_CHECK_ARCHIVE_STATUS = "CHECK_ARCHIVE_STATUS";

        //Plugin parameters for WorklistPlugin
        public const string WORKLIST_STATE = "STATE";
        /// <summary>
        /// Values for the STATE key; they mirror the WorklistState member names.
        /// </summary>
        public const string WORKLIST_STATE_SHOW = "SHOW";
        public const string WORKLIST_STATE_HIDE = "HIDE";
        public const string WORKLIST_STATE_MINIMIZE = "MINIMIZE";

        public const string WORKLIST_PLUGIN = "WorkListPlugin";
        public const string WORKLIST_PARAM_TITLE = "TITLE";
        public const string WORKLIST_PARAM_MAXVIEWERS = "MAXVIEWERS";

        //Plugin parameters for UV_CONTEXT_PLUGIN
        public const string UV_CONTEXT_PLUGIN = "ViewerContextPlugin";
        /// <summary>
        /// A topic name, not a parameter key, though it sits among the plugin parameters.
        /// </summary>
        public const string UV_CONTEXT_PLUGIN_TOPIC_STUDY_CONTEXT = "ACTIVE_STUDY_CONTEXT";


        //IW receiver plugin parameter
        public const string PLUGIN_PARAM_IWSESSIONTOKEN = "IWSESSIONTOKEN";
        /// <summary>
        /// The keys are the values, not the field names: PLUGIN_PARAM_SERVERIP stores SERVER and
        /// PLUGIN_PARAM_PWD stores PASSWORD.
        /// </summary>
        public const string PLUGIN_PARAM_SERVERIP = "SERVER";
        public const string PLUGIN_PARAM_LOGIN = "LOGIN";
        public const string PLUGIN_PARAM_PWD   = "PASSWORD";
        public const string PLUGIN_PARAM_INST   = "INSTITUTION";
        public const string PLUGIN_PARAM_PAYLOAD = "PAYLOAD";
    }
}

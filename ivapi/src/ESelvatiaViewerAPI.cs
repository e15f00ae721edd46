namespace ivapi
{
    /// <summary>
    /// Thread message and command ids exchanged with the Selvatia Viewer. Every command and
    /// notification travels as the thread message ID_VIEWER_SENDER_OBJECT, with its id in the low
    /// 16 bits of wParam and, for notifications, a parameter in the bits above.
    /// </summary>
    public enum ESelvatiaViewerAPI
    {
        /// <summary>
        /// The thread message itself, in the range WM_APP (0x8000) to 0xBFFF left to applications.
        /// </summary>
        ID_VIEWER_SENDER_OBJECT = 0x8001,

        // Commands to the viewer (wParam); lParam carries the command's argument.
        ID_VIEWER_API_CMD_REGISTER_LISTENER = 1,
        ID_VIEWER_API_CMD_FOCUS_VIEWER = 2,
        ID_VIEWER_API_CMD_CLOSE = 3,
        ID_VIEWER_API_CMD_CLOSEALLSTUDIES = 4,
        ID_VIEWER_API_CMD_SWAP_PANE = 5,
        ID_VIEWER_API_CMD_MINIMIZE = 6,
        ID_VIEWER_API_CMD_DIS_ON_LEFT_FROM_LIB = 7,
        ID_VIEWER_API_CMD_DIS_ON_RIGHT_FROM_LIB = 8,
        ID_VIEWER_API_CMD_ADD_COMPARISON = 9,
        ID_VIEWER_API_CMD_ACKNOWLEDGE_REPORT = 10,

        // Notifications from the viewer (low 16 bits of wParam).
        ID_IVAPI_MSG_VIEWER_READY = 16,
        ID_IVAPI_MSG_VIEWER_CLOSING = 17,
        ID_IVAPI_MSG_IVAPI_FOCUS = 18,
        ID_IVAPI_MSG_RECEIVED_MAPPED_FILE = 19,
        ID_IVAPI_MSG_RECEIVED_REPORT_FILE = 20,
        ID_IVAPI_MSG_NOTIFY_ERROR = 21
    }
}

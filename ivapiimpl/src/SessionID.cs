namespace ivapiimpl
{
    /// <summary>
    /// The session a login returns: the server's session id and exam id.
    /// </summary>
    internal class SessionID : ivapi.ISessionID
    {
        public string ID { get; set; }
        public string ExID { get; set; }

        public SessionID()
        {
            ID = string.Empty;
            ExID = string.Empty;
        }

        public bool Valid()
        {
            return (ID != string.Empty && ExID != string.Empty);
        }

        /// <summary>
        /// The session part of a servlet URL, e.g. ";jsessionid=A1?exid=7&amp;"; the trailing "&amp;" lets
        /// the caller append the command's arguments.
        /// </summary>
        public string SessionEx()
        {
            return ";jsessionid=" + ID + "?exid=" + ExID + "&";
        }
    }
}

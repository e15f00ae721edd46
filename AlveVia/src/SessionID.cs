namespace AlveVia
{
    using CCWUVIntDecl;

    /// <summary>
    /// This class defines the common structure for a session ID object
    /// Either used for Jsession or PrevCCExam
    /// </summary>
    internal class SessionID : ISessionID
    {
        #region Private Members
        /// <summary>
        /// Both fields start as empty strings, and Valid treats empty as "not set".
        /// </summary>
        private string sID;			// ID
        private string sExID;		// exam id
        #endregion Private Members


        #region Public Access Methods
        /// <summary>
        /// ID
        /// </summary>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// ID
        /// </returns>
        public string ID
        {
            get { return sID; }
            set { sID = value; }
        }

        /// <summary>
        /// Exam ID
        /// </summary>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// Exam ID
        /// </returns>
        public string ExID
        {
            get { return sExID; }
            set { sExID = value; }
        }
        #endregion Public Access Methods


        #region CrossClass Access
        /// <summary>
        /// Constructor
        /// </summary>
        /// <remarks>
        /// </remarks>
        public SessionID()
        {
            sID = string.Empty;
            sExID = string.Empty;
        }


        /// <summary>
        /// check for valid ID and Exam ID
        /// </summary>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// valid ID and Exam ID
        /// </returns>
        public bool Valid()
        {
            // Only an ID and an exam ID that are both non-empty count as valid. A null set through
            // the properties is not equal to string.Empty, so it passes this check.
            return (ID != string.Empty && ExID != string.Empty);
        }


        /// <summary>
        /// Builds the xml string associated to the current session id
        /// </summary>
        /// <remarks>
        /// Builds the jsession and exid lines using the current session data
        /// </remarks>
        /// <returns>
        /// jsession/exid component
        /// </returns>
        public string SessionEx()
        {
            // Example: ID "A1" and ExID "7" give ";jsessionid=A1?exid=7&". The trailing "&" lets
            // the caller append further query parameters directly. Values are inserted without URL
            // encoding.
            return ";jsessionid=" + ID + "?exid=" + ExID + "&";
        }
        #endregion Cross Calls Access
    }
}

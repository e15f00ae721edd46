namespace ivapiimpl
{
    /// <summary>
    /// Class to return performance data to the main program.
    /// </summary>
    internal class PerformanceData
    {
        /// <summary>
        /// Times are in seconds. Every field starts at zero or empty, never null.
        /// </summary>
        public double m_dStartTime;						// Start time in seconds
        public double m_dEndTime;				        // End time in seconds
        public string m_strTimeStamp;					// Time stamp
        public string m_strCallBackTime;				// The callback time ... viewer callback and setting the event in the main program
        public string m_strFuncExecTime;				// Function execution time... between send the request and receiving the callback

        public PerformanceData()
        {
            m_dStartTime = 0.0;
            m_dEndTime = 0.0;
            m_strTimeStamp = string.Empty;
            m_strCallBackTime = string.Empty;
            m_strFuncExecTime = string.Empty;
        }
    }
}

/*
 * Holds the string tokens used as message names, parameter keys and values in calls to the
 * service, plus the license types that launch parameters may name.
 */
namespace EPPCWcfWrapper
{
    public static class EPPCKeywords
    {
        public const string EPPCState       = "EPPCState";
        public const string RunState        = "RunState";

        /// <summary>
        /// NotificationCallback compares reply data against these same literals, "wakeup" and
        /// "sleep".
        /// </summary>
        public const string Wakeup          = "wakeup";
        public const string Sleep           = "sleep";

        public const string SWVersion       = "SWVersion";

        public const string EPPCOptions     = "EPPCOptions";
        public const string CCIBundle       = "CCIBundle";

        public const string EP4DMVA         = "4DMVAssessment";
        public const string EP4DLVF         = "4DLVFunction";
        public const string EP4DRVF         = "4DRVFunction";

        public const string add             = "add";

        public const string Notification        = "Notification";
        public const string SystemSuspending    = "SystemSuspending";
        public const string RunStateChanged     = "RunStateChanged";
        public const string PatientDataStored   = "PatientDataStored";
        public const string SecondaryExportData = "SecondaryExportData";

        public const string ReturnValue         = "ReturnValue"; 
    }

    /// <summary>
    /// Launch parameters after the file may give these names or their numbers. Only the three 4D
    /// members have option strings in the plugin's license map, so None and Base are rejected.
    /// </summary>
    public enum eEchoPACPrivilegeLicenseType
    {
        eplt_None = 0,
        eplt_EchoPAC_Base = 1,

        eplt_EchoPAC_4D_MVA = 2,
        eplt_EchoPAC_4D_LVF = 3,
        eplt_EchoPAC_4D_RVF = 4,
    }
}

/*
 * Maps each API entry point, and each overload of one, to a distinct three-character string code.
 */
namespace ivapiimpl
{
    internal static class ShortFunctionNames
    {
        /// <summary>
        /// These fields are static but neither const nor readonly, so code in this assembly can
        /// reassign them. Overloads of one call share a two-letter prefix and differ by a final
        /// digit, as LO1 for username and password login and LO2 for token login.
        /// </summary>
        public static string 
            LOGIN_USERNAME_PASSWORD_API = "LO1",
            LOGIN_TOKEN_API = "LO2",

            OPENSTUDYCONTEXTEX_PARAMLIST_API = "OP1",
            OPENSTUDYCONTEXTEX_CDP_API = "OP2",
            OPENSTUDYCONTEXTEX_LANGID_API = "OP3",

            OPENSTUDYCONTEXT_API = "OP4",
            SWAPPANES_API = "SWP",
            CLOSEALLVIEWERS_API = "CAV",
            CHANGESTUDYUISTATE_API = "CSU",

            CLOSESTUDYCONTEXT_API = "CSC",
            LOGOUT_API = "LOG",
            STUDYCONTEXTINFOCUS_API = "SCF",
            CHANGESERVERIP_API = "CSI",	
                        
            GETPRIORLIST_API = "GPL",
            DISPLAYSTUDY_API = "DPS",
            ADDCOMPARISON_API = "ADC",
            MARKSTUDY_API = "MKS",

            LAUNCHVIEWER_INPUTSWITCHLIST_API = "LV1",
            LAUNCHVIEWER_API = "LV2",
            REMOVEPARAMETER_API = "RMP",

            CDIMPORT_API = "CDI",
            DICOMIMPORT_API = "DCI",

            ACKNOWLEDGEREPORT_TRANSID_API = "AR1",
            ACKNOWLEDGEREPORT_API = "AR2",

            SETPARAMETER_API = "SEP";
    }
}

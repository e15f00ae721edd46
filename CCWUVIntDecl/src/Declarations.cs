/*
 * Shared constants for this library: the local folder and ini layout, the default viewer and
 * implementation library names, and the setup package names. The default library name is what
 * ClientServices loads, and the setup names are what Deployment downloads and runs.
 */
namespace CCWUVIntDecl
{
    /// <summary>
    /// Declares each type of string as the constants if they are referenced by many 
    /// parts within the implemenation.
    /// </summary>
    class Declarations
    {
        public const string TopMIV_Folder = "\\Selvatia.3\\MIV";
        /// <summary>
        /// Deployment fetches this file from the server's downloads folder to read the server's
        /// viewer version.
        /// </summary>
        public const string VersionIniFileName = "version.ini";

        //
        // This attribute can be used to let ClientAPI work for SingleSignOn or not
        //
        public const string IniFile_ServerKey = "SERVER";

        public const string IniFile_MIV_Section = "[MIV]";
        public const string IniFile_MIV_Key = "MIV";
        public const char IniFile_KeyDelimiter = '=';

        public const string ClientAPI_ViewerExeDefaultName = "MIV2Lib.exe";
        public const string ClientAPI_ImplDllDefaultName = "LineShaftCCWUVIntImpl.dll";
        public const string ClientAPI_DeclDllDefaultName = "CCWUVIntDecl";

        public const string Lineshaft_RegistrationBat = "LineShaftReg.bat";

        /// <summary>
        /// Deployment uses the MSI on Vista or later and the EXE otherwise. The same name serves as
        /// the last part of the download URL and as the temp file name.
        /// </summary>
        public const string ViewerSetupMSI = "MivSetup.msi";
        public const string ViewerSetupEXE = "MivSetup.exe";
            
    }
}

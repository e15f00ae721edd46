/*
 * Resolves the install directory and the per-user data directory under Selvatia.3\MIV, and reads
 * and writes a version.ini that decides whether the installed viewer matches a deploy version.
 * CheckSuitableVersion first makes sure the install directory exists, creating it if needed. It
 * then reads the version through GetPacsInfoFromIniFile, which prefers the per-user ini, falls
 * back to the one in the install directory, and tries the server's own section before the shared
 * [MIV] section. Finally it checks that the viewer executable exists in the deploy-version
 * subfolder. SetLocalFileVersion writes the per-user ini. Failures never throw out of these
 * helpers; they return false or empty and leave a message in the shared static m_lastError.
 */
using System;
using System.IO;
using System.Security.Principal;

namespace CCWUVIntDecl
{
    class Utils
    {
        /// <summary>
        /// Gets the top directory = c:/Program X86/Selvatia.3/MIV/
        /// </summary>
        internal static string GetTopDirectory()
        {
            string pth = string.Empty;

            // The ProgramFiles(x86) variable exists on 64-bit Windows and is preferred. Example:
            // "C:\Program Files (x86)" yields "C:\Program Files (x86)\Selvatia.3\MIV", with no
            // trailing backslash. If neither folder exists, the result is an empty string.
            string programFilesX86 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            string programFiles = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            if (!string.IsNullOrEmpty(programFilesX86) && Directory.Exists(programFilesX86))
            {
                pth = programFilesX86 + "\\Selvatia.3\\MIV";
            }
            else if (!string.IsNullOrEmpty(programFiles) && Directory.Exists(programFiles))
            {
                pth = programFiles + "\\Selvatia.3\\MIV";
            }

            return pth;
        }

        /// <summary>
        /// Gets the *appdata/Selvatia.3/MIV/ dir.
        /// </summary>
        internal static string GetAppDataDirectory()
        {
            string pth = string.Empty;

            // An empty result here makes callers build the root-relative path "\version.ini",
            // because string.Format joins "" and "version.ini" with a backslash.
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (!string.IsNullOrEmpty(localAppData) && Directory.Exists(localAppData))
            {
                pth = localAppData + "\\Selvatia.3\\MIV";
            }

            return pth;
        }

        /// <summary>
        /// Returns true when the directory already exists or was just created. Any exception, such
        /// as a creation failure, is logged through Trace, stored as the last error, and gives
        /// false.
        /// </summary>
        internal static bool CheckDirectoryExist(string checkingDirectory, bool createIfNotExist)
        {
            bool bCheckResult = false;
            try
            {
                if (!string.IsNullOrEmpty(checkingDirectory))
                {
                    bCheckResult = Directory.Exists(checkingDirectory);
                    // Creation is attempted only when the directory is missing and the caller
                    // allows it. The returned DirectoryInfo reports whether it now exists.
                    if (!bCheckResult && createIfNotExist == true)
                    {
                        DirectoryInfo info = Directory.CreateDirectory(checkingDirectory);
                        bCheckResult = info.Exists;
                    }
                    else if (!createIfNotExist)
                    {
                        m_lastError = "Passed input Parameter CheckingDirectory is not exist.";
                    }
                }
                else
                {
                    m_lastError = "Passed input Parameter CheckingDirectory is empty.";
                }
            }
            catch (Exception ex)
            {
                m_lastError = ex.Message;
                System.Diagnostics.Trace.WriteLine(String.Format("Exception: {0}\n", m_lastError));
            }

            return bCheckResult;
        }

        /// <summary>
        /// Despite the name, this creates the install directory when it is missing. An empty top
        /// directory gives false with the "is empty" error.
        /// </summary>
        internal static bool DoesTopDirectoryExist()
        {
            return CheckDirectoryExist(GetTopDirectory(), true);
        }

        internal static bool IsVista_OrBetter()
        {
            OperatingSystem os = System.Environment.OSVersion;
            // Vista is NT version 6.0, so any major version of 6 or higher passes. Example: 6.1
            // gives true, while 5.1 gives false.
            return ((os.Platform == PlatformID.Win32NT) &&
                        (!(os.Version.Major < 6)));
        }

       

        internal static void SetLocalFileVersion(string srvIPAddress, string deploymentVersion)
        {
            string versionFileP = string.Format("{0}\\{1}", GetAppDataDirectory(), "version.ini");
            if (File.Exists(versionFileP))
            {
                NativeMethods.WritePrivateProfileString("SERVER " + srvIPAddress, "MIV", deploymentVersion, versionFileP);
            }
            else
            {
                string appDataPth = GetAppDataDirectory();
                if (!string.IsNullOrEmpty(appDataPth))
                {
                    // Returns without writing anything if LocalApplicationData is missing.
                    // CreateDirectory also creates the intermediate Selvatia.3 folder and does
                    // nothing if the path already exists.
                    string localApplData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (!string.IsNullOrEmpty(localApplData) && Directory.Exists(localApplData))
                    {
                        Directory.CreateDirectory(localApplData + "\\Selvatia.3\\MIV");
                    }
                    else return;
                }

                // File.Create returns an open stream. Closing it at once releases the handle so
                // the INI writes below can open the file.
                File.Create(versionFileP).Close();
                if (File.Exists(versionFileP))
                {
                    // A new file also gets the shared [MIV] VERSION entry, which becomes the
                    // fallback for servers without their own section.
                    NativeMethods.WritePrivateProfileString("MIV", "VERSION", deploymentVersion, versionFileP);
                    NativeMethods.WritePrivateProfileString("SERVER " + srvIPAddress, "MIV", deploymentVersion, versionFileP);
                }
            }
        }

        /// <summary>
        /// Returns true only when the install directory exists or can be created, both inputs are
        /// non-empty, a version was read, and the viewer executable exists.
        /// bVersionFileUpdateNeeded is only ever set to true here, never reset, so the caller must
        /// initialise it.
        /// </summary>
        internal static bool CheckSuitableVersion(string serverIP, string deployVersion, ref bool bVersionFileUpdateNeeded)
        {
            bool result = DoesTopDirectoryExist() && !string.IsNullOrEmpty(serverIP) && !string.IsNullOrEmpty(deployVersion);
            if (result)
            {
                string suitableVersion = string.Empty;
                string declDllName = string.Empty;
                string implDllName = string.Empty;
                string viewerExeName = string.Empty;

                if (GetPacsInfoFromIniFile(serverIP, ref suitableVersion, ref declDllName, ref implDllName, ref viewerExeName, ref bVersionFileUpdateNeeded))
                {
                    // A mismatch does not fail the check; it only flags the ini for rewriting. The
                    // file test below uses deployVersion, not the version read from the ini.
                    if (!suitableVersion.Equals(deployVersion))
                    {
                        bVersionFileUpdateNeeded = true;
                        m_lastError = string.Format("Current version is different from deploy version. Current = {0}, Deploy = {1}", suitableVersion, deployVersion);
                    }
                    // Example: top "C:\Program Files (x86)\Selvatia.3\MIV" with version "2.1" checks
                    // "...\MIV\2.1\MIV2Lib.exe".
                    string VersionFully2Check = string.Format("{0}\\{1}\\{2}", GetTopDirectory(), deployVersion, viewerExeName);
                    result = File.Exists(VersionFully2Check);
                    if (!result) m_lastError = string.Format("File {0} has not exist.", VersionFully2Check);
                }
                else result = false;
            }
            else
            {
                m_lastError = string.Format("CheckSuitableVersion(): Incorrect Input Parameters. Server = {0}, Version = {1} ", serverIP, deployVersion);
            }
            return result;
        }

        /// <summary>
        /// Same lookup as the overload below, but the update flag is discarded.
        /// </summary>
        internal static bool GetPacsInfoFromIniFile(string serverIP, ref string suitableVersion,
                  ref string declDllName, ref string implDllName, ref string viewerExeName)
        {
            bool versionFileUpdateNeeded = false;
            return GetPacsInfoFromIniFile(serverIP, ref suitableVersion, ref declDllName, ref implDllName,
                  ref viewerExeName, ref versionFileUpdateNeeded);
        }

        /// <summary>
        /// The flag is set when the per-user ini is missing or has no section for this server. Both
        /// cases mean the values came from a fallback source.
        /// </summary>
        internal static bool GetPacsInfoFromIniFile(string serverIP, ref string suitableVersion,
                  ref string declDllName, ref string implDllName, ref string viewerExeName, ref bool versionFileUpdateNeeded)
        {
            bool _result = false;

            string versionFile = string.Format("{0}\\{1}", GetAppDataDirectory(), "version.ini");
            if (!File.Exists(versionFile))
            {
                versionFileUpdateNeeded = true;

                versionFile = string.Format("{0}\\{1}", GetTopDirectory(), "version.ini");
            }

            try
            {
                // Opening the file here makes a missing fallback file throw into the catch, so the
                // method returns false with that exception message. GetVersionFromFile opens the
                // file again on its own for reading.
                using (StreamReader srVersionFile = new StreamReader(versionFile))
                {
                    suitableVersion = GetVersionFromFile("[SERVER " + serverIP + "]", "MIV", versionFile);
                    if (suitableVersion.Length == 0)
                    {
                        versionFileUpdateNeeded = true;

                        suitableVersion = GetVersionFromFile("[MIV]", "VERSION", versionFile);
                    }
                    // These three names are fixed values, whatever the ini contains.
                    declDllName = "CCWUVIntDecl";
                    implDllName = Declarations.ClientAPI_ImplDllDefaultName;
                    viewerExeName = "MIV2Lib.exe";
                }

                if (suitableVersion != null)
                {
                    // Succeeds only when some section produced a non-empty version.
                    _result = !string.IsNullOrEmpty(suitableVersion);
                }
            }
            catch (Exception ex)
            {
                m_lastError = ex.Message;
                System.Diagnostics.Trace.WriteLine(String.Format("Exception: {0}\n", m_lastError));
            }

            return _result;
        }

        /// <summary>
        /// Returns the text after the first '=' on the first line in the section starting with
        /// lineHeader, trimmed; returns an empty string if it is not found.
        /// </summary>
        private static string GetVersionFromFile(string sectionName, string lineHeader, string versionFile)
        {
            string sResult = "";

            if (File.Exists(versionFile))
            {
                using (StreamReader srVersionFile = new StreamReader(versionFile))
                {
                    string s;
                    bool sectionFound = false;
                    // Headers are matched as prefixes of trimmed lines, so surrounding spaces in
                    // the file are tolerated.
                    while ((s = srVersionFile.ReadLine()) != null)
                    {
                        // have we found the section?
                        if (s.Trim().StartsWith(sectionName))
                        {
                            sectionFound = true;
                            break;
                        }
                    }

                    if (sectionFound)
                    {
                        // now stop when we find a new section
                        while (((s = srVersionFile.ReadLine()) != null) && (s.Trim().Length == 0 || s.Trim()[0] != '['))
                        {
                            if (s.Trim().StartsWith(lineHeader))
                            {
                                int i = s.IndexOf('=');
                                // A value of zero or less means there is no '=' or the line starts
                                // with it. Either case ends the search with an empty result
                                // instead of trying later lines.
                                if (i <= 0)
                                {
                                    break;
                                }
                                // Example: "  MIV = 2.1" has '=' at index 6, and the text after it
                                // trims to "2.1".
                                sResult = s.Substring(i + 1).Trim();
                                break;
                            }
                        }
                    }
                }
            }

            return sResult;
        }


        /// <summary>
        /// Shared by all helpers and overwritten by each failure. It is not cleared on success, so
        /// GetLastError can return a message from an earlier call.
        /// </summary>
        static private string m_lastError;
        internal static string GetLastError()
        {
            return m_lastError;
        }



    }
}

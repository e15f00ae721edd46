/*
 * Finds LineShaftWrapper.dll for a server and builds its API object by reflection.
 * CreateLineShaftWrapperAPI first calls FindViewerVersion. That method reads a version folder from
 * a per-user version.ini or, failing that, the viewer's own version.ini, then stores the DLL path
 * in m_APIDll, and SetOverridePath may swap its folder. The load then reads m_APIDll, so the
 * lookup must run first. A missing DLL throws; load or construction failures are traced and give
 * null.
 */
using System;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Security.Permissions;

namespace LineShaftWrapper
{
    /// <summary>
    /// Signature of the handlers that the OnInvokeAPI event of ILineShaftWrapperAPI passes its xml
    /// string to.
    /// </summary>
    public delegate void OnNotify(string xml);
    public interface IFactory
    {
        /// <summary>
        /// Create the line shaft wrapper API.  
        /// Throws an exception if the implementation DLL cannot be found.
        /// Returns null if a ILineShaftWrapperAPI object cannot be created.
        /// </summary>
        /// <param name="server">The name of the server</param>
        ILineShaftWrapperAPI CreateLineShaftWrapperAPI(string server);
    }

    public class LineShaftWrapperFactory : IFactory
    {
        /// <summary>
        /// Path of the implementation DLL, shared between the lookup and the load; it is instance
        /// state, so calls that overlap on one factory overwrite each other's path.
        /// </summary>
        string m_APIDll = "";

        #region IFactory Members

        private void SetOverridePath()
        {
            Trace.WriteLine("SetOverridePath");
            // Reads only the machine-level variable, not process or user ones.
            string overrideImplementationDLL = System.Environment.GetEnvironmentVariable("LSWRAPPER_OVERRIDE_PATH", EnvironmentVariableTarget.Machine);
            if (overrideImplementationDLL != null && overrideImplementationDLL.Length > 0)
            {
                int lastSlash = overrideImplementationDLL.LastIndexOf("\\");
                // Keeps the folder up to its last backslash: "C:\a\b\x.dll" becomes "C:\a\b\",
                // which then gets "LineShaftWrapper.dll" appended. With no backslash the substring
                // is empty and m_APIDll keeps the versioned path.
                overrideImplementationDLL = overrideImplementationDLL.Substring(0, lastSlash + 1);
                if (lastSlash != -1)
                {
                    overrideImplementationDLL = overrideImplementationDLL + "LineShaftWrapper.dll";
                    m_APIDll = overrideImplementationDLL;
                }
                Trace.WriteLine("Using Override path  LineShaftWrapper.dll");
            }
            else
                Trace.WriteLine("LSWRAPPER_OVERRIDE_PATH variable not found.  ");
        }

        public ILineShaftWrapperAPI CreateLineShaftWrapperAPI(string server)
        {
            // Throws NotSupportedException when no DLL is found; this is outside the try, so that
            // exception reaches the caller.
            FindViewerVersion(server);
            try
            {
                // In the fallback case m_APIDll is the bare file name, which resolves against the
                // current directory.
                Assembly assembly = Assembly.LoadFrom(m_APIDll);
                Type apiClass = assembly.GetType("LineShaftWrapper.LineShaftWrapper");
                if (apiClass != null)
                {
                    // The server is the only constructor argument, so the type needs a constructor
                    // taking one string.
                    object[] constructors = new object[1];
                    constructors[0] = server;
                    return (ILineShaftWrapperAPI)Activator.CreateInstance(apiClass, constructors);
                }
            }
            catch (Exception i)
            {
                // Also catches the cast failing when the type does not derive from
                // ILineShaftWrapperAPI.
                Trace.WriteLine("Error launching lineshaft " + i.ToString());
            }
            return null;
        }

        protected void FindViewerVersion(string server)
        {
            // ProgramFiles(x86) exists only on 64-bit Windows, where the viewer folder is taken
            // from it first.
            string platformDirectory = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            string defaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string viewerDirectory = "";

            if (platformDirectory != null &&
                Directory.Exists(platformDirectory))
            {
                viewerDirectory = platformDirectory + Constants.SELVATIA_FOLDER;
            }
            else
            {
                viewerDirectory = defaultDirectory + Constants.SELVATIA_FOLDER;
            }

            string appHomeDirectory = System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.LocalApplicationData);
            // Nothing is kept from an earlier server's lookup.
            m_APIDll = "";

            try
            {
                // A per-server "[SERVER name]" entry under the user's local data wins over the
                // install-wide "[MIV]" VERSION entry.
                string versionFolder = GetVersionFromFile("[SERVER " + server + "]", "MIV", appHomeDirectory + "\\Selvatia.3\\Miv\\version.ini");
                if (versionFolder.Length == 0)
                    versionFolder = GetVersionFromFile("[MIV]", "VERSION", viewerDirectory + "\\version.ini");

                string text = string.Format("version found {0}", versionFolder);
                Trace.WriteLine(text);
                if (versionFolder.Length > 0)
                {
                    // For version "3.1" this gives ...\Selvatia.3\Miv\3.1\LineShaftWrapper.dll.
                    string versionPath = viewerDirectory + "\\" + versionFolder;
                    string apiDLL = versionPath + "\\" + Constants.LS_WRAPPER_DLL;
                    m_APIDll = apiDLL;

                    // The override is applied only when a version folder was found.
                    SetOverridePath();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                //If any of the above errors occur, revert to the default DLL path
                m_APIDll = Constants.LS_WRAPPER_DLL;
            }
            finally
            {
                Trace.Write("Using API implementation: ");
                Trace.WriteLine(m_APIDll);
            }

            // If no version was found m_APIDll is still empty, so this check fails.
            if (!File.Exists(m_APIDll))
                throw new NotSupportedException(m_APIDll + " does not exist");
        }

        /// <summary>
        /// Returns the trimmed value after '=' of the first line starting with lineHeader inside
        /// the first section starting with sectionName, or an empty string when the file, section
        /// or key is missing.
        /// </summary>
        private static string GetVersionFromFile(string sectionName, string lineHeader, string versionFile)
        {
            string version = "";
            if (File.Exists(versionFile))
            {
                using (StreamReader sr = new StreamReader(versionFile))
                {
                    string line;
                    bool sectionFound = false;
                    // Read lines from the file until the section is found
                    // or the end of the file is reached.
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Both section and key are prefix matches on the trimmed line.
                        if (line.Trim().StartsWith(sectionName))
                        {
                            sectionFound = true;
                            break;
                        }
                    }
                    if (sectionFound)
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            // The key must appear before the next section header.
                            if (line.Trim().StartsWith("["))  // new section found
                                break;

                            if (line.Trim().StartsWith(lineHeader))
                            {
                                int cIndex = line.IndexOf('=');
                                // A matching line without '=' ends the search and leaves the
                                // result empty.
                                if (cIndex <= 0)
                                    break;

                                // Everything after the first '=' is returned trimmed, so "MIV =
                                // 3.1" yields "3.1".
                                version = line.Substring(cIndex + 1).Trim();
                                break;
                            }
                        }
                    }
                }
            }
            return version;
        }

        #endregion
    }
}

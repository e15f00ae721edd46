using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace AlveVia
{
    /// <summary>
    /// This class is the factory being used for Creating an instance
    /// of the ClientAPI assembly
    /// </summary>
    public class Factory : IFactory
    {
        #region IFactory Members
        /// <summary>
        /// One per thread, shared by every Factory instance on it; each CreateClientAPI call
        /// overwrites these three before it reads them.
        /// </summary>
        [ThreadStatic]
        protected static string m_ViewerExecutable;
        [ThreadStatic]
        protected static string m_APIDll;
        [ThreadStatic]
        protected static string m_LSExecutable;

        /// <summary>
        /// use jalritoApi to create correct api instance
        /// </summary>
        /// <returns></returns>
        public CCWUVIntDecl.IClientAPI CreateClientAPI(string server, string path)
        {
            // store the provided location
            m_APIDll = path;

            // remove the assembly name from the path
            // so we just have a folder pointing to the API/ViewerAPI directory
            if (!path.Equals("LineShaftCCWUVIntImpl.dll"))
            {
                // strip it; a path that does not name the assembly (in any case) is not a folder
                // of it, and we work without
                int pos = path.IndexOf("LineShaftCCWUVIntImpl.dll", StringComparison.OrdinalIgnoreCase);
                path = pos < 0 ? string.Empty : path.Substring(0, pos);
            }
            else
            {
                // we work without
                path = string.Empty;
            }

            // Must run before the load so the two executable paths passed to the constructor are
            // already resolved; m_APIDll keeps the full path as given.
            FindViewerVersion(server, path);
            
            try
            {
                // Loads from the unstripped path, so a bare "LineShaftCCWUVIntImpl.dll" resolves
                // against the process's current directory.
                Assembly asm = System.Reflection.Assembly.LoadFrom(m_APIDll);

                Type t = asm.GetType("AlveVia.AlveVia");
                if(t != null)
                {
                    // The constructor must take exactly (server, viewer executable, launcher
                    // executable) in that order, or CreateInstance throws and null is returned.
                    return (CCWUVIntDecl.IClientAPI)Activator.CreateInstance(t, new object[3]{ server,m_ViewerExecutable, m_LSExecutable});
                }
            }
            catch (Exception ex)
            {
                // Any load or construction failure is only written to the console; callers see
                // just the null below.
                Console.WriteLine(ex);
            }

            // Also reached when the type name is not found in the loaded assembly.
            return null;
        }

        /// <summary>
        /// Find the viewer version to use.
        /// 
        /// This can be
        /// - MIV path specified --> use it
        /// - version file is setup --> use it
        /// - neither, then use the default executables
        /// </summary>
        protected static void FindViewerVersion(string server, string path)
        {
            // Bare file names are the fallback, resolved through the normal process search when no
            // versioned copy is found.
            m_LSExecutable = "LineShaft.exe";
            m_ViewerExecutable = "Miv2Lib.exe";

            // were we specified a folder/executable
            if (path.Length > 0)
            {
                // path contains one of the 2 (MIV or LS)
                if (Directory.Exists(path))
                {
                    // Plain concatenation, so the folder must end with a separator; "C:\Miv" would
                    // give "C:\MivMiv2Lib.exe".
                    string viewer = path + m_ViewerExecutable;
                    string ls = path + m_LSExecutable;

                    // copy it
                    if (File.Exists(viewer)) m_ViewerExecutable = viewer;
                    // Each executable is replaced only if its file exists, so one can be a full
                    // path while the other stays a bare name.
                    if (File.Exists(ls)) m_LSExecutable = ls;
                }
                else
                {
                    // exec is specified
                    m_ViewerExecutable = path;
                }
            }
            else
            {
                // ProgramFiles environment returns wrong path for viewer on 32-bit OS.
                string env86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                // On 32-bit Windows ProgramFiles(x86) is unset, so this folder is used instead.
                string env = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string viewerdir = "";

                if (env86 != null && Directory.Exists(env86))
                    viewerdir = env86 + @"\Selvatia.3\Miv";
                else
                    viewerdir = env + @"\Selvatia.3\Miv";

                // we use the LocalAppData env variable to find the settings.xml
                string userdir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // Any read error restores both default names; the finally block traces on success
                // and failure alike.
                try
                {

                    // try to find the viewer version to use for this
                    // server
                    string viewerVersion = GetVersionFromFile(
                        "[SERVER " + server + "]", "MIV",
                        userdir + @"\Selvatia.3\Miv\version.ini");

                    // if not found, try general version
                    if (viewerVersion.Length == 0)
                    {
                        // The per-server entry in the user's file wins; the general entry in the
                        // install folder is read only if that one is empty or missing.
                        viewerVersion = GetVersionFromFile(
                            "[MIV]", "VERSION",
                            viewerdir + @"\version.ini");

                    }

                    // check for the value
                    if (viewerVersion.Length > 0)
                    {
                        // The version text is used as a subfolder name, e.g. version "3.2" gives
                        // viewerdir\3.2\Miv2Lib.exe.
                        string viewerpath = viewerdir + @"\" + viewerVersion;

                        // check if the exec exists
                        string viewer = viewerpath + @"\" + m_ViewerExecutable;
                        string ls = viewerpath + @"\" + m_LSExecutable;

                        // copy it
                        if (File.Exists(viewer)) m_ViewerExecutable = viewer;
                        if (File.Exists(ls)) m_LSExecutable = ls;
                    }
                }
                catch (Exception)
                {
                    m_ViewerExecutable = "Miv2Lib.exe";
                    m_LSExecutable = "LineShaft.exe";
                }
                finally
                {
                    // allow to use the wrapper factory to check which API used
                    Trace.Write("Using API implementation: ");
                    Trace.WriteLine(m_APIDll);
                }
            }

        }

        /// <summary>
        /// Returns the text after the first '=' on the first line in the section that starts with
        /// lineHeader, e.g. "MIV = 3.2" gives "3.2"; returns empty if the file, section or line is
        /// missing. The value is trimmed.
        /// </summary>
        private static string GetVersionFromFile(
            string sectionName, string lineHeader, string versionFile)
        {
            string version = "";

            // read user specific version and if not available server specific version
            if (File.Exists(versionFile))
            {
                using (StreamReader sec = new StreamReader(versionFile))
                {
                    // seek to the correct place
                    string line;
                    bool found = false;
                    while ((line = sec.ReadLine()) != null)
                    {
                        // Prefix match after trimming, so the section name must sit at the start
                        // of the line.
                        if (line.Trim().StartsWith(sectionName))
                        {
                            found = true;
                            break;
                        }
                    }

                    // read the value
                    if (found)
                    {
                        while ((line = sec.ReadLine()) != null)
                        {
                            // no section found --> break
                            if (line.Trim().Length > 0 && line.Trim()[0] == '[') break;

                            if (line.Trim().StartsWith(lineHeader))
                            {
                                int eqpos = line.IndexOf('=');
                                // A matching line with no '=' ends the search with an empty
                                // result.
                                if (eqpos <= 0) break;

                                version = line.Substring(eqpos + 1).Trim();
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

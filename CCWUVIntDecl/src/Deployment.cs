/*
 * Installs or updates the local viewer from a server over HTTPS. DoAction wraps
 * RequestMakeDeployment. That method fetches version.ini, asks DoNeedDeployment whether the local
 * install is missing or outdated, and then, for administrators only, downloads the setup package
 * that fits the OS. LaunchExeFromMemory writes the package to the temp folder and runs it, waiting
 * for it to end. An HTTP failure leaves a message in ErrorMessage, while other failures throw; the
 * temp file path is kept until Dispose deletes the file, so callers wrap an instance in using.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Net.Security;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace CCWUVIntDecl
{
    class Deployment : IDisposable
    {
        /// <summary>
        /// Set once cleanup has run, so a later Dispose or the finalizer does nothing.
        /// </summary>
        private bool m_disposed;

        private string m_errMessage = String.Empty;
        /// <summary>
        /// Full path of the setup file written to the temp folder. It stays empty until
        /// LaunchExeFromMemory chooses a path, and Dispose deletes the file.
        /// </summary>
        private string m_tempSetupFile = String.Empty;
        /// <summary>
        /// One wrapper serves both the version.ini request and the setup download. It is created in
        /// the constructor and disposed and set to null in Dispose.
        /// </summary>
        HTTP_WebClientWrap m_httpWebClient;

        /// <summary>
        /// Empty unless an HTTP request failed or DoAction caught an exception. It is null after
        /// Dispose.
        /// </summary>
        internal string ErrorMessage
        {
            get { return m_errMessage; }
            private set { m_errMessage = value; }
        }

        /// <summary>
        /// Installs the viewer provided by the given MIV server if the local one is missing or outdated.
        /// </summary>
        /// <param name="srvIPAddress">IP address of MIV server</param>
        /// <returns>Returns true if deployment was done successfully.</returns>
        internal bool DoAction(string srvIPAddress)
        {
            bool deployed = false;

            if (String.IsNullOrEmpty(srvIPAddress))
            {
                throw new JALRITOException(ErrorType.ET_NULL_PTR, 
                                        "IP address is null or empty.");
            }

            try
            {
                deployed = RequestMakeDeployment(srvIPAddress);
            }
            catch (Exception ex)
            {
                // The message is stored and traced, and the exception is rethrown, so Deploy both
                // sees the exception and can read the text.
                ErrorMessage = String.Format("Exception: {0}!", ex.ToString());
                Trace.WriteLine(ErrorMessage);
                deployed = false;

                throw ex;
            }

            return deployed;
        }

        internal Deployment()
        {
            this.m_httpWebClient = new HTTP_WebClientWrap();
        }

        /// <summary>
        /// Running a setup needs administrator rights, so RequestMakeDeployment refuses to download
        /// for any identity outside the built-in Administrators role.
        /// </summary>
        private bool IsAdministrator()
        {
            bool isAdm = false;
            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(currentIdentity);

            isAdm = principal.IsInRole(WindowsBuiltInRole.Administrator);

            return isAdm;
        }

        /// <summary>
        /// Checks the viewer version on the MIV server and, if needed, downloads and launches its setup.
        /// </summary>
        /// <param name="srvIPAddress">IP address of MIV server</param>
        /// <returns>Returns true if MIV Viewer setup for MIV server has been launched successfully.</returns>
        private bool RequestMakeDeployment(string srvIPAddress)
        {
            // 
            // As of MIV 2.1.24, SSL/TLS certificates created by Certificate Server will be used.
            // Therefore, the server certificates have been trusted already. 
            //
            bool launchedSetup = false;

            HttpWebResponse webResp = null;
            string httpIP_Address = String.Format("https://{0}", srvIPAddress);
            // Assume that Query 1 is the first time connection to a 
            // MIV server

            // query #1: a request to access version.ini to judge whether the viewer is up-to-date.
            string versionTxtUri = String.Format("{0}/downloads/{1}",
                                                httpIP_Address,
                                                Declarations.VersionIniFileName);

            string bodyResponse = String.Empty;
            
            // These headers are stored on the wrapper before the first request and are not changed
            // before the setup download.
            m_httpWebClient["MIWDeploy"] = "GetFile/1.0";
            m_httpWebClient["User-Agent"] = "MIV";
            m_httpWebClient["Accept"] = "*/*";

            // On success, bodyResponse holds the text of version.ini. Only that text is needed, so
            // the response is closed right away.
            if (m_httpWebClient.SendRequestRcvResponse(versionTxtUri, out webResp, ref bodyResponse))
            {
                if (null != webResp)
                {
                    // dispose the webResponse obtained from the initial connection to 
                    // a MIV server 
                    webResp.Close();
                }

                #region version-dependent downloading.

                bool bVersionFileUpdateNeeded = false;
                string folderName = String.Empty;
                string setupFileName = String.Empty;

                // folderName comes back as the version string parsed from version.ini. That string
                // is also the name of the server's download subfolder for the setup.
                if (DoNeedDeployment(srvIPAddress, bodyResponse, ref folderName, ref bVersionFileUpdateNeeded))
                {
                    // A user who is not an administrator gets ET_NON_ADMIN_USER thrown, and
                    // DoAction records it and rethrows it.
                    if (IsAdministrator())
                    {
                        //
                        // Download the a proper file based on the OS version.
                        //
                        if (Utils.IsVista_OrBetter())
                        {
                            setupFileName = Declarations.ViewerSetupMSI;
                        }
                        else
                        {
                            setupFileName = Declarations.ViewerSetupEXE;
                        }

                        versionTxtUri = String.Format("{0}/downloads/{1}/{2}",
                                                    httpIP_Address,
                                                    folderName,
                                                    setupFileName);

                        // Both are reset so that values from the version.ini request are not
                        // carried into the download.
                        bodyResponse = null;
                        webResp = null;

                        if (m_httpWebClient.SendRequestRcvResponse(versionTxtUri, out webResp, ref bodyResponse))
                        {
                            byte[] responses = null;
                            bool needMoreReading = false;

                            try
                            {
                                // With a null buffer, GetResponseBody sizes the buffer to the full
                                // ContentLength, or reads to the end when the length is unknown.
                                // It returns true only when the whole body was read, so a partial
                                // package is never launched.
                                if (m_httpWebClient.HttpBaseClass.GetResponseBody(webResp, ref responses, ref needMoreReading))
                                {
                                    launchedSetup = LaunchExeFromMemory(responses);
                                }
                            }
                            finally
                            {
                                // The response is closed even when writing or running the setup
                                // throws.
                                webResp.Close();
                                webResp = null;
                            }
                        }
                        else
                        {
                            // If failure, return on that point
                            this.ErrorMessage = m_httpWebClient.ErrorMessage;
                            // The wrapper's error text is kept for Deploy, and the local version
                            // record is not touched.
                            return launchedSetup;
                        }

                    }
                    else
                    {
                        JALRITOException ex = new JALRITOException(ErrorType.ET_NON_ADMIN_USER,
                            "User doesn't have administrative privilege");
                        throw ex;
                    }
                }

                // Only Utils.CheckSuitableVersion sets this flag. When the top directory was
                // missing, that check never ran, so nothing is written here.
                if (bVersionFileUpdateNeeded)
                {
                    Utils.SetLocalFileVersion(srvIPAddress, folderName);
                }
            }
            else
            {
                // If failure, keep the corresponding error message.
                ErrorMessage = m_httpWebClient.ErrorMessage;
            }
            #endregion version-dependent downloading
            
            // True only when a setup process was started; it has also exited by this point.
            return launchedSetup;
        }

        /// <summary>
        /// Returns true when the viewer must be installed: either the top directory is missing or
        /// the local version does not suit the server's. It returns false when the body is empty,
        /// has no "VERSION=" key, or has no CRLF after the value.
        /// </summary>
        private bool DoNeedDeployment(string serverIP, 
                                        string versionDescription, 
                                        ref string deploymentVersion,
                                        ref bool bVersionFileUpdateNeeded)
        {
            bool ret = false;

            // deploymentVersion must be non-null on entry; RequestMakeDeployment passes
            // String.Empty.
            if (!String.IsNullOrEmpty(versionDescription) && null != deploymentVersion)
            {
                // in the version.ini, we search the key-value pair by using "VERSION=" instead of "VERSION"
                // because of avoidance of unncessary complexity and ambiguity in the middle of parsing. Since
                // the version.ini content is simple, we can parse them relatively simple",
                //
                // version.ini Sample
                // VERSION=2.1.2.47
                // DATE=10:55 07 23 2007
                // MIV Version Warning for Users:
                string keyNValue = "VERSION=";
                int beginIndex = versionDescription.IndexOf(keyNValue);
                if (-1 != beginIndex)
                {
                    beginIndex += keyNValue.Length;

                    // Find a position which represents the first CRLE character
                    int indexCRLE = versionDescription.IndexOf("\r\n", beginIndex);
                    // A VERSION line at the very end of the file with no trailing CRLF gives no
                    // version and therefore no deployment.
                    if (-1 != indexCRLE)
                    {
                        // Since we might not have a chance to execute Line Shaft
                        // via Darwin, we need to find out whether we have hard
                        // disk copy of MIV Viewer on the computer.
                        deploymentVersion = versionDescription.Substring(beginIndex, 
                                                                     indexCRLE - beginIndex);
                        // With no top directory there is nothing local to compare, so deployment
                        // is chosen without checking versions.
                        ret = !Utils.DoesTopDirectoryExist();
                        if (!ret)
                        {
                            ret = !Utils.CheckSuitableVersion(serverIP, 
                                                deploymentVersion, 
                                                ref bVersionFileUpdateNeeded);
                        }

                    }
                }
            }

            return  ret;

        }

        /// <summary>
        /// Writes the setup data to a temporary file and runs the setup.
        /// </summary>
        /// <param name="exe_data">Content of the setup file</param>
        /// <returns>Returns true if the setup process has been started.</returns>
        private bool LaunchExeFromMemory(byte[] exe_data)
        {
            bool launched = false;

            // GetTempPath returns an existing folder, so CreateDirectory normally changes nothing
            // and just returns its DirectoryInfo.
            string setupFolder = System.IO.Path.GetTempPath();
           
            DirectoryInfo d = Directory.CreateDirectory(setupFolder);
            string exeName = String.Empty;

            if (d.Exists)
            {
               
                if(Utils.IsVista_OrBetter())
                {
                    exeName = Declarations.ViewerSetupMSI;
                }
                else
                {
                    exeName = Declarations.ViewerSetupEXE;
                }
                //This is the complete path where the temporary file is stored
                string tempExeFile = String.Format("{0}\\{1}", setupFolder, exeName);

                // FileMode.Create overwrites a setup file of the same name left behind in the temp
                // folder.
                FileStream fs = new FileStream(tempExeFile, FileMode.Create,
                                            FileAccess.Write);

                try
                {
                    if (null != fs)
                    {
                        // The path is recorded before anything is written, so Dispose also removes
                        // a file that was only partly written.
                        m_tempSetupFile = tempExeFile;
                        
                        // Dump binary data to a file
                        fs.Write(exe_data, 0, exe_data.Length);
                        // The stream is closed before the installer starts, so the installer can
                        // open the file.
                        fs.Close();
                        fs.Dispose();

                        Process installer = new Process();
                        ProcessStartInfo info = new ProcessStartInfo();
                        if (Utils.IsVista_OrBetter())
                        {
                            // On Vista or later, msiexec installs the package with /i. The path is
                            // quoted because the temp folder may contain spaces.
                            info.FileName = "msiexec";
                            string args = String.Format("/i \"{0}\"", tempExeFile);
                            info.Arguments = args;


                        }
                        else
                        {
                            // Before Vista, the downloaded EXE itself runs with these fixed
                            // arguments.
                            string args = "-c -x";
                            info.Arguments = args;
                            info.FileName = tempExeFile;
                        }

                        info.CreateNoWindow = true;
                        info.WindowStyle = ProcessWindowStyle.Hidden;
                        // UseShellExecute must be false for CreateNoWindow to take effect.
                        info.UseShellExecute = false;

                        installer.StartInfo = info;

                        launched = installer.Start();

                        if (launched)
                        {
                            // The call blocks until the setup ends, so the file can be deleted
                            // afterwards. The exit code is not read, so `launched` only means that
                            // the process started.
                            installer.WaitForExit();
                        }

                        installer.Close();
                        installer.Dispose();

                    }
                }
                catch (Exception ex)
                {
                    // The error is traced, the file stream is released, and the exception is
                    // rethrown with its stack intact.
                    Trace.WriteLine(ex.ToString());

                    if (null != fs)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                     
                    throw;
                }

            }

            return launched;
        }

        /// <summary>
        /// Deletes the temporary setup file
        /// </summary>
        private void RemoveSetupFile()
        {
            // The path is cleared after deletion, so a second call does nothing.
            if (!String.IsNullOrEmpty(m_tempSetupFile))
            {
                if (File.Exists(m_tempSetupFile))
                {
                    File.Delete(m_tempSetupFile);
                }
                m_tempSetupFile = null;
            }

        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Locking the instance lets only one caller, Dispose or the finalizer, run the
            // cleanup; the second one finds m_disposed set.
            lock (this) // make it thread-safe
            {
                if (!m_disposed)
                {
                    if (!String.IsNullOrEmpty(m_tempSetupFile))
                    {
                        RemoveSetupFile();
                    }

                    m_errMessage = null;

                    if (null != m_httpWebClient)
                    {
                        m_httpWebClient.Dispose();
                        m_httpWebClient = null;
                    }

                    m_tempSetupFile = null;

                    m_disposed = true;
                }

            }
        }


        #endregion

        /// <summary>
        /// Runs the same cleanup if Dispose was never called; Dispose suppresses this finalizer.
        /// </summary>
        ~Deployment()
        {
            Dispose(false);
        }

    }
}

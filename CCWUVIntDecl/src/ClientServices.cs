/*
 * Loads the library that implements IClientAPI and, if that library is missing, installs the
 * viewer from the given server and tries once more. CreateClientAPI finds the library path from
 * the ini information that Utils reports for the server, or falls back to a default file name. It
 * loads that file by reflection and asks its factory for the client object. A file-not-found
 * failure leads to Deploy, which runs a Deployment and turns any failure into a JALRITOException.
 * The recursive retry passes deployIfMissing as false, so one call installs at most once.
 */
using System;
using System.IO;
using System.Reflection;

namespace CCWUVIntDecl
{
    /// <summary>
    /// This class provides a uniform interface for several actions related to MIV Viewer API client. 
    /// For example, this class provides a facility of creating an instance of IClientAPI by method CreateClientAPI().
    /// In addition, this class provides a mechanism to install a MIV Viewer API client proxy by method Deploy().
    /// </summary>
    public class ClientServices
    {
        /// <summary>
        /// Constructs an instance of CCWUVIntDecl::IClientAPI
        /// </summary>
        /// <param name="server">(Required) IP address of MIV Server</param>
        /// <returns>The constructed object</returns>
        public static IClientAPI CreateClientAPI(string server)
        {
            // The public entry point always allows one deployment when the implementation library
            // cannot be found.
            return CreateClientAPI(server, true);
        }

        /// <summary>
        /// A missing implementation library is deployed and looked for once more, with deployment
        /// off, so a deployment that installs nothing ends in null.
        /// </summary>
        private static IClientAPI CreateClientAPI(string server, bool deployIfMissing)
        {
            IClientAPI clientAPI = null;
            string iniFile = String.Empty;
            string section = String.Empty;
            string key = String.Empty;
            string mivViewerExeFullPath = String.Empty;

            // When ini information exists for the server, `key` holds a library file name that
            // still has to be resolved against the top directory and the ini folder.
            if (Utils.GetPacsInfoFromIniFile(server, 
                                             ref iniFile, 
                                             ref section,
                                             ref key, 
                                             ref mivViewerExeFullPath)
                )
            {

                // Example: top directory "C:\X", iniFile "A" and key "B.dll" give "C:\X\A\B.dll".
                // The full path replaces `key` only if that file exists; otherwise the bare name
                // from the ini is loaded as it is.
                string filePath = String.Format("{0}\\{1}\\{2}", 
                                                Utils.GetTopDirectory(), 
                                                iniFile, 
                                                key);
                if (File.Exists(filePath))
                {
                    key = filePath;
                }
            }
            else
            {
                // With no ini information, the default implementation library name is loaded.
                key = Declarations.ClientAPI_ImplDllDefaultName;
            }

            try
            {
                System.Reflection.Assembly a = Assembly.LoadFrom(key);
                // The loaded assembly must contain a type of that name implementing IFactory. If
                // the type is absent or has another type, `as` gives null, no exception is raised
                // and the method returns null.
                AlveVia.IFactory f = a.CreateInstance("AlveVia.Factory") as AlveVia.IFactory;
                if (null != f)
                {
                    // The factory gets both the server and the library path that was actually
                    // loaded.
                    clientAPI = f.CreateClientAPI(server, key) as IClientAPI;
                }
                return clientAPI;
            }
            catch (Exception ex)
            {
                // Only a missing file, thrown directly or wrapped as the inner exception, leads to
                // deployment. Any other exception, or a missing file on the retry, ends with the
                // null result below.
                if (deployIfMissing && (ex is FileNotFoundException || ex.InnerException is FileNotFoundException))
                {
                    // Deploy throws on every failure it detects, so the retry only runs after
                    // Deploy returns normally.
                    Deploy(server);

                    // Deployment is off for the retry, so a second missing file returns null
                    // instead of recursing again.
                    clientAPI = CreateClientAPI(server, false);
                }
            }

            return clientAPI;
        }

        /// <summary>
        /// Deploys a proper viewer (with respect to the specified MIV server) to a patient computer.
        /// </summary>
        /// <param name="server">(Required)The IP address of a MIV server. This is the same value as what is used to call a facility method, such as ClientServices::CreateClientAPI().</param>
        public static void Deploy(string server)
        {
            string message = null;
            if (String.IsNullOrEmpty(server))
            {
                throw new JALRITOException(ErrorType.ET_NULL_PTR, 
                                    "IP address is null or empty.");
            }

            // The using block disposes the Deployment even when an exception leaves it, and
            // disposal deletes any setup file it wrote to the temp folder.
            using (Deployment d = new Deployment())
            {
                JALRITOException ex = null;
                try
                {
                    // A false result with no error message counts as success. For example, when
                    // the local viewer is already current, nothing is installed and nothing is
                    // thrown. Only a message turns into ET_DEPLOYMENT_FAILED in the finally block.
                    if (!d.DoAction(server))
                    {
                        if (!String.IsNullOrEmpty(d.ErrorMessage))
                        {
                            message = d.ErrorMessage;
                        }
                    }
                }
                catch (Exception ex2)
                {
                    message = ex2.Message;
                    // A non-JALRITOException is wrapped as ET_EXCEPTION_CAUGHT, so callers only
                    // ever see JALRITOException from this method.
                    ex = ex2 as JALRITOException;
                    if (null == ex)
                    {
                        ex = new JALRITOException(ErrorType.ET_EXCEPTION_CAUGHT,
                                            ex2.Message);
                    }
                    throw ex;
                }
                finally
                {
                    // When the catch block ran, `ex` is already set and the finally block throws
                    // that same object. When it did not, only a failure message from DoAction gets
                    // here.
                    if (!String.IsNullOrEmpty(message) || null != ex)
                    {
                        if (null == ex)
                        {
                            ex = new JALRITOException(ErrorType.ET_DEPLOYMENT_FAILED, message);
                        }
                        throw ex;
                    }
                }
            }
        }
    }
}

/*
 * Starts a local HTTP service that checks tokens, then shows the login dialog. When that dialog
 * returns OK, it opens the control form with the API object, session and server name taken from
 * the login form. The service is hosted around one shared PreLoginService instance held in
 * _serviceHost, and the login form reaches it through GetOpenedPreLogonService to set the expected
 * token and user name. If the service fails to open, the error is shown but the app carries on. A
 * later fault aborts the host and offers to start it again.
 */
using System;
using System.Windows.Forms;
using System.ServiceModel;
using CCWUVIntDecl;
using DrariLia;
using System.Configuration;

namespace ObdaNia
{
    static class Program
    {
        private static ServiceHost _serviceHost;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            StartAuthenticationMockService();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            LoginForm loginForm = new LoginForm();

            // Only an OK result goes on to the control form; any other result ends the program.
            DialogResult retVal = loginForm.ShowDialog();
            loginForm.Dispose();
            // if the login was cancelled by the user, exit
            if (DialogResult.OK == retVal)
            {
                ControlForm controlForm = new ControlForm(loginForm.m_ClientAPI, loginForm.m_loginSession, loginForm.m_strServer);
                controlForm.ShowDialog();
                controlForm.Dispose();
            }
        }

        /// <summary>
        /// Gets an object of the opened PreLogonService type
        /// </summary>
        /// <returns></returns>
        public static PreLoginService GetOpenedPreLogonService()
        {
            // Throws only if StartAuthenticationMockService never ran. The host object exists even
            // when Open failed, so the check passes in that case.
            if (_serviceHost == null)
            {
                throw new NullReferenceException("Cannot obtain the [PreLoginService] object as the service host is not available");
            }

            // SingletonInstance is the object passed to the ServiceHost constructor, here the
            // PreLoginService created at startup.
            PreLoginService service = _serviceHost.SingletonInstance as PreLoginService;
            if (service == null)
            {
                throw new NullReferenceException("Cannot obtain the [PreLoginService] object - internal error");
            }

            return service;
        }


        /// <summary>
        /// Starts the web service
        /// </summary>
        private static void StartAuthenticationMockService()
        {
            string serverIP = ConfigurationManager.AppSettings["AuthenticationMockServiceIP"];
            string serverPort = ConfigurationManager.AppSettings["AuthenticationMockServicePort"];

            // Missing or empty settings fall back to host localhost and port 80.
            if (String.IsNullOrEmpty(serverIP))
            {
                serverIP = "localhost";
            }

            if (String.IsNullOrEmpty(serverPort))
            {
                serverPort = "80";
            }

            PreLoginService service = new PreLoginService();
            _serviceHost = new ServiceHost(service, 
                new Uri[] { new Uri(String.Format("http://{0}:{1}/PreLoginService.svc", serverIP, serverPort)) });

            try
            {
                _serviceHost.Open();

                // Faulted is subscribed only after Open succeeds. Each restart builds a new host
                // and subscribes again.
                _serviceHost.Faulted += new EventHandler(_serviceHost_Faulted);
            }
            catch (Exception exc)
            {
                MessageBox.Show(String.Format("Cannot start Authentication Mock Service, error: {0}" + 
                    "\nThe simulator app. will be started anyway.", exc.Message), 
                    "Authentication Mock Service", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The service faulted - likely it can't recover
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void _serviceHost_Faulted(object sender, EventArgs e)
        {
            // Tears down the faulted host before the user chooses. Retry replaces _serviceHost
            // with a fresh host and a new, empty PreLoginService, so any token set earlier is
            // gone.
            _serviceHost.Abort();            

            if (DialogResult.Retry == MessageBox.Show(
                            String.Format("Authentication Mock Service has been entered in error state and cannot recover, error: {0}" + 
                                "\nWould you like to try to re-start the authentication service?", e.ToString()),
                                "Authentication Mock Service",
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Error))
            {
                StartAuthenticationMockService();
            }
        }
    }
}

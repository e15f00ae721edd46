/*
 * Collects login details, checks them in a fixed order and signs in through a client API, either
 * with user name, password and institution or with a token. Each value that passes its check is
 * written to application settings straight away, so a later failed check still leaves the earlier
 * values saved. In token mode a new random token is made whenever that mode is selected or the
 * user name field is left. The token is put both in the text box and on the shared pre-login
 * service. On success the form sets OK, disposes itself and leaves the client API, session and
 * server in its public fields for the caller.
 */
using System;
using System.Windows.Forms;
using CCWUVIntDecl;

namespace ObdaNia
{
    public partial class LoginForm : Form
    {
        /// <summary>
        /// Created on the first login attempt and reused on retries to the same server; a changed
        /// server text gets a new one.
        /// </summary>
        public IClientAPI m_ClientAPI;
        /// <summary>
        /// Server text used when m_ClientAPI was last created. It is compared on each attempt and
        /// updated only after creation succeeds.
        /// </summary>
        private string m_clientAPIServer;
        /// <summary>
        /// Result of the login call; a non-null value is treated as success.
        /// </summary>
        public Object m_loginSession;
        public string m_strServer; // server name or IP address to connect to
        public string m_strUser; // User credentials to be saved in the properties
        public string m_institution;

        public LoginForm()
        {
            InitializeComponent();

            // load the user credentials from the properties
            username_textBox.Text = Properties.Settings.Default.username;
            server_textBox.Text = Properties.Settings.Default.server;
            m_institution = Properties.Settings.Default.institution;
            // An empty saved institution keeps the designer's default text in the box.
            if (m_institution.Length > 0)
            {
                institution_textBox.Text = m_institution;
            }
            webdx_check_box.Checked = Properties.Settings.Default.isWebdx;
            session_check_box.Checked = Properties.Settings.Default.isSession;
        }

        public void Login()
        {
            // Runs the same checks and login as the button, with no sender or event arguments.
            login_button_Click(null, null);
        }

        private void login_button_Click(object sender, EventArgs e)
        {
            // check for username
            if (username_textBox.Text.Length == 0)
            {
                MessageBox.Show("Username is empty!");
                return;
            }

            // save the username to the properties
            m_strUser = username_textBox.Text;
            if (m_strUser != Properties.Settings.Default.username)
            {
                Properties.Settings.Default.username = m_strUser;
                Properties.Settings.Default.Save();
            }

            // check for server
            if (server_textBox.Text.Length == 0)
            {
                MessageBox.Show("Server is empty!");
                return;
            }

            // save the server to the properties
            m_strServer = server_textBox.Text;
            if (m_strServer != Properties.Settings.Default.server)
            {
                Properties.Settings.Default.server = m_strServer;
                Properties.Settings.Default.Save();
            }

            // Token mode skips the institution and password checks and needs only a non-empty
            // token.
            if (Token_radioButton.Checked)
            {
                if (TokenID_textBox.Text.Length == 0)
                {
                    MessageBox.Show("Token ID is empty!");
                    return;
                }
            }
            else
            {
                // check for institution
                if (institution_textBox.Text.Length == 0)
                {
                    MessageBox.Show("Institution is empty!");
                    return;
                }

                m_institution = institution_textBox.Text;
                if (m_institution != Properties.Settings.Default.institution)
                {
                    Properties.Settings.Default.institution = m_institution;
                    Properties.Settings.Default.Save();
                }

                // check for password
                if (password_textBox.Text.Length == 0)
                {
                    MessageBox.Show("Password is empty!");
                    return;
                }
            }

            // save the WEBDX setting
            Properties.Settings.Default.isWebdx = webdx_check_box.Checked;

            // save the SESSION setting
            Properties.Settings.Default.isSession = session_check_box.Checked;

            Properties.Settings.Default.Save();

            // Example: the first attempt to server A creates the API, and a retry to A reuses it.
            // Changing the text to B creates a new one. If creation throws, m_clientAPIServer
            // keeps its old value, so the next attempt tries to create the API again.
            if (null == m_ClientAPI || m_clientAPIServer != server_textBox.Text)
            {
                // Creating it may deploy the viewer first, which can fail.
                try
                {m_ClientAPI = ClientServices.CreateClientAPI(server_textBox.Text);}
                catch (JALRITOException exception)
                {
                    MessageBox.Show(exception.Message);
                    return;
                }
                m_clientAPIServer = server_textBox.Text;
            }

            // Covers the case where creation returned no object without throwing.
            if (null == m_ClientAPI)
            {
                MessageBox.Show("Unable to create Client API object");
                return;
            }

            try
            {
                // The typed user name is stored on the shared service before LoginWithToken runs,
                // so the service answers a matching token with this name.
                if (Token_radioButton.Checked)
                {
                    (Program.GetOpenedPreLogonService()).UserName = username_textBox.Text;
                    m_loginSession = m_ClientAPI.LoginWithToken(TokenID_textBox.Text, username_textBox.Text);
                }
                else
                {
                    m_loginSession = m_ClientAPI.Login(username_textBox.Text, password_textBox.Text, institution_textBox.Text);
                }
                if (m_loginSession != null)
                {
                    // The caller reads OK as success and then takes m_ClientAPI, m_loginSession
                    // and m_strServer.
                    DialogResult = DialogResult.OK;
                    this.Dispose();
                    return;
                }
                MessageBox.Show("Login failed!");
                // Both failure paths re-enable the server box so the server can be changed before
                // the next try.
                server_textBox.Enabled = true;
            }
            catch (JALRITOException)
            {
                MessageBox.Show("Login failed!");
                server_textBox.Enabled = true;
            }
        }

        /// <summary>
        /// Selecting token mode empties and locks the institution and password fields, unlocks the
        /// token box and issues a new token.
        /// </summary>
        private void Token_radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Disable on the Clear on change as well
            institution_textBox.Clear();
            institution_textBox.Enabled = false;
            TokenID_textBox.Enabled = true;
            password_textBox.Clear();
            password_textBox.Enabled = false;

            GenerateAndSetToken();
        }

        /// <summary>
        /// When the selection flips, CheckedChanged fires on both radio buttons, so this handler
        /// and the token handler both run. This one reopens the password fields and clears the
        /// token.
        /// </summary>
        private void UserNamePassword_radioButton_CheckedChanged(object sender, EventArgs e)
        {
            institution_textBox.Enabled = true;
            password_textBox.Enabled = true;
            TokenID_textBox.Clear();
            TokenID_textBox.Enabled = false;
        }

        private void username_textBox_Leave(object sender, EventArgs e)
        {
            GenerateAndSetToken();
        }

        private void deploy_viewer_button_Click(object sender, EventArgs e)
        {
            try
            {
                // A JALRITOException from deployment is shown in a message box, and the form stays
                // open.
                ClientServices.Deploy(server_textBox.Text);
            }
            catch (JALRITOException exception)
            {
                MessageBox.Show(exception.Message);
            }
            
        }

        /// <summary>
        /// Acts only in token mode. The same GUID goes to the text box and to the shared service,
        /// so the shown token is the one the service expects.
        /// </summary>
        private void GenerateAndSetToken()
        {
            if (Token_radioButton.Checked)
            {
                // Change the token ID everytime the user changes the values
                string newAuthToken = Guid.NewGuid().ToString();

                (Program.GetOpenedPreLogonService()).Token = newAuthToken;
                TokenID_textBox.Text = newAuthToken;
            }
        }
    }
}

using System;
using System.Windows.Forms;
using CCWUVIntDecl;

namespace ObdaNia
{
    /// <summary>
    /// The simulator's control window: opens and closes a study context for a study id, searches
    /// the PACS, lists the DICOM storages and shows what the viewer reports back.
    /// </summary>
    public partial class ControlForm : Form
    {
        private IClientAPI m_ClientAPI;
        private object m_session;
        private string m_strServer;
        private object m_viewerId;
        private ContextListener m_listener;

        public ControlForm(IClientAPI clientAPI, object session, string server)
        {
            InitializeComponent();
            m_ClientAPI = clientAPI;
            m_session = session;
            m_strServer = server;
            Text = "ObdaNia - " + server;
            searchType_comboBox.DataSource = Enum.GetValues(typeof(ESearchOnPACS));
            m_ClientAPI.OnPatientStudyChanged += ClientAPI_OnPatientStudyChanged;
        }

        /// <summary>
        /// Adds a line to the event list; the viewer's events arrive on other threads.
        /// </summary>
        private void Log(string line)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(Log), line);
                return;
            }
            events_listBox.Items.Add(line);
            events_listBox.TopIndex = events_listBox.Items.Count - 1;
        }

        /// <summary>
        /// Runs one call of the client API, logging a failure instead of stopping.
        /// </summary>
        private void Call(Action call)
        {
            try
            {
                call();
            }
            catch (JALRITOException ex)
            {
                Log(ex.Type + ": " + ex.Message);
            }
        }

        private void ClientAPI_OnPatientStudyChanged(StudyPatientEventArgs e)
        {
            Log("Patient/study changed: " + e.LastName + " " + e.FirstName + " " + e.PatientMRN +
                " acc=" + e.AccessionNumber + " uid=" + e.StudyInstanceUID + " id=" + e.StudyID);
        }

        private void open_button_Click(object sender, EventArgs e)
        {
            string studyId = studyId_textBox.Text;
            OpenStudyEx openStudy = new OpenStudyEx();
            openStudy.Server = m_strServer;
            openStudy.Session = m_session;
            openStudy.StudyList = new StudyID[] { new StudyID(studyId) };
            openStudy.nStudyOpenMode = (int)StudyOpenMode.MODE_STDUID;
            openStudy.LanguageCode = OpenStudyEx.ServerLanguageCode;
            // The launch parameters that the open request carries.
            foreach (string item in params_listBox.Items)
            {
                string[] param = item.Split(new char[] { '=' }, 2);
                switch (param[0])
                {
                    case "LANGUAGE_ID":
                        int language;
                        if (int.TryParse(param[1], out language)) openStudy.LanguageCode = language;
                        break;
                    case "LIGHTS_ON":
                        openStudy.LightsOn_Flag = param[1] == "0" || param[1].ToLower() == "false" ? UserInterfaceScheme.LightsOff : UserInterfaceScheme.LightsOn;
                        break;
                    case "PATIENTSFOLDER":
                        try { openStudy.PFSetting = (PatientFolderSettings)Enum.Parse(typeof(PatientFolderSettings), param[1], true); }
                        catch (ArgumentException) { }
                        break;
                }
            }

            m_listener = new ContextListener();
            m_listener.strExamId = studyId;
            m_listener.ExportImageToCVIS += (s, args) => Log("Export image: " + ((exportImageInfo)args.Data).Filename + " (" + ((exportImageInfo)args.Data).Label + ")");
            m_listener.ExportMeasurementToCVIS += (s, args) => Log("Export measurement: " + args.Data);
            Call(() =>
            {
                m_viewerId = m_ClientAPI.OpenStudyContext(Text, m_listener, openStudy);
                Log("Opened " + studyId + ", viewer id " + m_viewerId);
            });
        }

        private void close_button_Click(object sender, EventArgs e)
        {
            Call(() =>
            {
                m_ClientAPI.CloseStudyContext(m_viewerId);
                Log("Closed viewer " + m_viewerId);
            });
        }

        private void search_button_Click(object sender, EventArgs e)
        {
            Call(() =>
            {
                m_ClientAPI.SearchByKeyOnPACS(m_session, (ESearchOnPACS)searchType_comboBox.SelectedItem, searchKey_textBox.Text, "");
                Log("Searched " + searchType_comboBox.SelectedItem + " " + searchKey_textBox.Text);
            });
        }

        private void storages_button_Click(object sender, EventArgs e)
        {
            Call(() =>
            {
                DicomStorageCredentials[] storages = m_ClientAPI.GetDicomStorageCredentials(m_session);
                Log(storages.Length + " DICOM storage(s)");
                foreach (DicomStorageCredentials storage in storages)
                {
                    Log("  " + storage.CalledAETitle + "@" + storage.HostName + ":" + storage.Port);
                }
            });
        }

        private void logout_button_Click(object sender, EventArgs e)
        {
            Call(() => m_ClientAPI.Logout(m_session));
            Close();
        }

        private void add_menuItem_Click(object sender, EventArgs e)
        {
            EditParameter(-1, "", "");
        }

        private void edit_menuItem_Click(object sender, EventArgs e)
        {
            string selected = params_listBox.SelectedItem as string;
            if (selected != null)
            {
                string[] param = selected.Split(new char[] { '=' }, 2);
                EditParameter(params_listBox.SelectedIndex, param[0], param[1]);
            }
        }

        private void delete_menuItem_Click(object sender, EventArgs e)
        {
            if (params_listBox.SelectedItem != null) params_listBox.Items.Remove(params_listBox.SelectedItem);
        }

        /// <summary>
        /// Shows the parameter dialog and puts its result at index, or adds it when index is -1.
        /// </summary>
        private void EditParameter(int index, string name, string value)
        {
            using (ParamForm paramForm = new ParamForm(name, value))
            {
                if (paramForm.ShowDialog(this) == DialogResult.OK && paramForm.ParameterName.Length > 0)
                {
                    string item = paramForm.ParameterName + "=" + paramForm.ParameterValue;
                    if (index < 0) params_listBox.Items.Add(item);
                    else params_listBox.Items[index] = item;
                }
            }
        }
    }
}

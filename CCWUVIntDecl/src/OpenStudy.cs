/*
 * Describes a request to open studies in the viewer: the target server, a client session, the
 * studies to load, and display options such as patient folder layout, client mode, UI scheme and
 * tag list. Every property is a plain get/set over a private field with no checks, so values reach
 * the viewer exactly as the caller set them. OpenStudyEx adds language and date settings.
 */
using System;

namespace CCWUVIntDecl
{
    /// <summary>
    /// This class wraps the creation and management of viewer for patient study.
    /// 
    /// The author expect that mulitple visits of a patient can be handled by ClientAPI in the future.
    /// OpenStudy inherits the limited mutliple study capabilties that was imposed during the initial
    /// design, and the MIV Server the is opens first patient will be the MASTER Server till at 
    /// present. The intentional inheritance is required for capacity and future proofing at present.
    /// 
    /// However at present time there is no mechanism to allow for control of a sequeuential opening 
    /// of study to different server. Once OPMaster is established with respect to a MIV server, it will
    /// not change at all in the worst case. 
    /// </summary>
    public  class OpenStudy
    {
        /// <summary>
        /// Stored without any format check; null until set.
        /// </summary>
        private string m_server;
        /// <summary>
        /// Typed as object, so any session representation can be passed; it is not inspected here.
        /// </summary>
        private object m_session;
        /// <summary>
        /// Null until set, and an empty array is accepted. Each entry pairs a study UID with an AE
        /// title.
        /// </summary>
        private StudyID[] m_studyList;

        #region Deprecated
        [Obsolete("This is Deprecated, LanguageCode of OpenStudyEx should be used instead. This is here for backwards computability with Calbeto.")]
        private LanguageID m_languageID;
        #endregion
        private PatientFolderSettings m_patientFolderSetting;
        private UserInterfaceScheme m_lightsOn_Flag;
        private CVISTagList m_tagList;
        /// <summary>
        /// Until set, this holds the enum's zero value, as do the other enum fields.
        /// </summary>
        private EClientMode m_clientMode;
        // Cause to use a secure communcation channel, IsSecured is set to true
        private bool m_isSecured = true;

        /// <summary>
        /// IP address of the designated server
        /// </summary>
        public string Server
        {
            get { return m_server; }
            set { m_server = value; }
        }


        /// <summary>
        /// Session ID of client application.
        /// </summary>
        public object Session
        {
            get { return m_session; }
            set { m_session = value; }
        }


        /// <summary>
        /// A list of StudyIDs that contain two basic information: StudyInstanceUID and AE_Title
        /// </summary>
        public StudyID[] StudyList
        {
            get { return m_studyList; }
            set { m_studyList = value; }
        }

        #region Deprecated

        /// <summary>
        /// This property and OpenStudyEx.LanguageCode are stored separately; setting one does not
        /// change the other.
        /// </summary>
        [Obsolete("This is Deprecated, LanguageCode of OpenStudyEx should be used instead. This is here for backwards computability with Calbeto.")]
        public LanguageID LanguageId
        {
            get { return m_languageID; }
            set { m_languageID = value; }
        }

        #endregion

        /// <summary>
        /// Indicates patient folder display option, 'SEPARATE' or 'VISIT_BASED'.
        /// </summary>
        public PatientFolderSettings PFSetting
        {
            // Like the other setters here, this stores the value as given, without range or null
            // checks.
            get { return m_patientFolderSetting; }
            set { m_patientFolderSetting = value; }
        }

        /// <summary>
        /// Sets the client mode. 
        /// CLIENTMODE_FULLSIZE, which is default one, represents the case that the viewer uses 
        /// its one's styles of window. The feature of full screen mode will be disbaled forcedly.
        /// 
        /// CLIENTMODE_APPLICATION_STYLED indicates the case that the client mode follows the size 
        /// and position of the parent Window. This mode can support the feature of full screen mode.
        /// </summary>
        public EClientMode ClientMode
        {
            get { return m_clientMode; }
            set { m_clientMode = value; }
        }

        /// <summary>
        /// Designate whether all less sesentialial capabilities of viewer will be hidden or not.
        /// Set true to use the full blown capabilites of the Calbeto PACS Viewer.
        /// is set true、 all less essential capabilities of the Viewer will be hidden.
        /// Set false to launch the viewer without nordal image tools or menus.
        /// </summary>
        public UserInterfaceScheme LightsOn_Flag
        {
            get { return m_lightsOn_Flag; }
            set { m_lightsOn_Flag = value; }
        }

        /// <summary>
        ///  Design less viewer. C-VIS tags means patient information not available via DICOM tags.
        /// </summary>
        public CVISTagList TagList
        {
            get { return m_tagList; }
            set { m_tagList = value; }
        }


        /// <summary>
        /// A variable which represents whether the session will be handled by authentication or not.
        /// </summary>
        public bool IsSecured
        {
            // True unless a caller sets it to false.
            get { return m_isSecured; }
            set { m_isSecured = value; }
        }

    }
}

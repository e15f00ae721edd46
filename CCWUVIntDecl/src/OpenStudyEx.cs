/*
 * Adds to OpenStudy a language code, a date format and an open-mode number. It also defines two
 * holders of export data: exportImageInfo for the details of each exported image, and
 * DicomStorageCredentials for a DICOM storage target. Everything here only stores values; nothing
 * validates, converts or sends them.
 */
using System;

namespace CCWUVIntDecl
{
    public class exportImageInfo 
    {
        /* This structure is used for a precise export feature during OpenStudyEx
         */
        private string m_label;
        /// <summary>
        /// Every string field of exportImageInfo is null until it is set.
        /// </summary>
        private string m_description;
        private string m_text;
        private string m_filename;
        private string m_studyUID;

        /// <summary>
        /// Represents the image Label to export
        /// </summary>
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        /// <summary>
        /// Description for the image to export
        /// </summary>
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>
        /// CVIS Text for the image to export
        /// </summary>
        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        /// <summary>
        /// Represents the output filename of the image to export
        /// </summary>
        public string Filename
        {
            get { return m_filename; }
            set { m_filename = value; }
        }

        /// <summary>
        /// Represents image Study UID to export.
        /// </summary>
        public string StudyUID
        {
            get { return m_studyUID; }
            set { m_studyUID = value; }
        }

    }
    /// <summary>
    /// Either Or Export options to configure/specify the export behavior in the new 
    /// exportEx method call for the Viewer. 
    /// </summary>
    public class DicomStorageCredentials
    {
        private String m_HostName;
        private int m_DicomPort; // Valid Port.
        private String m_CalledAETitle; // Possible Host Name

        public String HostName
        {
            get { return m_HostName; }
        }

        public Int32 Port
        {
            get { return m_DicomPort; }
        }

        public String CalledAETitle
        {
            get { return m_CalledAETitle; }
        }

        /// <summary>
        /// The values are fixed from construction and have only getters. The port is not
        /// range-checked and host names are not checked.
        /// </summary>
        public DicomStorageCredentials(String HostName, Int32 Port, String CalledAETitle)
        {
            m_HostName = HostName;
            m_DicomPort = Port;
            m_CalledAETitle = CalledAETitle;
        }
    }



    public class OpenStudyEx : OpenStudy
    {
        /// <summary>
        /// LanguageCode starts at 0, not at this value, so a caller must set -1 explicitly to get
        /// the server's preference.
        /// </summary>
        public const int ServerLanguageCode = -1;


        /// <summary>
        /// A public field with a default of 0; its values have no meaning defined here.
        /// </summary>
        public int nStudyOpenMode;

        private int m_languageCode;
        /// <summary>
        /// Null until set.
        /// </summary>
        private string m_dateFormat;

        /// <summary>
        /// Gets/Sets the language preference of Client which will be used to launch the viewer to
        /// localize the UI.
        /// LanguageCode is introduced by MIVCS2.0.0 or later, whereas LanguageID is deprecated.
        /// Always use LanguageCode, since it contains all the previous upper compatible LID's and 
        /// provide a option to leverage on the server's UI language support.
        /// If the LanguageCode set to the 'ServerLanguageCode' (-1), ClientAPI will launch the 
        /// viewer with Preference setting in MIV Server.
        /// 
        /// </summary>
        public int LanguageCode
        {
            get { return m_languageCode; }
            set { m_languageCode = value; }
        }

        /// <summary>
        /// Gets/Sets Date format setting based on the client's preference.
        /// The valid value for this parameter are "mm/dd/yyyy", "yyyy/mm/dd", "dd/mm/yyyy"
        /// The request string of format "yyyy/mm/dd", "yyyy/dd/mm", "yyyy/mm/dd" is acceptable.
        /// Capital letter or small letter are both Ok. For example, "MM/DD/YYYY" and "mm/dd/yyyy"
        /// are all acceptable.
        /// Using the spaces like "dd / mm / yyyy" is never acceptable.
        /// Does not matter what kind of presentation format is chosen by patient(client), the storage
        /// and internal processing format is always based on "YYYYMMDD" in order to use the generic
        /// string processing functions.
        /// </summary>
        public string DateFormat
        {
            //if the dateformat string is not piped through, then the default
            // US date format will be mm/dd/yyyy or MM/DD/YYYY.
            //Does not matter what kind of presentation foramt, the storage 
            // and internal processing format is always "YYYYMMDD"
            get{ return m_dateFormat;}
            // The setter stores the string as given and checks none of the formats described
            // above.
            set { m_dateFormat = value; }
        }
    }
}

/*
 * Pairs a study instance UID with a DICOM AE title to identify one study in OpenStudy.StudyList.
 * The shorter constructors chain to the two-argument one and fill any missing part with
 * String.Empty rather than null.
 */
using System;

namespace CCWUVIntDecl
{
    /// <summary>
    /// Defines a basic structure of StudyID. This class presumes that both 'StudyInstanceUID' and 
    /// 'AE_Title' are provided for all patients.
    /// </summary>
    public class StudyID
    {
        private string m_studyInstanceUID;
        private string m_AE_Title;

        /// <summary>
        /// Gets/sets StudyInstanceUID
        /// </summary>
        public string StudyInstanceUID
        {
            // Like DicomAE_Title, the setter accepts null even though the constructors never
            // produce it.
            get { return m_studyInstanceUID; }
            set { m_studyInstanceUID = value; }
        }

        /// <summary>
        /// Gets/sets AE_Title
        /// </summary>
        public string DicomAE_Title
        {
            get { return m_AE_Title; }
            set { m_AE_Title = value; }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public StudyID()
            : this(String.Empty, String.Empty)
        {
        }

        /// <summary>
        /// This constructor initializes the variable 'StudyInstanceUID' with the infomation given by 
        /// the parameter 'dicomStudyInstanceUID'.
        /// The variable 'AE_Title' will be filled with String.Empty value.
        /// </summary>
        /// <param name="dicomStudyInstanceUID">DICOM StudyInstanceUID value</param>
        public StudyID(string dicomStudyInstanceUID)
            : this(dicomStudyInstanceUID, String.Empty )
        {
        }


        /// <summary>
        /// The value of StudyInstanceUID is given to Viewer. Frequently, this method is called to 
        /// load the default key patient into Viewer.
        /// </summary>
        /// <param name="dicomStudyInstanceUID">Study InstanceUID</param>
        /// <param name="dicomAE_Title">AE Title</param>
        public StudyID(string dicomStudyInstanceUID, string dicomAE_Title)
        {
            // Both values are stored as given, without any format check.
            m_studyInstanceUID = dicomStudyInstanceUID;
            m_AE_Title = dicomAE_Title;
        }
    }
}

using System;

namespace CCWUVIntDecl
{
    /// <summary>
    /// Declares C-VIS tag items.
    /// C-VIS provides information related to patient not available via DICOM tags. This can be applied to 
    /// many applications such as hospital.
    /// </summary>
    public class CVISTagList
    {
        private string[] m_labelList;
        private string[] m_descriptionList;
        private Int16 m_length;
        private bool m_isListValid;

        /// <summary>
        /// Gets/sets labelList.
        /// labelList means 'Tags'.
        /// </summary>
        public string[] LabelList
        {
            get { return m_labelList; }
            set
            {
                m_labelList = value;
                CheckAndSetListValidation();
            }
        }

        /// <summary>
        /// Gets/sets descriptionList.
        /// descriptionList means 'Values' corresponding to 'Tags'.
        /// </summary>
        public string[] DescriptionList
        {
            get { return m_descriptionList; }
            set
            {
                m_descriptionList = value;
                CheckAndSetListValidation();
            }
        }

        /// <summary>
        /// The number of element in list of labelList and descriptionList.
        /// </summary>
        public Int16 Length
        {
            get { return m_length; }
        }

        /// <summary>
        ///  When labelList and desrciptionList has valid values set by the client applications, 
        ///  which indicates that the length of list is not zero, the value of isValid is true.
        /// </summary>
        public bool IsValid
        {
            get { return m_isListValid; }
        }

        private void CheckAndSetListValidation()
        {
            if (null != m_descriptionList 
                && null != m_labelList
                && m_descriptionList.Length == m_labelList.Length
                && m_descriptionList.Length > 0)
            {
                m_length = (Int16)m_descriptionList.Length;
                m_isListValid = true;
            }
            else
            {
                m_length = 0;
                m_isListValid = false;
            }
        }
    }
}

using System;
using LineshaftDotMedHelper;

namespace AlveVia
{
    class OpenExam
    {
        #region Members
        /// <summary>
        /// Every read and write of the fields below goes through this lock.
        /// </summary>
        readonly public Object m_ExamLock = new Object();
        public LineshaftDotMedHelper.DotMedAdapter.WorklistItem m_StudyItem = new LineshaftDotMedHelper.DotMedAdapter.WorklistItem();
        long m_nInstanceId;
        ViewerContext m_OpenExamContext = null;
        #endregion

        #region C/D
        /// <summary>
        /// constructor
        /// </summary>
        public OpenExam()
        {
            lock (m_ExamLock)
            {
                // Starts at 1, so the first item ID given by SetCurrentExam is "2".
                m_nInstanceId = 1;
            }
        }
        #endregion

        #region Func
        /// <summary>
        /// Set the current open exam context
        /// </summary>
        /// <param name="oContext"></param>
        public void SetExamContext(ViewerContext oContext)
        {
            lock (m_ExamLock)
            {
                m_OpenExamContext = oContext;
            }
        }
		
		/// <summary>
        /// Reset the current open exam context
        /// </summary>
		public void ResetExamContext()
        {
            lock (m_ExamLock)
            {
                m_OpenExamContext = null;
            }
        }

		/// <summary>
        /// Retrieves the selected mv exam frm id
        /// </summary>
        /// <param name="strId"></param>
        /// <returns></returns>
        public string GetExamfrmId(string strId)
        {
            lock (m_ExamLock)
            {
                string strExamId = string.Empty;
                if (strId.Length > 0)
                {
                    // Only the ID from the most recent SetCurrentExam matches; older IDs give an
                    // empty string.
                    if (strId.Equals(m_StudyItem.itemID))
                    {
                        strExamId = m_StudyItem.exam.id;
                    }
                }        
                return strExamId;
            }
        }

        /// <summary>
        /// Checks the validity of Context Ident already present in the current CM Container
        /// </summary>
        /// <param name="strContextIdent"></param>
        /// <returns></returns>
        public bool CheckValidContextIdent(string strContextIdent)
        {
            lock (m_ExamLock)
            {
                // Empty input is always rejected, even though the item ID starts empty before any
                // exam is set.
                if (strContextIdent.Length > 0)
                {
                    if (strContextIdent.Equals(m_StudyItem.itemID))
                    {
                        return true;
                    }

                }

                return false;                
            }
        }

        /// <summary>
        /// Retrieves the current mv exam details
        /// </summary>
        /// <returns></returns>
        public ViewerContext GetExamContext()
        {
            lock (m_ExamLock)
            {
                return m_OpenExamContext;
            }
        }

        /// <summary>
        /// Set the current selected exam details
        /// </summary>
        /// <param name="strExam"></param>
        public void SetCurrentExam(string strExam, int nStdType)
        {
            lock (m_ExamLock)
            {
                // Each call creates a fresh ID, which invalidates any ID handed out earlier.
                m_StudyItem.itemID = ++m_nInstanceId + "";
                // Replaced with a new object rather than changed in place, so references taken
                // earlier keep the old values.
                m_StudyItem.exam = new LineshaftDotMedHelper.DotMedAdapter.Exam();                
                m_StudyItem.exam.id = strExam;   
                // No range check; any int is cast to the enum as it is.
                m_StudyItem.exam.stdType = (LineshaftDotMedHelper.DotMedAdapter.EStudyType)nStdType;
            }
        }

        /// <summary>
        /// retrieves the stdType Category from the string stdType
        /// </summary>
        /// <param name="stdType"></param>
        /// <returns></returns>
        private LineshaftDotMedHelper.DotMedAdapter.EStudyType GetStdType(string stdType)
        {
            switch (stdType)
            {
                case "ACC":
                    return DotMedAdapter.EStudyType.ACC;                    
                case "NCD":
                    return DotMedAdapter.EStudyType.NCD;                    
                case "UID":
                    return DotMedAdapter.EStudyType.UID;                    
                // Unknown text maps to NCD, the same as "NCD".
                default:
                    return DotMedAdapter.EStudyType.NCD;                    
            }     
        }

        /// <summary>
        /// Clears the current exam context
        /// </summary>
        public void ClearExamContext()
        {
            lock (m_ExamLock)
            {
                m_OpenExamContext = null;
            }
        }

        #endregion
    }
}

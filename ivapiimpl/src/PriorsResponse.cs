using ivapi;
namespace ivapiimpl
{
    internal class PriorsResponse
    {
        private ivapi.StudyID m_id;
        public string m_ncds;
        public string m_priors;


        /// <summary>
        /// Only StudyID studies use the study ID as the NCDS; any other type leaves m_ncds
        /// empty.
        /// </summary>
        public PriorsResponse( ivapi.StudyID id )
        {
            m_id = id;
            m_priors = string.Empty;
            
            // If we are a normal study, get the NCDS
            if( id.Type == EStudyType.StudyID )
            {
                m_ncds = id.ID;
            }
            else
            {
                m_ncds = string.Empty;
            }
        }
    }
}

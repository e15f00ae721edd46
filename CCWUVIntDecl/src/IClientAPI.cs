// C# equivalent of com interface ClientAPI from CVLibAPIs.idl

namespace CCWUVIntDecl
{
    /// <summary>
    /// Session and viewer handles are typed as object, so callers treat them as opaque and pass
    /// them back into Logout, SearchByKeyOnPACS, GetDicomStorageCredentials and CloseStudyContext.
    /// </summary>
    public interface IClientAPI
    {
        object Login( string userName, string password, string intitution );
        object LoginWithToken( string token, string userName );
        void Logout( object sessionId );

        /// <summary>
        /// The listener passed here receives the context's image and measurement export callbacks.
        /// </summary>
        object OpenStudyContext( string viewerName, IContextListener listener, OpenStudy openStudyInfo );
        void SearchByKeyOnPACS( object sessionId, ESearchOnPACS searchType, string searchKey, string sSearchCriteria );

        void CloseStudyContext( object viewerId );
        DicomStorageCredentials[] GetDicomStorageCredentials( object sessionId );

        event OnMultiStudiesNotification OnPatientStudyChanged;

    }
}

//C# equivalent of SessionId idl

namespace CCWUVIntDecl
{
    public interface ISessionID
    {
        string ID
        {
            get;
        }

        string ExID
        {
            get;
        }

        /// <summary>
        /// Callers check this before using ID or ExID.
        /// </summary>
        bool Valid();
        string SessionEx();
    }
}

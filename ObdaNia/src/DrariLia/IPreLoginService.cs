using System.ServiceModel;

namespace DrariLia
{
    /// <summary>
    /// The authentication mock service the viewer server asks to check a login token.
    /// </summary>
    [ServiceContract]
    interface IPreLoginService
    {
        /// <summary>
        /// Returns the user name the token was issued for, or null if it is not valid.
        /// </summary>
        [OperationContract]
        string AuthenticateWithToken(string token);
    }
}

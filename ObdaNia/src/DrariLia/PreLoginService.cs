/*
 * Holds one expected token and one user name, both set from outside, and offers a service call
 * that returns that user name only when the caller presents the same token. The service behavior
 * keeps a single shared instance and lets calls run at the same time, so whatever sets Token and
 * UserName on that instance changes the answer for every later call.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;

namespace DrariLia
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class PreLoginService : IPreLoginService
    {
        public string UserName { get; set; }
        public string Token { get; set; }

        #region IPreLoginService Members

        /// <summary>
        /// Will compare the token passed as parameter to validate
        /// </summary>
        /// <param name="token"></param>
        /// <returns>Returns null or empty string if not validated, otherwise returns the username</returns>
        public string AuthenticateWithToken(string token)
        {
            Trace.WriteLine("[AuthenticateWithToken] API was invoked with a token parameter value");
            Trace.WriteLine(String.Format("Original Token value set:[{0}]", !String.IsNullOrEmpty(this.Token)));

            // An unset Token fails every call, whatever is passed in. The comparison ignores case,
            // so "abc" matches a stored "ABC".
            if (!String.IsNullOrEmpty(Token) && Token.Equals(token, StringComparison.OrdinalIgnoreCase))
            {
                Trace.WriteLine(String.Format("[AuthenticateWithToken] API - authentication OK, username to return:[{0}]", UserName));
                return UserName;
            }
            else
            {
                Trace.WriteLine("[AuthenticateWithToken] API - authentication failed");
                return null;
            }
        }


        #endregion
    }
}

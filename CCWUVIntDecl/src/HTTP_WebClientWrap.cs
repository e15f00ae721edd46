/*
 * Sends an HTTP GET or POST through an HttpBaseClass with a header collection the caller fills
 * through the indexer, and reports the outcome as a boolean plus the text in ErrorMessage instead
 * of throwing. Only an OK status counts as success; other statuses and exceptions close the
 * response and record a message. The caller owns the response handed back on success and must
 * close it.
 */
using System;
using System.Collections.Specialized;
using System.Net;

namespace CCWUVIntDecl
{
    public class HTTP_WebClientWrap : IDisposable
    {
        #region Instance member declarations

        /// <summary>
        /// Sent with every request; filled through the string indexer.
        /// </summary>
        private NameValueCollection     m_requestHeader;
        private HttpBaseClass           m_httpBaseClass;
        private bool                    m_disposed;

        #endregion


        public HttpBaseClass HttpBaseClass
        {
            get { return m_httpBaseClass; }
        }

        /// <summary>
        /// Set on each failure and never reset by a later success, so it holds the latest failure
        /// text.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return m_errMessage;
            }
        }
        /// <summary>
        /// An unsupported type given to the setter is ignored and the previous type kept.
        /// </summary>
        public string RequestType
        {
            get { return m_requestType; }
            set { SetRequestType(value); }
        }

        public string this[string headerItem]
        {
            // NameValueCollection returns null for a header that was never set.
            get { return m_requestHeader[headerItem]; }
            set { m_requestHeader[headerItem] = value; }
        }

        public HTTP_WebClientWrap()
            : this(String.Empty, "GET")
        {
        }

        public HTTP_WebClientWrap(string serverIP_Address)
            : this(serverIP_Address, "GET")
        {
        }

        private string m_requestType = String.Empty;
        private string m_errMessage = String.Empty;

        public HTTP_WebClientWrap(string serverIP_Address, string requestType)
        {
            m_httpBaseClass = new HttpBaseClass(String.Empty,
                                    String.Empty,
                                    String.Empty,
                                    8050,
                                    String.Empty);

            m_requestHeader = new NameValueCollection();

            // Any type other than GET or POST, in any case, falls back to GET.
            if (!SetRequestType(requestType))
            {
                m_requestType = "GET";
            }

        }

        /// <summary>  
        /// Send the HTTP request and then gets the HttpWebResonse as well as body response if its value is valid
        /// </summary>  
        /// <param name="URI">Address of the request</param>  
        /// <param name="refResponse">Response returned</param>  
        /// <param name="bodyResponse">Body of the response</param>  
        /// <returns>Returns true if the server answered with status OK</returns>  
        public bool SendRequestRcvResponse(string URI,
                                            out HttpWebResponse refResponse,
                                            ref string bodyResponse)
        {
            bool requestSucceeded = false;

            refResponse = null;
            // An empty or null URI returns false without setting ErrorMessage.
            if (!string.IsNullOrEmpty(URI))
            {

                try
                {
                    HttpWebRequest webRequest = m_httpBaseClass.CreateWebRequest(URI,
                                                                                m_requestHeader,
                                                                                m_requestType,
                                                                                false);
                    refResponse = (HttpWebResponse)webRequest.GetResponse();

                    // Any status other than OK, redirects included, is a failure, and the response
                    // is closed and not returned.
                    if (HttpStatusCode.OK == refResponse.StatusCode) 
                    {
                        requestSucceeded = true;
                        // The body is read only when the caller passes a non-null string, such as
                        // string.Empty; passing null skips reading it.
                        if (null != bodyResponse)
                        {
                            bodyResponse = m_httpBaseClass.GetResponseBody(refResponse);
                        }
                    }
                    else 
                    {
                        int errCode = (int)refResponse.StatusCode;

                        m_errMessage = String.Format("HTTP_WebClientWrap Error(): ErrorCode = {0}.",
                                                    errCode);
                        refResponse.Close();
                        refResponse = null;
                    }
                }
                catch (Exception ex)
                {
                    // HttpWebRequest.GetResponse throws WebException for error statuses, so those
                    // failures end up here with the full exception text.
                    m_errMessage = String.Format("HTTP_WebClientWrap Exception(): {0}",
                                                ex.ToString());
                    if (null != refResponse)
                    {
                        refResponse.Close();
                        refResponse = null;
                    }

                }
            }

            return requestSucceeded;
        }

        private bool SetRequestType(string requestType)
        {
            bool isSet = false;

            if (!String.IsNullOrEmpty(requestType))
            {
                // Matching ignores case: "post" is stored as "POST".
                string type = requestType.ToUpper();
                switch (type)
                {
                    case "GET":
                    case "POST":
                        isSet = true;
                        m_requestType = type;
                        break;
                }
            }

            return isSet;
        }

        private void SetErrorMessage(string errMessage)
        {
            if (!String.IsNullOrEmpty(errMessage))
            {
                m_errMessage = errMessage;
            }
        }

         #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // m_disposed makes a second Dispose, or the finalizer after Dispose, do nothing.
            lock (this) // make it thread-safe
            {
                if (!m_disposed)
                {
                    if (null != m_requestHeader)
                    {
                        m_requestHeader.Clear();
                        m_requestHeader = null;
                    }

                    m_errMessage = null;

                    if (null != m_httpBaseClass)
                    {
                        m_httpBaseClass.Dispose();
                        m_httpBaseClass = null;
                    }

                    m_requestType = null;

                    m_disposed = true;
                }

            }
        }

        #endregion

        /// <summary>
        /// GC.SuppressFinalize in Dispose keeps this from running after an explicit Dispose.
        /// </summary>
        ~HTTP_WebClientWrap()
        {
            Dispose(false);
        }


    }
}

/*
 * Builds and runs HttpWebRequests with custom headers, an optional proxy and Basic credentials,
 * and reads responses as text or bytes. CreateWebRequest turns a NameValueCollection into request
 * headers and empties the collection afterwards. Automatic redirects are off, so GetRedirectURL
 * and GetFinalResponse handle a redirect as a separate step. The byte overload of GetResponseBody
 * keeps the response stream open between calls and counts bytes, so a large body can be read in
 * pieces. That stream is the only resource held, and CloseOpenedDataStream or Dispose releases it.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace CCWUVIntDecl
{
    /// <summary>
    /// This class encapsulates the following basic HTTP requests
    /// 1. GET
    /// 2. POST
    /// </summary>
    public class HttpBaseClass : IDisposable
    {
        /// <summary>
        /// The user name and password are sent only when a request is built with NwCred true.
        /// </summary>
        private string          m_userName;
        private string          m_userPassword;
        private string          m_proxyServer;
        private int             m_proxyPort;
        /// <summary>
        /// The POST body is ASCII-encoded by BuildReqStream; GET requests never use it.
        /// </summary>
        private string          m_httpRequest;
        /// <summary>
        /// Stays open between calls to the byte overload of GetResponseBody until the whole body
        /// has been read.
        /// </summary>
        private Stream          m_openedDataStream;
        /// <summary>
        /// Total bytes read so far from m_openedDataStream. When it reaches ContentLength, the read
        /// is finished.
        /// </summary>
        private int             m_openedStreamOffset;
        private bool            m_disposed;

        /// <summary>  
        /// Constructor  
        /// </summary>  
        /// <param name="HttpUserName">(Required) The user name used to login myImageVault website.</param>  
        /// <param name="HttpUserPassword">(Required) The user password used to login myImageVault  website</param>  
        /// <param name="HttpProxyServer">(Optional) Specified value is used to pass the given network proxy server before connecting to myImageVault  website. null can be accepted as the value.</param>  
        /// <param name="HttpProxyPort">(Required) Specified value is used to pass the given network proxy port to the myImageVault  website</param>  
        /// <param name="HttpRequest">(Required for POST, ignored for GET) The request body required to POST certain request </param>  
        public HttpBaseClass(string HttpUserName,
                                string HttpUserPassword,
                                string HttpProxyServer,
                                int HttpProxyPort,
                                string HttpRequest)
        {
            m_userName = HttpUserName;
            m_userPassword = HttpUserPassword;
            m_proxyServer = HttpProxyServer;
            m_proxyPort = HttpProxyPort;
            m_httpRequest = HttpRequest;
            m_openedDataStream = null;
            m_openedStreamOffset = 0;
            m_disposed = false;

        }

        /// <summary>  
        /// A function which handles HttpWebRequest creation task  
        /// </summary>  
        /// <param name="uri">(Required) The value which is used to specify the Uri of the request</param>  
        /// <param name="collHeader">(Required) The request header information described in NameValueCollection encapsulation</param>  
        /// <param name="RequestMethod">(Required &amp; Known HTTP Request Method) The Request Method</param>  
        /// <param name="NwCred">(Required) If Network credential validation is required, this is set true</param>  
        /// <returns>Returns created HttpWebRequest object</returns>  
        public virtual HttpWebRequest CreateWebRequest(string uri,
                                                    NameValueCollection collHeader,
                                                    string RequestMethod,
                                                    bool NwCred)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            // With KeepAlive off, each request uses a new connection.
            request.KeepAlive = false;
            request.Method = RequestMethod;

            // Generate header information
            int numHeader = collHeader.Count;
            for (int i = 0; i < numHeader; i++)
            {
                // Add the specified request header to the request  
                string key = collHeader.Keys[i];
                string value = collHeader[i];

                // HttpWebRequest rejects User-Agent and Accept in Headers.Add because they are
                // restricted headers, so those two are set through their properties instead.
                if (!DoesRelatedToSpecialKey(key))
                {
                    // 
                    // Set some standard HTTP 1.1 headers
                    //
                    request.Headers.Add(key, value);
                }
                else
                {
                    //
                    // Set some reserved HTTP 1.1 headers
                    //
                    SetSpecialKey(request, key, value);
                }
            }

            // Set some reserved HTTP 1.1 headers
            request.ContentType = "text/html";

            // Use  the specified proxy server
            if (!string.IsNullOrEmpty(m_proxyServer))
            {
                // A proxy is used only when a server name is given; the port is taken as it is.
                request.Proxy = new WebProxy(m_proxyServer, m_proxyPort);
            }

            // Redirects are not followed, so a 3xx response reaches the caller, and GetRedirectURL
            // reads its Location header.
            request.AllowAutoRedirect = false;

            // if request requires authentication
            // Enable this when the strict identification is required
            if (NwCred)
            {
                CredentialCache myCredentialCache = new CredentialCache();

                // The credential is registered only for this exact URI and the Basic scheme.
                myCredentialCache.Add(new Uri(uri), "Basic", new NetworkCredential(m_userName, m_userPassword));
                request.Credentials = myCredentialCache;
            }
            //Clear the stored formatted Header value
            collHeader.Clear();

            // The caller's header collection is returned empty, so it must be filled again before
            // it is used for another request.
            return request;

        }

        /// <summary>  
        /// A function which handles removed URI for the moved webpage by the 300 series response  
        /// </summary>  
        /// <param name="webresponse">(Required) HttpWebResponse object</param>  
        /// <param name="Cookie">(Out) Will be filled with the ASP.NET Session Id</param>  
        /// <returns>Returns redirected URL</returns>  
        public virtual string GetRedirectURL(HttpWebResponse webresponse, ref string Cookie)
        {
            string ReceivedURL = "";

            // Extract the request header collection
            WebHeaderCollection myHeaders = webresponse.Headers;

            // Redirect and Found are the same 302 value, and Moved and MovedPermanently the same
            // 301. Any other status, such as 303 or 307, gives an empty URL.
            if (
                webresponse.StatusCode == HttpStatusCode.Redirect ||
                webresponse.StatusCode == HttpStatusCode.Found ||
                webresponse.StatusCode == HttpStatusCode.MovedPermanently ||
                webresponse.StatusCode == HttpStatusCode.Moved
                )
            {
                //initialize redirected uri
                ReceivedURL = myHeaders["Location"];

                //Remove unwanted space in the data for further uri process      
                ReceivedURL = ReceivedURL.Trim();
            }// End if

            // Cookie is changed only when the response sets one; otherwise the caller's value is
            // left as it was.
            if (myHeaders["Set-Cookie"] != null)
            {
                //Store the AppSeesion into Cookie
                Cookie = myHeaders["Set-Cookie"];
            }// End if

            return ReceivedURL;
        }

        /// <summary>  
        /// A function which handles http request to retrieve the final server response  
        /// </summary>  
        /// <param name="ReUri">(Required) Redirected URI</param>  
        /// <param name="Cookie">(Required) ASP.NET Session Id</param>  
        /// <param name="RequestMethod">(Required &amp; Known HTTP Request Method) The Request Method</param>  
        /// <param name="NwCred">(Required) If Network credential validation is required, this is set true</param>  
        /// <returns>Returns the final server response decoded with code page 1252</returns>  
        public virtual string GetFinalResponse(string ReUri, string Cookie, string RequestMethod, bool NwCred)
        {
            NameValueCollection collHeader = new NameValueCollection();
            // Cookie must not be null; an empty string means no Cookie header is sent.
            if (0 < Cookie.Length)
            {
                collHeader.Add("Cookie", Cookie);

            }

            HttpWebRequest request = CreateWebRequest(ReUri, collHeader, RequestMethod, NwCred);

            // This is an add-on method to generate request stream; a GET carries no body
            if ("POST" == RequestMethod.ToUpper() && null != m_httpRequest)
            {
                // A body is written only for POST requests that have one.
                BuildReqStream(ref request);
            }

            Encoding encoding = System.Text.Encoding.GetEncoding(1252);

            // GetResponse throws WebException for error statuses. The using blocks release the
            // response and the reader even when reading fails.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader readStream = new StreamReader(response.GetResponseStream(), encoding))
            {
                return readStream.ReadToEnd();
            }
        }

        /// <summary>  
        /// A function which handles response  
        /// </summary>  
        /// <param name="webresponse">(Required) HttpWebResponse object</param>  
        /// <returns>Return content of response</returns>  
        public virtual string GetResponseBody(HttpWebResponse webresponse)
        {
            string responseBody = string.Empty;
            // The text overload always asks for a new response stream and ignores
            // m_openedDataStream. It decodes as UTF-8 whatever content type the response states.
            Stream stream = webresponse.GetResponseStream();
            if (null != stream)
            {

                Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader readStream = new StreamReader(stream, encoding);

                responseBody = readStream.ReadToEnd();
                // Closing the reader also closes the response stream.
                readStream.Close();
            }

            return responseBody;
        }

        /// <summary>  
        /// A function which handles response in bytes  
        /// </summary>  
        /// <param name="webresponse">(Required) HttpWebResponse object</param>  
        /// <param name="responseData">(Inout) The response in bytes</param>  
        /// <param name="needContinue">(Out) To know whether additional reading is need</param> 
        /// <returns>Return true if all of response content has been read, otherwise return false</returns>  

        public virtual bool GetResponseBody(HttpWebResponse webresponse, 
                                            ref byte[] responseData, 
                                            ref bool needContinue)
        {
            bool done = false;
            // The stream from the first call is reused until the body is done, so calls for
            // another response must wait until then or until CloseOpenedDataStream is called.
            if (null == m_openedDataStream)
            {
                m_openedDataStream = webresponse.GetResponseStream();
            }

            if (null != m_openedDataStream)
            {
                // 
                // Each iteration will represent each chunk that can be gathered from the network.
                //
                int readCount = (int)webresponse.ContentLength;
                // ContentLength is -1 when the length is unknown. In that case the rest of the
                // stream is copied in one call and the result replaces the caller's buffer.
                if (0 > readCount)
                {
                    // Unknown length, as in a chunked answer: the rest of the body is read to its end.
                    MemoryStream body = new MemoryStream();
                    m_openedDataStream.CopyTo(body);
                    responseData = body.ToArray();
                    needContinue = false;
                    CloseOpenedDataStream();
                    return true;
                }

                // A null buffer is sized to the whole body, so one call reads everything; for
                // example, ContentLength 5000 gives a 5000-byte buffer. A smaller caller buffer
                // caps each call at its own length.
                if (null == responseData)
                {
                    responseData = new byte[readCount];
                }
                else if (readCount > responseData.Length)
                {
                    // Make room for it...
                    readCount = responseData.Length;
                }

                // Each call fills the buffer from its start; m_openedStreamOffset counts the bytes
                // read from the stream so far.
                int numBytesRead = 0;
                int bufferOffset = 0;
                // The loop ends when Read returns 0. That happens once readCount has dropped to 0
                // or the stream has ended. Each call writes from the start of the buffer.
                while (0 < (numBytesRead = m_openedDataStream.Read(responseData, bufferOffset, readCount)))
                {
                    bufferOffset += numBytesRead;
                    m_openedStreamOffset += numBytesRead;
                    // Example: 5000 bytes into a 2048-byte buffer. Calls one and two each fill the
                    // buffer (offset 2048, then 4096, with needContinue true). Call three reads
                    // 904 bytes (offset 5000, done), and only the first 904 bytes of the buffer
                    // are new.
                    needContinue = (numBytesRead < readCount) ? false : true;

                    readCount -= numBytesRead;
                }

                // When all bytes have been counted, the stream is closed and the offset reset, so
                // the next call starts on a new response.
                if (m_openedStreamOffset == (int)webresponse.ContentLength)
                {
                    needContinue = false;
                    done = true;
                    m_openedDataStream.Close();
                    m_openedDataStream = null;
                    m_openedStreamOffset = 0;
                }
            }

            return done;
        }

        /// <summary>
        /// Drops a partly read body, so the next byte read asks the response for a new stream.
        /// </summary>
        public virtual void CloseOpenedDataStream()
        {
            if (null != m_openedDataStream)
            {
                m_openedDataStream.Close();
                m_openedDataStream = null;
                m_openedStreamOffset = 0;
            }

        }

        /// <summary>
        /// Checks related to some special keys
        /// </summary>
        private bool DoesRelatedToSpecialKey(string specialKey)
        {
            bool related = false;

            if (!string.IsNullOrEmpty(specialKey))
            {
                //
                // A list of reserved headers
                //
                switch (specialKey)
                {
                    // Only these two names are routed to SetSpecialKey; every other header goes
                    // through Headers.Add.
                    case "User-Agent":
                    case "Accept":
                        related = true;
                        break;
                }
            }

            return related;
        }

        private bool SetSpecialKey(HttpWebRequest webRequest, string key, string keyValue)
        {
            bool isSet = false;

            // An empty value is skipped, so the request keeps its default User-Agent or Accept.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(keyValue))
            {
                //
                // Set some reserved HTTP headers
                //
                switch (key)
                {
                    case "User-Agent":
                        webRequest.UserAgent = keyValue;
                        break;

                    case "Accept":
                        webRequest.Accept = keyValue;
                        break;
                }
            }

            return isSet;
        }

        /// <summary>  
        /// This method processes HTTP POST only. It generates request stream  
        /// </summary>  
        /// <param name="webRequest">The request to which the request body is written</param>  
        private void BuildReqStream(ref HttpWebRequest webRequest)
        {
            // Encoding.ASCII turns any character outside ASCII into '?'.
            byte[] requestBytes = Encoding.ASCII.GetBytes(m_httpRequest);

            // ContentLength has to be set before GetRequestStream is called.
            webRequest.ContentLength = requestBytes.Length;
            Stream RequestWriteStream = webRequest.GetRequestStream();
            RequestWriteStream.Write(requestBytes, 0, requestBytes.Length);
            RequestWriteStream.Close();
        }

        /// <summary>
        /// Dispose all allocated resources
        /// </summary>
        public void Dispose() 
        { 
            Dispose(true); 
            GC.SuppressFinalize(this); 
        } 

        protected virtual void Dispose(bool disposing) 
        { 
            // Closes a stream left open by an unfinished byte read; later calls do nothing.
            if (false == m_disposed) 
            { 
                if (null != m_openedDataStream) 
                { 
                    m_openedDataStream.Close(); 
                    m_openedDataStream = null; 
                    m_openedStreamOffset = 0; 
                }

                m_disposed = true; 
            } 
        }

        /// <summary>
        /// Runs the same cleanup if Dispose was never called.
        /// </summary>
        ~HttpBaseClass() 
        { 
            Dispose(false); 
        } 

    }

}

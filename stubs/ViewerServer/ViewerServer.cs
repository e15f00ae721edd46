// Stand-in for the viewer server, whose HTTP servlets are not to be had here. It listens on
// 127.0.0.1 at the port given on its command line and answers the servlets the viewer API calls
// (getoncall, getsessionbytoken, getoncallbysession, getpriors, studylist, modifystudy) from the
// users and studies of a data file (viewer-data.ini beside it, or the file named after the port).
// Errors go in the response headers error_code and error_message, the first headers of the answer.
// A token login is checked with the simulator's authentication mock service (AuthenticateWithToken)
// when its address is given, otherwise with the user's token in the data file. Given a certificate
// (a PKCS#12 file without password), it also answers HTTPS on the same port, which the viewer
// deployment uses for the files of the downloads folder beside it (/downloads/...).
//   usage: ViewerServer.exe <port> [data file] [authentication service address] [certificate]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Threading;

namespace ViewerServer
{
    /// <summary>The contract of the simulator's authentication mock service.</summary>
    [ServiceContract]
    interface IPreLoginService
    {
        [OperationContract]
        string AuthenticateWithToken(string token);
    }

    class Answer
    {
        public readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public string Body = "";
        /// <summary>A file's bytes, sent as they are instead of Body.</summary>
        public byte[] Content;
        public string Status = "200 OK";

        public static Answer Error(int code, string message)
        {
            var answer = new Answer();
            answer.Headers.Add(new KeyValuePair<string, string>("error_code", code.ToString()));
            answer.Headers.Add(new KeyValuePair<string, string>("error_message", message));
            return answer;
        }
    }

    static class Program
    {
        const int SESSION_NOT_FOUND = 12, USER_NOT_FOUND = 14, STUDY_NOT_FOUND = 3;

        /// <summary>The sections of the data file, by their header, e.g. "USER alice" or "STUDY 1001".</summary>
        static Dictionary<string, Dictionary<string, string>> s_data;
        static string s_authenticationService;
        static X509Certificate2 s_certificate;
        static readonly Dictionary<string, string> s_sessions = new Dictionary<string, string>();
        static int s_lastSession;

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string dataFile = args.Length > 1 && args[1].Length > 0 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "viewer-data.ini");
            if (args.Length > 2 && args[2].Length > 0) s_authenticationService = args[2];
            if (args.Length > 3) s_certificate = new X509Certificate2(args[3], "");
            s_data = Load(dataFile);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Viewer server listening on " + listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static Dictionary<string, Dictionary<string, string>> Load(string file)
        {
            var data = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";")) continue;
                if (line.StartsWith("["))
                {
                    section = new Dictionary<string, string>();
                    data[line.Trim('[', ']')] = section;
                }
                else if (section != null && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return data;
        }

        static void Serve(TcpClient client)
        {
            try
            {
                Respond(client);
            }
            catch (Exception ex)
            {
                // A client that leaves, or refuses the certificate, ends only its own connection.
                Console.Error.WriteLine("Connection: " + ex.Message);
            }
        }

        static void Respond(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                byte[] first = new byte[1];
                // A TLS connection starts with a handshake record (0x16).
                if (s_certificate != null && client.Client.Receive(first, 1, SocketFlags.Peek) == 1 && first[0] == 0x16)
                {
                    var tls = new SslStream(stream);
                    tls.AuthenticateAsServer(s_certificate);
                    stream = tls;
                }
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                if (requestLine.Length < 2) return;
                int length = 0;
                string header;
                while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                {
                    if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header.Substring(15).Trim());
                    if (header.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase)) Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                }
                reader.ReadBlock(new char[length], 0, length);

                Answer answer;
                lock (s_data) answer = Handle(requestLine[1]);
                var response = new StringBuilder("HTTP/1.1 " + answer.Status + "\r\n");
                foreach (var h in answer.Headers) response.Append(h.Key + ": " + h.Value + "\r\n");
                byte[] body = answer.Content ?? Encoding.UTF8.GetBytes(answer.Body);
                response.Append("Content-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                Write(stream, response.ToString());
                stream.Write(body, 0, body.Length);
            }
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The url is "/servlet[;jsessionid=ID]?name=value&amp;...".</summary>
        static Answer Handle(string url)
        {
            int question = url.IndexOf('?');
            string path = question < 0 ? url : url.Substring(0, question);
            var query = new Dictionary<string, string>();
            if (question >= 0)
            {
                foreach (string pair in url.Substring(question + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0) query[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1)).Trim();
                }
            }
            if (path.StartsWith("/downloads/"))
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Uri.UnescapeDataString(path.Substring(1)));
                return File.Exists(file) && !path.Contains("..") ? new Answer { Content = File.ReadAllBytes(file) } : new Answer { Status = "404 Not Found" };
            }
            string[] pathParts = path.TrimStart('/').Split(';');
            string servlet = pathParts[0];
            string jsession = pathParts.Skip(1).Where(p => p.StartsWith("jsessionid=")).Select(p => p.Substring(11)).FirstOrDefault();

            switch (servlet)
            {
                case "getoncall":
                    return Login(query, "password", Arg(query, "password"));
                case "getsessionbytoken":
                    if (s_authenticationService == null) return Login(query, "token", Arg(query, "token"));
                    string user = Authenticate(Arg(query, "token"));
                    return user != null && user.Equals(Arg(query, "login"), StringComparison.OrdinalIgnoreCase) ? NewSession() : Answer.Error(USER_NOT_FOUND, "User not found");
                case "getoncallbysession":
                    string exid;
                    return s_sessions.TryGetValue(Arg(query, "session"), out exid) ? Session(Arg(query, "session"), exid) : Answer.Error(SESSION_NOT_FOUND, "Session not found");
            }

            string sessionExid;
            if (jsession == null || !s_sessions.TryGetValue(jsession, out sessionExid) || sessionExid != Arg(query, "exid"))
                return Answer.Error(SESSION_NOT_FOUND, "Session not found");
            switch (servlet)
            {
                case "getpriors": return Priors(query);
                case "studylist": return StudyList(Arg(query, "ncdstudy"));
                case "modifystudy": return Mark(Arg(query, "id"), Arg(query, "action"));
            }
            return Answer.Error(1, "Unknown servlet " + servlet);
        }

        static string Arg(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>The user name the authentication service gives for the token, or null.</summary>
        static string Authenticate(string token)
        {
            var factory = new ChannelFactory<IPreLoginService>(new BasicHttpBinding(), new EndpointAddress(s_authenticationService));
            try
            {
                return factory.CreateChannel().AuthenticateWithToken(token);
            }
            catch (CommunicationException ex)
            {
                Console.Error.WriteLine("Authentication service: " + ex.Message);
                return null;
            }
            finally
            {
                factory.Abort();
            }
        }

        static Answer Login(Dictionary<string, string> query, string secretName, string secret)
        {
            Dictionary<string, string> user;
            string institution = Arg(query, "institution");
            if (!s_data.TryGetValue("USER " + Arg(query, "login"), out user) || secret.Length == 0 ||
                Field(user, secretName) != secret || (institution.Length > 0 && Field(user, "institution") != institution))
                return Answer.Error(USER_NOT_FOUND, "User not found");
            return NewSession();
        }

        static Answer NewSession()
        {
            string id = "S" + (++s_lastSession) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            s_sessions[id] = "X" + s_lastSession;
            return Session(id, s_sessions[id]);
        }

        static Answer Session(string id, string exid)
        {
            var answer = new Answer();
            answer.Headers.Add(new KeyValuePair<string, string>("sessionId", id));
            answer.Headers.Add(new KeyValuePair<string, string>("exid", exid));
            return answer;
        }

        static string Field(Dictionary<string, string> section, string name)
        {
            string value;
            return section.TryGetValue(name, out value) ? value : "";
        }

        static Dictionary<string, string> Study(string ncd)
        {
            Dictionary<string, string> study;
            return s_data.TryGetValue("STUDY " + ncd, out study) ? study : null;
        }

        /// <summary>One [RESULT#n] a requested id: its ncd and the ncds of its priors, as the action asks.</summary>
        static Answer Priors(Dictionary<string, string> query)
        {
            string action = Arg(query, "action");
            string key = query.ContainsKey("accession") ? "accession" : query.ContainsKey("studyuid") ? "studyuid" : "ncd";
            var body = new StringBuilder();
            int n = 0;
            foreach (string id in Arg(query, key).Split(','))
            {
                var found = s_data.Where(s => s.Key.StartsWith("STUDY ") &&
                    (key == "ncd" ? s.Key == "STUDY " + id : Field(s.Value, key == "accession" ? "accession" : "uid") == id)).ToList();
                body.Append("[RESULT#" + (++n) + "]\r\n");
                if (found.Count == 0) continue;
                if (action.Contains("NCD")) body.Append("NCD=" + found[0].Key.Substring(6) + "\r\n");
                if (action.Contains("APRIORS")) body.Append("APRIORS=" + Field(found[0].Value, "priors") + "\r\n");
            }
            return new Answer { Body = body.ToString() };
        }

        /// <summary>"[STUDY n]" ... "[/STUDY n]" a prior, then a trailer of fields that belong to no study.</summary>
        static Answer StudyList(string ncd)
        {
            Dictionary<string, string> study = Study(ncd);
            if (study == null) return Answer.Error(STUDY_NOT_FOUND, "Study not found");
            string[] priors = Field(study, "priors").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var body = new StringBuilder("Number of Studies=" + priors.Length + "\r\n");
            for (int i = 0; i < priors.Length; i++)
            {
                body.Append("[STUDY " + (i + 1) + "]\r\nncd=" + priors[i] + "\r\n");
                foreach (var field in Study(priors[i]) ?? new Dictionary<string, string>())
                    if (field.Key != "priors") body.Append(field.Key + "=" + field.Value + "\r\n");
                body.Append("[/STUDY " + (i + 1) + "]\r\n");
            }
            body.Append("\r\nerror message=0\r\n");
            return new Answer { Body = body.ToString() };
        }

        static Answer Mark(string ncd, string action)
        {
            Dictionary<string, string> study = Study(ncd);
            if (study == null) return Answer.Error(STUDY_NOT_FOUND, "Study not found");
            study["status"] = action;
            return new Answer { Body = "OK" };
        }
    }
}

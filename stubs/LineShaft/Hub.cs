// Stand-in for the LineShaft hub (LineShaft.exe, an out-of-process COM server that is not to be had
// here). It listens on 127.0.0.1, at the port of the setting LINESHAFT_PORT (default 48732), for
// the connections of LineShaftLib.LineShaftInterfaceClass. It keeps each connection's
// subscriptions and delivers every publishRequest as a notifyRequest to each connection that holds
// a subscription of the same topic whose source filter is empty or names the publisher; never back
// to the publishing connection unless allowLoopback. It also plays, plainly, the plug-ins of the
// real hub that the clients address, answering from the request itself. The wrappers attach only
// to a process named LineShaft, so it is started under that name (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using LineshaftDotMedHelper;

namespace LineShaftHub
{
    class Subscription
    {
        public string Target;
        public string Topic;
        public string[] Sources;
    }

    class Connection
    {
        public readonly List<Subscription> Subscriptions = new List<Subscription>();
        readonly BinaryWriter m_writer;

        public Connection(Stream stream)
        {
            m_writer = new BinaryWriter(stream);
        }

        /// <summary>An empty message answers the connection's call; any other is a notification.</summary>
        public void Send(string message)
        {
            lock (m_writer)
            {
                try
                {
                    m_writer.Write(message);
                    m_writer.Flush();
                }
                catch (IOException)
                {
                    // The connection is closing; its reader drops it.
                }
            }
        }
    }

    static class Hub
    {
        static readonly List<Connection> s_connections = new List<Connection>();
        static readonly DotMedAdapter s_adapter = new DotMedAdapter("LineShaft");

        static void Main()
        {
            var listener = new TcpListener(IPAddress.Loopback, LineShaftLib.LineShaftInterfaceClass.Port());
            listener.Start();
            Console.WriteLine("LineShaft hub listening on " + listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            var connection = new Connection(stream);
            lock (s_connections) s_connections.Add(connection);
            var reader = new BinaryReader(stream);
            try
            {
                while (true)
                {
                    string xml = reader.ReadString();
                    try
                    {
                        Handle(connection, xml);
                    }
                    catch (Exception ex) when (!(ex is IOException))
                    {
                        Console.Error.WriteLine("Unreadable request: " + ex.Message);
                    }
                    connection.Send("");
                }
            }
            catch (Exception)
            {
                // The connection is gone.
            }
            finally
            {
                lock (s_connections) s_connections.Remove(connection);
                client.Close();
            }
        }

        static void Handle(Connection from, string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement root = doc.DocumentElement;
            if (root.LocalName == "subscribeRequest")
            {
                var subscription = new Subscription
                {
                    Target = Child(root, "target"),
                    Topic = Child(Element(root, "topic"), "name"),
                    Sources = root.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "source").Select(e => e.InnerText).ToArray()
                };
                lock (s_connections)
                {
                    if (!from.Subscriptions.Any(s => s.Target == subscription.Target && s.Topic == subscription.Topic && s.Sources.SequenceEqual(subscription.Sources)))
                        from.Subscriptions.Add(subscription);
                }
            }
            else if (root.LocalName == "publishRequest")
            {
                Publish(from, doc);
                PlayPlugin(s_adapter.DeserializePublishRequest(xml));
            }
        }

        static void Publish(Connection from, XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            string topic = Child(Element(root, "topic"), "name");
            string source = Child(root, "source");
            bool loopback = Child(root, "allowLoopback") == "true";

            // The subscribers see the request under the root name notifyRequest.
            XmlElement notify = doc.CreateElement(root.Prefix, "notifyRequest", root.NamespaceURI);
            foreach (XmlAttribute attribute in root.Attributes) notify.Attributes.Append((XmlAttribute)attribute.Clone());
            while (root.HasChildNodes) notify.AppendChild(root.FirstChild);
            doc.ReplaceChild(notify, root);
            string notification = doc.OuterXml;

            List<Connection> receivers;
            lock (s_connections)
            {
                receivers = s_connections.Where(c => (c != from || loopback) &&
                    c.Subscriptions.Any(s => s.Topic == topic && (s.Sources.Length == 0 || s.Sources.Contains(source)))).ToList();
            }
            foreach (Connection receiver in receivers) receiver.Send(notification);
        }

        /// <summary>
        /// The plug-ins inside the hub answer what is addressed to them: the plug-in manager loads
        /// and closes plug-ins, the viewer plug-in takes context requests, and the reporting
        /// plug-in passes operations on. Answers go to the requester's response topic
        /// (OWNERINSTANCE.topic) with the request's MESSAGE_ID.
        /// </summary>
        static void PlayPlugin(PublishRequest request)
        {
            string owner = request.GetDataElementString("OWNERINSTANCE");
            if (request.topic.name == "LS_PLUGIN_LOAD" || request.topic.name == "LS_PLUGIN_CLOSE")
            {
                Answer(owner + "." + request.topic.name + "_RESPONSE", "LineShaftPluginManager", request);
            }
            if (request.topic.name != "CTX_CTRL_MESSAGE") return;
            string module = request.GetDataElementString("MODULENAME");
            if (module == "ReportingPlugin")
            {
                // The reporting application's answer to an operation is the operation itself.
                Publish(null, s_adapter.CreatePublishXml("LS_REPORTING_TOPIC", module, "OPERATION", request.GetDataElementString("OPERATION")));
            }
            else if (module == "ViewerPlugin")
            {
                PublishRequest context = s_adapter.GetSourcePublishRequest(request);
                Answer(owner + ".LS_PLUGIN_SETCONTEXT_RESPONSE", module, context);
                // A study opened in the viewer becomes the patient context: "item*TYPE:id,...".
                string exam = context.GetDataElementString("EXAM_IDENT");
                if (exam.Contains("*"))
                {
                    string[] current = exam.Substring(exam.IndexOf('*') + 1).Split(',')[0].Split(new[] { ':' }, 2);
                    string field = current[0] == "ACC" ? "ACC_NUM" : current[0] == "UID" ? "STUDY_INSTID" : "STUDY_ID";
                    Publish(null, s_adapter.CreatePublishXml("CCWUVINTPLUGINCONTEXT", module, field, current[1]));
                }
            }
        }

        static void Answer(string topic, string source, PublishRequest request)
        {
            var answer = new PublishRequest { topic = new Topic { name = topic }, source = source };
            answer.AddDataElementLong("MESSAGE_ID", DataType.LONG, DeliveryType.LONG, request.GetDataElementLong("MESSAGE_ID"));
            Publish(null, s_adapter.SerializePublishRequest(answer, true));
        }

        static void Publish(Connection from, string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            Publish(from, doc);
        }

        static XmlElement Element(XmlElement parent, string localName)
        {
            return parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == localName);
        }

        static string Child(XmlElement parent, string localName)
        {
            XmlElement child = parent == null ? null : Element(parent, localName);
            return child == null ? "" : child.InnerText;
        }
    }
}

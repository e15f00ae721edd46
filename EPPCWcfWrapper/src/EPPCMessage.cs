/*
 * Converts a four-field message to and from XML with XmlSerializer; each public string property
 * becomes an element under an EPPCMessage root. Serialize writes indented XML with no declaration
 * into a string. DeSerialize reads the string back into a new object. Each call creates its own
 * serializer.
 */
namespace EPPCWcfWrapper
{
    using System;
    using System.Text;

    using System.Xml;
    using System.Xml.Serialization;

    //==================================================================================================
    /// <summary>
    /// Serializable Message class to Construct the Header info
    /// </summary>
    public class EPPCMessage
    {
        public string header { get; set; }
        public string launchFile { get; set; }
        public string artifactsOwner { get; set; }
        public string newArtifactsOwner { get; set; }

        // ------------------------------------------------------------------------------
        public static EPPCMessage DeSerialize(string p_requestXML)
        {
            XmlSerializer xmlSer = new XmlSerializer(typeof(EPPCMessage));

            using (System.IO.StringReader stringReader = new System.IO.StringReader(p_requestXML))
            {
                // XmlSerializer throws InvalidOperationException when the input is malformed or
                // has a different root element.
                return (EPPCMessage)xmlSer.Deserialize(stringReader);
            }
        }

        // ------------------------------------------------------------------------------
        public static string Serialize(EPPCMessage msg)
        {

            XmlSerializer xmlSer = new XmlSerializer(msg.GetType());

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UnicodeEncoding(false, false); // no BOM in a .NET string
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            using (System.IO.StringWriter textWriter = new System.IO.StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    xmlSer.Serialize(xmlWriter, msg);
                }
                // The string is read after the inner using block, so the XmlWriter has already
                // flushed into the StringWriter.
                return textWriter.ToString();
            }
        }

    };
}; 

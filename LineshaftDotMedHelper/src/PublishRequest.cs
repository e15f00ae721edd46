using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[XmlType(Namespace = "http://ws.dotmed.welvivex.com/dataexchange/")]
[XmlRootAttribute("publishRequest")]
public class PublishRequest : NotifyRequest
{
    public PublishRequest()
    {
        allowLoopback = false;
    }

    [XmlElement("allowLoopback")]
    public bool allowLoopback { get; set; }
}

using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[XmlRootAttribute("subscribeRequest")]
public class SubscribeRequest 
{
    [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
    public string target { get; set; }

    public Topic topic { get; set; }

    [XmlElement("source", DataType="anyURI")]
    public string[] source { get; set; }

    public int serverQueueSize { get; set; }

    [XmlIgnore()]
    public bool serverQueueSizeSpecified { get; set; }
}

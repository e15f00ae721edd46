using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[XmlType(Namespace = "http://ws.dotmed.welvivex.com/dataexchange/")]
[XmlRootAttribute("unsubscribeRequest", Namespace="http://ws.dotmed.welvivex.com/dataexchange/", IsNullable=false)]
public class UnsubscribeRequest 
{
    [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
    public string target { get; set; }

    public Topic topic { get; set; }
}

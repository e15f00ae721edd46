using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[XmlType(Namespace = "http://ws.dotmed.welvivex.com/dataexchange/")]
[XmlRootAttribute("clearCacheRequest", Namespace="http://ws.dotmed.welvivex.com/dataexchange/", IsNullable=false)]
public class ClearCacheRequest
{
    [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
    public string source { get; set; }
}

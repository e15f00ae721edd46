using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[XmlType(Namespace = "http://ws.dotmed.welvivex.com/dataexchange/")]
[XmlRootAttribute("getActiveSubscriptionsRequest", Namespace="http://ws.dotmed.welvivex.com/dataexchange/", IsNullable=false)]
public class GetActiveSubscriptionsRequest  
{
}

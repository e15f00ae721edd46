using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.dotmed.welvivex.com/")]
[System.Xml.Serialization.XmlRootAttribute("pingRequest", Namespace="http://ws.dotmed.welvivex.com/", IsNullable=false)]
public class PingRequest {
    
    private string valueField;

    public string value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://ws.dotmed.welvivex.com/dataexchange/")]
public class DataSetSubsetId  
{
    public DataSetSubsetId()
    {
        key = "";
         value= "";
    }  

    public string key { get; set; }

    public string value { get; set; }
}

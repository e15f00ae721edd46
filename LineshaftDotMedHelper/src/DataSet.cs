using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[XmlType(Namespace = "http://ws.dotmed.welvivex.com/dataexchange/")]
public class DataSet 
{
    public DataSet()
    {
        subsetId = new DataSetSubsetId();
        subsetId.key = "";
        subsetId.value = "";
    }

    public string series { get; set; }

    [XmlElement("dataIds")]
    public string[] dataIds { get; set; }

    public DataSetSubsetId subsetId { get; set; }
}

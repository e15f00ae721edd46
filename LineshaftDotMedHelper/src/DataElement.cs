using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[XmlType(Namespace = "http://ws.dotmed.welvivex.com/")]
public class DataElement 
{
    private System.Xml.Serialization.XmlSerializerNamespaces _Xmlns;

    [XmlNamespaceDeclarations]
    public System.Xml.Serialization.XmlSerializerNamespaces Xmlns
    {
        get
        {
            if ((this._Xmlns == null))
            {
                this._Xmlns = new System.Xml.Serialization.XmlSerializerNamespaces();
                this._Xmlns.Add("p2", "http://ws.dotmed.welvivex.com/");
            }
            return this._Xmlns;
        }
        set
        {
            this._Xmlns = value;
        }
    }

    public string name { get; set; }

    public DataType type { get; set; }

    public int size { get; set; }

    public DeliveryType deliveryType { get; set; }

    [XmlElement("shortStreamLocalFile", typeof(LocalFile))]
    [XmlElement("int", typeof(string))]
    [XmlElement("shortStreamMemoryMappedFile", typeof(LocalFile))]
    [XmlElement("float", typeof(string))]
    [XmlElement("string", typeof(string))]
    [XmlChoiceIdentifier("ItemsElementName")]
    [XmlElement("short", typeof(string))]
    [XmlElement("longStreamMemoryMappedFile", typeof(LocalFile))]
    [XmlElement("intStreamLocalFile", typeof(LocalFile))]
    [XmlElement("intStreamMemoryMappedFile", typeof(LocalFile))]
    [XmlElement("long", typeof(long))]
    [XmlElement("longStreamLocalFile", typeof(LocalFile))]
    [XmlElement("byte", typeof(string))]
    [XmlElement("byteStreamLocalFile", typeof(LocalFile))]
    [XmlElement("byteStreamMemoryMappedFile", typeof(LocalFile))]
    [XmlElement("double", typeof(string))]
    public object[] Items { get; set; }

    [XmlElement("ItemsElementName")]
    [XmlIgnore()]
    public ItemsChoiceType[] ItemsElementName { get; set; }
}

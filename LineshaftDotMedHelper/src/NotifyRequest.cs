using System.Collections;
using System;
using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[XmlType(Namespace = "http://ws.dotmed.welvivex.com/dataexchange/")]
[XmlRootAttribute("notifyRequest")]
[XmlInclude(typeof(PublishRequest))]
public class NotifyRequest
{
    public NotifyRequest()
    {
        source = "";
    }

    public void PrepareForSerialization()
    {
        try
        {
            data = (DataElement[])DataFieldList.ToArray(typeof(DataElement));
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine("NotifyRequest::PrepareForSerialization failed with exception " + e.ToString());
        }
    }

    public void AddDataElementString(string name, DataType type, DeliveryType deliverytype, Object o)
    {//Create a DataElement and put in our values
        DataElement e = new DataElement();
        e.deliveryType = deliverytype;
        e.name = name;
        e.type = type;
        e.size = 1;
        e.Items = new object[] { o };
        e.ItemsElementName = new ItemsChoiceType[] { ItemsChoiceType.@string };

        DataFieldList.Add(e);
    }

    public void AddDataElementStringArray(string name, DataType type, DeliveryType deliverytype, System.String[] o)
    {//Create a DataElement and put in our values
        DataElement e = new DataElement();
        e.deliveryType = deliverytype;
        e.name = name;
        e.type = type;
        e.size = o.Length;
        e.Items = (string[])o.Clone();

        System.Collections.ArrayList itemsName = new System.Collections.ArrayList();
        for (int i = 0; i < o.Length; i++)
        {
            itemsName.Add(ItemsChoiceType.@string);
        }
        e.ItemsElementName = (ItemsChoiceType[])(itemsName.ToArray(typeof(ItemsChoiceType)));

        DataFieldList.Add(e);
    }

    public void AddDataElementLong(string name, DataType type, DeliveryType deliverytype, Int64 value)
    {
        //Create a DataElement and put in our values
        DataElement e = new DataElement();
        e.deliveryType = deliverytype;
        e.name = name;
        e.type = type;
        e.size = 1;
        e.Items = new object[] { value };
        e.ItemsElementName = new ItemsChoiceType[] { ItemsChoiceType.@long };

        DataFieldList.Add(e);
    }

    public DataElement GetDataElement(String name)
    {
        if (data != null)
        {
            foreach (DataElement dataElement in data)
            {
                if (dataElement.name == name)
                    return dataElement;
            }
        }
        return null;
    }

    public string GetDataElementString(String name)
    {
        DataElement dataElement = GetDataElement(name);
        if (dataElement == null)
        {
            return String.Empty;
        }
        if (dataElement.deliveryType != DeliveryType.STRING)
        {
            string msg = String.Format("GetDataElementString: Delivery type is not String, it is set to {0}", dataElement.deliveryType.ToString());
            throw new Exception(msg);
        }
        if (dataElement.Items != null && dataElement.Items.Length > 0)
            return (String)dataElement.Items[0];
        return String.Empty;
    }

    public Int64 GetDataElementLong(String name)
    {
        DataElement dataElement = GetDataElement(name);
        if (dataElement == null || dataElement.deliveryType != DeliveryType.LONG)
        {
            string msg = String.Format("GetDataElementString: Delivery type is not String, it is set to {0}", dataElement == null ? "null" : dataElement.deliveryType.ToString());
            throw new Exception(msg);
        }
        if (dataElement.Items != null && dataElement.Items.Length > 0)
            return (Int64)dataElement.Items[0];
        return -1;
    }

    [XmlNamespaceDeclarations]
    public System.Xml.Serialization.XmlSerializerNamespaces Xmlns
    {
        get
        {
            System.Xml.Serialization.XmlSerializerNamespaces ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            ns.Add("p1", "http://ws.dotmed.welvivex.com/dataexchange/");
            return ns;
        }
        set
        {
            
        }
    }

    ArrayList dataFields = null;
    [XmlIgnore]
    public ArrayList DataFieldList
    {
        get
        {
            if (dataFields == null)
            {
                dataFields = new ArrayList();
            }
            return dataFields;
        }
        set 
        {
            dataFields = value;
        }
    }

    public Topic topic { get; set; }

    [System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
    public string source { get; set; }

    public DataSet dataSet { get; set; }

    [XmlElement("data")]
    public DataElement[] data { get; set; }
}

using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.dotmed.welvivex.com/")]
public enum ByteOrder {
    
    LITTLE_ENDIAN,
    BIG_ENDIAN,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.dotmed.welvivex.com/")]
public enum DataType {
    
    UNSIGNED_BYTE,
    BYTE,
    UNSIGNED_SHORT,
    SHORT,
    UNSIGNED_INT,
    INT,
    UNSIGNED_LONG,
    LONG,
    FLOAT,
    DOUBLE,
    STRING,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.dotmed.welvivex.com/")]
public enum DeliveryType {
    
    BYTE,
    SHORT,
    INT,
    LONG,
    FLOAT,
    DOUBLE,
    STRING,
    BYTE_STREAM_LOCAL_FILE,
    SHORT_STREAM_LOCAL_FILE,
    INT_STREAM_LOCAL_FILE,
    LONG_STREAM_LOCAL_FILE,
    BYTE_STREAM_MEMORY_MAPPED_FILE,
    SHORT_STREAM_MEMORY_MAPPED_FILE,
    INT_STREAM_MEMORY_MAPPED_FILE,
    LONG_STREAM_MEMORY_MAPPED_FILE,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false, Namespace="http://ws.dotmed.welvivex.com/")]
public enum ItemsChoiceType {
    @byte,
    byteStreamLocalFile,
    byteStreamMemoryMappedFile,
    @double,
    @float,
    @int,
    intStreamLocalFile,
    intStreamMemoryMappedFile,
    @long,
    longStreamLocalFile,
    longStreamMemoryMappedFile,
    @short,
    shortStreamLocalFile,
    shortStreamMemoryMappedFile,
    @string,
}

namespace BelveNex.Plugins.Amazon.Constructs.SimpleDB
{
    public class SimpleDBConfigConstruct : ConfigConstruct { }

    /// <summary>
    /// An item a query returned; Attributes reads "Name=Value; ...".
    /// </summary>
    public class SimpleDBItemConstruct
    {
        public string ItemName { get; set; }
        public string Attributes { get; set; }
    }

    /// <summary>
    /// The columns of a domain's metadata.
    /// </summary>
    public enum METADATAENUM
    {
        AttributeNameCount,
        AttributeNamesSizeBytes,
        AttributeValueCount,
        AttributeValuesSizeBytes,
        ItemCount,
        ItemNamesSizeBytes,
        Timestamp
    }

    /// <summary>
    /// A domain's counts and sizes as the service reported them.
    /// </summary>
    public class SimpleDBMetadataConstruct
    {
        public string AttributeNameCount { get; set; }
        public string AttributeNamesSizeBytes { get; set; }
        public string AttributeValueCount { get; set; }
        public string AttributeValuesSizeBytes { get; set; }
        public string ItemCount { get; set; }
        public string ItemNamesSizeBytes { get; set; }
        public string Timestamp { get; set; }
    }
}

using System.Collections.Generic;
using BelveNex.Plugins.Amazon.Binders.DynamoDB;

namespace BelveNex.Plugins.Amazon.Constructs.DynamoDB
{
    public class DynamoDBConfigConstruct : ConfigConstruct { }

    /// <summary>
    /// A new table: key names with their type codes ("S" or "N"), and its capacity.
    /// </summary>
    public class CreateTableConstruct
    {
        public string Name { get; set; }
        public string HashAttributeName { get; set; }
        public string HashAttributeType { get; set; }
        public string RangeAttributeName { get; set; }
        public string RangeAttributeType { get; set; }
        public int ReadCapacity { get; set; }
        public int WriteCapacity { get; set; }
    }

    /// <summary>
    /// An item of a table: its attributes to write, or its key values with their type codes ("S" or
    /// "N") to find it by; the key names come from the table.
    /// </summary>
    public class ItemConstruct
    {
        public string TableName { get; set; }
        public string HashAttributeName { get; set; }
        public string HashAttributeType { get; set; }
        public string RangeAttributeName { get; set; }
        public string RangeAttributeType { get; set; }
        public KeyOperator Operator { get; set; }
        public List<Data.Attribute> ItemAttribute { get; set; }
    }
}

namespace BelveNex.Plugins.Amazon.Data
{
    /// <summary>
    /// An item's attribute, by name and value.
    /// </summary>
    public class Attribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

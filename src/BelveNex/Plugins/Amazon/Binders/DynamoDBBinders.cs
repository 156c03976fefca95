using System.Collections.Generic;

namespace BelveNex.Plugins.Amazon.Binders.DynamoDB
{
    /// <summary>
    /// The type of a key attribute: a string, or anything else as a number.
    /// </summary>
    public enum KeyAttributeType
    {
        String,
        Number
    }

    /// <summary>
    /// How a query compares the range key with the step's range value.
    /// </summary>
    public enum KeyOperator
    {
        EQ,
        LT,
        LE,
        GT,
        GE,
        BEGINS_WITH
    }

    /// <summary>
    /// A step on one table, named by Name.
    /// </summary>
    public class TableNameBinder : SessionBinder
    {
        public string Name { get; set; }
        public string RName { get { return Expand(Name); } }
    }

    public class CreateTableBinder : TableNameBinder
    {
        public string Hash { get; set; }
        public string RHash { get { return Expand(Hash); } }
        public KeyAttributeType HashType { get; set; }
        public string Range { get; set; }
        public KeyAttributeType RangeType { get; set; }
        public int Read { get; set; }
        public int Write { get; set; }
    }

    public class DescribeTableBinder : TableNameBinder
    {
        public string ResultDataset { get; set; }
    }

    public class UpdateTableBinder : TableNameBinder
    {
        public int Read { get; set; }
        public int Write { get; set; }
    }

    public class DeleteTableBinder : TableNameBinder { }

    public class ListTablesBinder : SessionBinder
    {
        public string ResultDataset { get; set; }
        public string RResultDataset { get { return Expand(ResultDataset); } }
    }

    /// <summary>
    /// A step on the items of one table, named by Table.
    /// </summary>
    public class TableBinder : SessionBinder
    {
        public string Table { get; set; }
        public string RTable { get { return Expand(Table); } }
    }

    public class CreateItemBinder : TableBinder
    {
        public List<Data.Attribute> ItemAttribute { get; set; } = new List<Data.Attribute>();
    }

    public class ScanBinder : TableBinder
    {
        public string ResultDataset { get; set; }
    }

    /// <summary>
    /// An item's key: the hash key value and the optional range key value, each with its type.
    /// </summary>
    public class DeleteItemBinder : TableBinder
    {
        public string Hash { get; set; }
        public string RHash { get { return Expand(Hash); } }
        public KeyAttributeType HashType { get; set; }
        public string Range { get; set; }
        public KeyAttributeType RangeType { get; set; }
    }

    public class GetItemBinder : DeleteItemBinder
    {
        public string ResultDataset { get; set; }
    }

    public class QueryBinder : GetItemBinder
    {
        public KeyOperator Operator { get; set; }
    }
}

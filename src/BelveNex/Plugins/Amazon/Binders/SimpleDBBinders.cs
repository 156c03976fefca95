using System.Collections.Generic;

namespace BelveNex.Plugins.Amazon.Binders.SimpleDB
{
    /// <summary>
    /// A step on one domain.
    /// </summary>
    public class DomainBinder : SessionBinder
    {
        public string DomainName { get; set; }
        public string RDomainName { get { return Expand(DomainName); } }
    }

    public class CreateDomainsBinder : DomainBinder { }

    public class DeleteDomainBinder : DomainBinder { }

    public class GetDomainMetadataBinder : DomainBinder
    {
        public string Dataset { get; set; }
        public string RDataset { get { return Expand(Dataset); } }
    }

    /// <summary>
    /// A step on one item of a domain.
    /// </summary>
    public class ItemBinder : DomainBinder
    {
        public string ItemName { get; set; }
        public string RItemName { get { return Expand(ItemName); } }
    }

    /// <summary>
    /// Attributes to write or delete, and an optional condition: the attribute AttributeName
    /// must have AttributeValue (IsExist true) or must not exist (IsExist false).
    /// </summary>
    public class AttributesBinder : ItemBinder
    {
        public List<Constructs.Attribute> ItemAttribute { get; set; } = new List<Constructs.Attribute>();
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
        public bool IsExist { get; set; }
    }

    public class PutAttributesBinder : AttributesBinder { }

    public class DeleteAttributesBinder : AttributesBinder { }

    /// <summary>
    /// Attributes holds the names to read, separated by commas; empty reads them all.
    /// </summary>
    public class GetAttributesBinder : ItemBinder
    {
        public string Attributes { get; set; }
        public bool IsRead { get; set; }
        public string Dataset { get; set; }
        public string RDataset { get { return Expand(Dataset); } }
    }

    public class ListDomainsBinder : SessionBinder
    {
        public string MaxNo { get; set; }
        public string NextToken { get; set; }
        public string ResultVariable { get; set; }
        public string Dataset { get; set; }
        public string RDataset { get { return Expand(Dataset); } }
    }

    public class QueryBinder : SessionBinder
    {
        public string Query { get; set; }
        public string RQuery { get { return Expand(Query); } }
        public string NextToken { get; set; }
        public string ResultVariable { get; set; }
        public bool IsRead { get; set; }
        public string Dataset { get; set; }
        public string RDataset { get { return Expand(Dataset); } }
    }
}

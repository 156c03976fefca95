/*
 * Turns SimpleDB domain and item operations into Query API parameter dictionaries, sends them
 * through the client that ConnectToAmazon creates, and reads the XML reply by element name. Every
 * request goes through the private Call, which wraps Invoke with the ErrorCodes table. Item
 * writes, deletes and reads share CreateItemParameters, which numbers attributes from 1, so any
 * parameter added later for the same attribute must use the same index. Paged calls hand back the
 * reply's NextToken, or an empty string when the reply has none, for the caller to pass in on the
 * next call.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Amazon.SimpleDB;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Constructs.SimpleDB;
using Attribute = BelveNex.Plugins.Amazon.Constructs.Attribute;

namespace BelveNex.Plugins.Amazon.Client
{
    /// <summary>
    /// Runs the SimpleDB steps' calls through the Query API. A service error is rethrown with its
    /// code set to the name of the AmazonError member that stands for it.
    /// </summary>
    public class SimpleDBClient
    {
        /// <summary>
        /// Keyed by the service's error code strings and looked up ignoring case.
        /// </summary>
        private static readonly Dictionary<string, AmazonError> ErrorCodes = new Dictionary<string, AmazonError>(StringComparer.OrdinalIgnoreCase)
        {
            { "NoSuchDomain", AmazonError.E8008 },
            { "InvalidQueryExpression", AmazonError.E8009 },
            { "InvalidClientTokenId", AmazonError.E8011 },
            { "SignatureDoesNotMatch", AmazonError.E8012 }
        };

        /// <summary>
        /// Null until ConnectToAmazon assigns it; every request goes through it.
        /// </summary>
        private AmazonSimpleDBClient client;

        public void ConnectToAmazon(SimpleDBConfigConstruct config)
        {
            client = new AmazonSimpleDBClient(config.AccessKeyID, config.SecretAccessKeyID,
                AmazonConnection.ConfigureQuery(new AmazonSimpleDBConfig(), config));
        }

        public void CreateDomain(string domainName)
        {
            Call("CreateDomain", CreateDomainParameters(domainName));
        }

        public void DeleteDomain(string domainName)
        {
            Call("DeleteDomain", CreateDomainParameters(domainName));
        }

        /// <summary>
        /// Lists domain names; a zero maximum leaves the service's own. The next page's token, or "", goes
        /// to returnNextToken.
        /// </summary>
        public List<string> ListDomains(decimal maxDomains, string nextToken, ref string returnNextToken)
        {
            var parameters = new Dictionary<string, string>();
            // Only a positive maximum is sent; zero or a negative value omits MaxNumberOfDomains.
            if (maxDomains > 0)
            {
                parameters["MaxNumberOfDomains"] = maxDomains.ToString();
            }
            if (!string.IsNullOrEmpty(nextToken))
            {
                parameters["NextToken"] = nextToken;
            }
            XElement reply = Call("ListDomains", parameters);
            string token = null;
            // Uses only the first NextToken element. If there is none, token stays null and
            // becomes an empty string for the caller.
            foreach (XElement element in reply.Descendants("NextToken"))
            {
                token = (string)element;
                break;
            }
            returnNextToken = token != null ? token : string.Empty;
            List<string> domainNames = new List<string>();
            // Collects every DomainName element in reply order, as plain text.
            foreach (XElement d in reply.Descendants("DomainName"))
            {
                domainNames.Add(d.Value);
            }
            return domainNames;
        }

        /// <summary>
        /// Writes the attributes; each one's Replace flag replaces the attribute's old values.
        /// </summary>
        public void PutAttributes(string domainName, string itemName, List<Attribute> attributes, Attribute condition)
        {
            var parameters = CreateItemParameters(domainName, itemName, attributes, condition);
            // Adds the Replace flags under the same 1-based index that CreateItemParameters gave
            // each attribute: [color=red (Replace), size=L] gives Attribute.1.Name=color,
            // Attribute.1.Value=red, Attribute.1.Replace=true, Attribute.2.Name=size and
            // Attribute.2.Value=L.
            for (int i = 0; i < attributes.Count; i++)
            {
                if (attributes[i].Replace)
                {
                    parameters[string.Format("Attribute.{0}.Replace", i + 1)] = "true";
                }
            }
            Call("PutAttributes", parameters);
        }

        /// <summary>
        /// Deletes the attributes (one without a value loses all its values; no attributes deletes the
        /// item).
        /// </summary>
        public void DeleteAttributes(string domainName, string itemName, List<Attribute> attributes, Attribute condition)
        {
            // No Replace parameters are added here, so an attribute's Replace flag matters only in
            // PutAttributes and in the condition.
            Call("DeleteAttributes", CreateItemParameters(domainName, itemName, attributes, condition));
        }

        /// <summary>
        /// Reads the attributes named in the comma-separated list, or all when it is empty.
        /// </summary>
        public List<Attribute> GetAttributes(string domainName, string itemName, string attributeNames, bool consistentRead)
        {
            // An empty attribute list and no condition leave only DomainName and ItemName, so the
            // AttributeName.N entries below are the only names sent.
            var parameters = CreateItemParameters(domainName, itemName, new List<Attribute>(), null);
            int n = 0;
            string names = attributeNames != null ? attributeNames : string.Empty;
            // Blank entries are skipped so the numbering stays consecutive: "color, ,size" gives
            // AttributeName.1=color and AttributeName.2=size, and a null or empty list sends none.
            foreach (string a in names.Split(','))
            {
                string name = a.Trim();
                if (name.Length > 0)
                {
                    parameters["AttributeName." + ++n] = name;
                }
            }
            if (consistentRead)
            {
                parameters["ConsistentRead"] = "true";
            }
            // Reads every Attribute element in the reply, so one attribute with several values
            // yields one Attribute per value.
            return new List<Attribute>(ReadAttributes(Call("GetAttributes", parameters)));
        }

        public SimpleDBMetadataConstruct DomainMetadata(string domainName)
        {
            XElement reply = Call("DomainMetadata", CreateDomainParameters(domainName));
            // Finds the first reply element named after the enum member and returns its text, or
            // null when the reply lacks that element.
            Func<METADATAENUM, string> value = field =>
            {
                foreach (XElement element in reply.Descendants(field.ToString()))
                {
                    return (string)element;
                }
                return null;
            };
            return new SimpleDBMetadataConstruct
            {
                AttributeNameCount = value(METADATAENUM.AttributeNameCount),
                AttributeNamesSizeBytes = value(METADATAENUM.AttributeNamesSizeBytes),
                AttributeValueCount = value(METADATAENUM.AttributeValueCount),
                AttributeValuesSizeBytes = value(METADATAENUM.AttributeValuesSizeBytes),
                ItemCount = value(METADATAENUM.ItemCount),
                ItemNamesSizeBytes = value(METADATAENUM.ItemNamesSizeBytes),
                Timestamp = value(METADATAENUM.Timestamp)
            };
        }

        /// <summary>
        /// Runs a select expression. The next page's token, or "", goes to returnNextToken.
        /// </summary>
        public List<SimpleDBItemConstruct> QueryData(string query, string nextToken, bool consistentRead, ref string returnNextToken)
        {
            var parameters = new Dictionary<string, string> { { "SelectExpression", query } };
            if (!string.IsNullOrEmpty(nextToken))
            {
                parameters["NextToken"] = nextToken;
            }
            if (consistentRead)
            {
                parameters["ConsistentRead"] = "true";
            }
            // Select is the Query API action for select expressions; the paging works the same way
            // as in ListDomains.
            XElement reply = Call("Select", parameters);
            string token = null;
            foreach (XElement element in reply.Descendants("NextToken"))
            {
                token = (string)element;
                break;
            }
            returnNextToken = token != null ? token : string.Empty;
            List<SimpleDBItemConstruct> items = new List<SimpleDBItemConstruct>();
            // Each Item element becomes one construct. ReadAttributes searches only inside that
            // item, so attributes from other items don't mix in.
            foreach (XElement item in reply.Descendants("Item"))
            {
                List<string> pairs = new List<string>();
                foreach (Attribute a in ReadAttributes(item))
                {
                    // Several values of one attribute show up as repeated pairs, such as
                    // "color=red; color=blue".
                    pairs.Add(a.Name + "=" + a.Value);
                }
                items.Add(new SimpleDBItemConstruct
                {
                    ItemName = (string)item.Element("Name"),
                    Attributes = string.Join("; ", pairs)
                });
            }
            return items;
        }

        private static IEnumerable<Attribute> ReadAttributes(XElement parent)
        {
            List<Attribute> attributes = new List<Attribute>();
            foreach (XElement a in parent.Descendants("Attribute"))
            {
                // A missing Name or Value child casts to null instead of throwing.
                attributes.Add(new Attribute { Name = (string)a.Element("Name"), Value = (string)a.Element("Value") });
            }
            return attributes;
        }

        private static Dictionary<string, string> CreateDomainParameters(string domainName)
        {
            return new Dictionary<string, string> { { "DomainName", domainName } };
        }

        /// <summary>
        /// The item's parameters, its attributes, and the condition: Replace true means the
        /// attribute must have the value, false that it must not exist.
        /// </summary>
        private static Dictionary<string, string> CreateItemParameters(string domainName, string itemName, List<Attribute> attributes, Attribute condition)
        {
            var parameters = CreateDomainParameters(domainName);
            parameters["ItemName"] = itemName;
            for (int i = 0; i < attributes.Count; i++)
            {
                parameters[string.Format("Attribute.{0}.Name", i + 1)] = attributes[i].Name;
                // Only non-null values are sent; otherwise the Value entry for that index is
                // simply left out.
                if (attributes[i].Value != null)
                {
                    parameters[string.Format("Attribute.{0}.Value", i + 1)] = attributes[i].Value;
                }
            }
            // Only one condition is supported, and it always uses index 1.
            if (condition != null)
            {
                parameters["Expected.1.Name"] = condition.Name;
                // When Replace is false, condition.Value is not sent at all; only Exists=false
                // goes out.
                if (condition.Replace)
                {
                    parameters["Expected.1.Value"] = condition.Value;
                }
                else
                {
                    parameters["Expected.1.Exists"] = "false";
                }
            }
            return parameters;
        }

        private XElement Call(string action, Dictionary<string, string> parameters)
        {
            // The lambda defers Invoke so that AmazonConnection.Call runs it and applies the
            // ErrorCodes table to its errors.
            return AmazonConnection.Call(() => client.Invoke(action, parameters), ErrorCodes);
        }
    }
}

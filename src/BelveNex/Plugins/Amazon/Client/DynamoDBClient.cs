/*
 * Executes DynamoDB table and item operations for the plugin's steps through an
 * AmazonDynamoDBClient created by ConnectToAmazon, which must run before any other method. A step
 * supplies a key by value alone, so key names are taken from a DescribeTable request each time one
 * is needed. Item creation uses the same description to find declared attribute types. Query,
 * Scan, ListTables and Query's item list all follow the service's continuation values until none
 * is returned. The results come back as a DataSet with one string column per attribute.
 */
using System.Collections.Generic;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using BelveNex.Plugins.Amazon.Constructs.DynamoDB;
using BelveNex.Plugins.Types;

namespace BelveNex.Plugins.Amazon.Client
{
    /// <summary>
    /// Runs the DynamoDB steps' calls. The steps give an item's key as values only, so the key
    /// names (and, for a new item, the key types) are read from the table's description.
    /// </summary>
    public class DynamoDBClient
    {
        private AmazonDynamoDBClient client;

        public void ConnectToAmazon(DynamoDBConfigConstruct config)
        {
            // Replaces any earlier client; the settings come from AmazonConnection.
            client = new AmazonDynamoDBClient(AmazonConnection.Credentials(config), AmazonConnection.Configure(new AmazonDynamoDBConfig(), config));
        }

        /// <summary>
        /// Creates the table; the range key is left out when its name is empty.
        /// </summary>
        public void CreateTable(CreateTableConstruct data)
        {
            // The hash key is always present, and its name and type both come from the construct.
            var keys = new List<KeySchemaElement> { new KeySchemaElement(data.HashAttributeName, KeyType.HASH) };
            var types = new List<AttributeDefinition> { new AttributeDefinition(data.HashAttributeName, data.HashAttributeType) };
            // An empty or null range name creates a hash-only table, and RangeAttributeType is
            // then ignored.
            if (!string.IsNullOrEmpty(data.RangeAttributeName))
            {
                keys.Add(new KeySchemaElement(data.RangeAttributeName, KeyType.RANGE));
                types.Add(new AttributeDefinition(data.RangeAttributeName, data.RangeAttributeType));
            }
            client.CreateTable(data.Name, keys, types, new ProvisionedThroughput(data.ReadCapacity, data.WriteCapacity));
        }

        public void DeleteTable(string name)
        {
            client.DeleteTable(name);
        }

        public void UpdateTable(string name, int read, int write)
        {
            client.UpdateTable(name, new ProvisionedThroughput(read, write));
        }

        /// <summary>
        /// The table's name, status, key names, capacity and item count, in one row.
        /// </summary>
        public DataSet DescribeTable(string name)
        {
            TableDescription table = Describe(name);
            var result = new DataSet("TableName", "TableStatus", "HashKey", "RangeKey", "ReadCapacity", "WriteCapacity", "ItemCount", "CreationDateTime");
            // One row only. Enum-like and capacity fields become null when the description lacks
            // them, and RangeKey is null for a hash-only table.
            result.Rows.Add(result.CreateRow(table.TableName, table.TableStatus != null ? table.TableStatus.Value : null,
                GetKeyName(table, KeyType.HASH), GetKeyName(table, KeyType.RANGE),
                table.ProvisionedThroughput != null ? table.ProvisionedThroughput.ReadCapacityUnits : null,
                table.ProvisionedThroughput != null ? table.ProvisionedThroughput.WriteCapacityUnits : null,
                table.ItemCount, table.CreationDateTime));
            return result;
        }

        public DataSet ListTables()
        {
            var result = new DataSet("TableName");
            // A null start name on the first request begins at the first table.
            string last = null;
            do
            {
                var response = client.ListTables(new ListTablesRequest { ExclusiveStartTableName = last });
                if (response.TableNames != null)
                {
                    foreach (string name in response.TableNames)
                    {
                        result.Rows.Add(result.CreateRow(name));
                    }
                }
                // The service returns the last name of a page; a null value means the list is
                // complete.
                last = response.LastEvaluatedTableName;
            }
            while (last != null);
            return result;
        }

        /// <summary>
        /// Writes the item; a key attribute takes the table's declared type, any other one "S".
        /// </summary>
        public void CreateItem(ItemConstruct data)
        {
            // Adds one DescribeTable request before the write, used only to look up attribute
            // types.
            var declared = Describe(data.TableName).AttributeDefinitions;
            if (declared == null)
            {
                // A table description without definitions is treated as empty, so every attribute
                // is written as "S".
                declared = new List<AttributeDefinition>();
            }
            var item = new Dictionary<string, AttributeValue>();
            foreach (Data.Attribute a in data.ItemAttribute)
            {
                // Stays null for any attribute that is not a declared key, and
                // CreateAttributeValue turns null into a string value.
                string type = null;
                foreach (AttributeDefinition d in declared)
                {
                    if (d.AttributeName == a.Name)
                    {
                        if (d.AttributeType != null)
                        {
                            type = d.AttributeType.Value;
                        }
                        break;
                    }
                }
                // Add throws on a repeated attribute name, so a construct with two attributes of
                // the same name fails before PutItem.
                item.Add(a.Name, CreateAttributeValue(type, a.Value));
            }
            client.PutItem(data.TableName, item);
        }

        public DataSet GetItem(ItemConstruct data)
        {
            // When no item matches, Item is null; CreateItemDataSet drops it, which yields a
            // DataSet with no rows and no columns.
            return CreateItemDataSet(new List<Dictionary<string, AttributeValue>> { client.GetItem(data.TableName, CreateKey(data)).Item });
        }

        public void DeleteItem(ItemConstruct data)
        {
            client.DeleteItem(data.TableName, CreateKey(data));
        }

        /// <summary>
        /// The items whose hash key equals the hash value and, when a range value is given and the
        /// table has a range key, whose range key compares with it by the operator.
        /// </summary>
        public DataSet Query(ItemConstruct data)
        {
            TableDescription table = Describe(data.TableName);
            // HashAttributeName carries the hash key's value here, placed under the key name read
            // from the table.
            var request = new QueryRequest(data.TableName)
            {
                KeyConditions = new Dictionary<string, Condition>
                {
                    { GetKeyName(table, KeyType.HASH), CreateCondition(ComparisonOperator.EQ, CreateAttributeValue(data.HashAttributeType, data.HashAttributeName)) }
                }
            };
            string range = GetKeyName(table, KeyType.RANGE);
            // The range condition needs both a range key on the table and a non-empty value in
            // RangeAttributeName; otherwise the query matches on the hash key alone.
            if (range != null && !string.IsNullOrEmpty(data.RangeAttributeName))
            {
                // The name of the construct's Operator member is looked up as the SDK's comparison
                // operator, so the two must match by name.
                request.KeyConditions[range] = CreateCondition(ComparisonOperator.FindValue(data.Operator.ToString()), CreateAttributeValue(data.RangeAttributeType, data.RangeAttributeName));
            }
            var items = new List<Dictionary<string, AttributeValue>>();
            // Each response's LastEvaluatedKey becomes the next start key, and the loop gathers
            // every page into one list.
            do
            {
                var response = client.Query(request);
                if (response.Items != null)
                {
                    items.AddRange(response.Items);
                }
                // Reusing one request object carries the key conditions unchanged into every page.
                request.ExclusiveStartKey = response.LastEvaluatedKey;
            }
            while (request.ExclusiveStartKey != null);
            return CreateItemDataSet(items);
        }

        public DataSet Scan(string table)
        {
            var request = new ScanRequest(table);
            var items = new List<Dictionary<string, AttributeValue>>();
            do
            {
                var response = client.Scan(request);
                if (response.Items != null)
                {
                    items.AddRange(response.Items);
                }
                request.ExclusiveStartKey = response.LastEvaluatedKey;
            }
            while (request.ExclusiveStartKey != null);
            return CreateItemDataSet(items);
        }

        private TableDescription Describe(string name)
        {
            // Issues a request on every call, so CreateKey, CreateItem and Query each make one
            // extra round trip.
            return client.DescribeTable(name).Table;
        }

        private static string GetKeyName(TableDescription table, KeyType type)
        {
            // Returns the first key of the given type, or null when there is none, as happens for
            // RANGE on a hash-only table.
            foreach (KeySchemaElement k in table.KeySchema)
            {
                if (k.KeyType == type)
                {
                    return k.AttributeName;
                }
            }
            return null;
        }

        /// <summary>
        /// The item's key by the table's key names; the range part only where both have one.
        /// </summary>
        private Dictionary<string, AttributeValue> CreateKey(ItemConstruct data)
        {
            TableDescription table = Describe(data.TableName);
            // The same value-for-name convention as Query: HashAttributeName and
            // RangeAttributeName hold the key's values.
            var key = new Dictionary<string, AttributeValue> { { GetKeyName(table, KeyType.HASH), CreateAttributeValue(data.HashAttributeType, data.HashAttributeName) } };
            string range = GetKeyName(table, KeyType.RANGE);
            if (range != null && !string.IsNullOrEmpty(data.RangeAttributeName))
            {
                key[range] = CreateAttributeValue(data.RangeAttributeType, data.RangeAttributeName);
            }
            return key;
        }

        private static AttributeValue CreateAttributeValue(string type, string text)
        {
            // Only "N" is sent as a number. Any other type, including null or "B", is sent as a
            // string: (null, "42") gives S "42".
            return type == "N" ? new AttributeValue { N = text } : new AttributeValue { S = text };
        }

        private static Condition CreateCondition(ComparisonOperator comparison, AttributeValue value)
        {
            return new Condition { ComparisonOperator = comparison, AttributeValueList = new List<AttributeValue> { value } };
        }

        /// <summary>
        /// One row an item, one column an attribute name met in any item; a missing item gives no row.
        /// </summary>
        private static DataSet CreateItemDataSet(List<Dictionary<string, AttributeValue>> items)
        {
            // A null entry stands for a missing item, and removing it keeps it out of both the
            // columns and the rows.
            items.RemoveAll(i => i == null);
            // Columns follow first appearance across the items. For items {a,b} and {b,c}, the
            // columns are a, b, c.
            List<string> nameList = new List<string>();
            foreach (var item in items)
            {
                foreach (string key in item.Keys)
                {
                    if (!nameList.Contains(key))
                    {
                        nameList.Add(key);
                    }
                }
            }
            string[] names = nameList.ToArray();
            var result = new DataSet(names);
            foreach (var item in items)
            {
                object[] values = new object[names.Length];
                for (int n = 0; n < names.Length; n++)
                {
                    AttributeValue v;
                    if (item.TryGetValue(names[n], out v))
                    {
                        // Only string and number values are read, so an attribute of any other
                        // type, or one absent from an item, leaves null in its cell.
                        values[n] = v.S != null ? v.S : v.N;
                    }
                    else
                    {
                        values[n] = null;
                    }
                }
                result.Rows.Add(result.CreateRow(values));
            }
            return result;
        }
    }
}

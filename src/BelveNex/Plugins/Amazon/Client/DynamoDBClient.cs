using System.Collections.Generic;
using System.Linq;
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
            client = new AmazonDynamoDBClient(AmazonConnection.Credentials(config), AmazonConnection.Configure(new AmazonDynamoDBConfig(), config));
        }

        /// <summary>Creates the table; the range key is left out when its name is empty.</summary>
        public void CreateTable(CreateTableConstruct data)
        {
            var keys = new List<KeySchemaElement> { new KeySchemaElement(data.HashAttributeName, KeyType.HASH) };
            var types = new List<AttributeDefinition> { new AttributeDefinition(data.HashAttributeName, data.HashAttributeType) };
            if (!string.IsNullOrEmpty(data.RangeAttributeName))
            {
                keys.Add(new KeySchemaElement(data.RangeAttributeName, KeyType.RANGE));
                types.Add(new AttributeDefinition(data.RangeAttributeName, data.RangeAttributeType));
            }
            client.CreateTable(data.Name, keys, types, new ProvisionedThroughput(data.ReadCapacity, data.WriteCapacity));
        }

        public void DeleteTable(string name) => client.DeleteTable(name);

        public void UpdateTable(string name, int read, int write) => client.UpdateTable(name, new ProvisionedThroughput(read, write));

        /// <summary>The table's name, status, key names, capacity and item count, in one row.</summary>
        public DataSet DescribeTable(string name)
        {
            TableDescription table = Describe(name);
            var result = new DataSet("TableName", "TableStatus", "HashKey", "RangeKey", "ReadCapacity", "WriteCapacity", "ItemCount", "CreationDateTime");
            result.Rows.Add(result.CreateRow(table.TableName, table.TableStatus?.Value, Key(table, KeyType.HASH), Key(table, KeyType.RANGE),
                table.ProvisionedThroughput?.ReadCapacityUnits, table.ProvisionedThroughput?.WriteCapacityUnits, table.ItemCount, table.CreationDateTime));
            return result;
        }

        public DataSet ListTables()
        {
            var result = new DataSet("TableName");
            string last = null;
            do
            {
                var response = client.ListTables(new ListTablesRequest { ExclusiveStartTableName = last });
                foreach (string name in response.TableNames ?? new List<string>()) result.Rows.Add(result.CreateRow(name));
                last = response.LastEvaluatedTableName;
            }
            while (last != null);
            return result;
        }

        /// <summary>Writes the item; a key attribute takes the table's declared type, any other one "S".</summary>
        public void CreateItem(ItemConstruct data)
        {
            var declared = Describe(data.TableName).AttributeDefinitions ?? new List<AttributeDefinition>();
            client.PutItem(data.TableName, data.ItemAttribute.ToDictionary(a => a.Name,
                a => Value(declared.FirstOrDefault(d => d.AttributeName == a.Name)?.AttributeType?.Value, a.Value)));
        }

        public DataSet GetItem(ItemConstruct data) => Items(new List<Dictionary<string, AttributeValue>> { client.GetItem(data.TableName, Key(data)).Item });

        public void DeleteItem(ItemConstruct data) => client.DeleteItem(data.TableName, Key(data));

        /// <summary>
        /// The items whose hash key equals the hash value and, when a range value is given and the
        /// table has a range key, whose range key compares with it by the operator.
        /// </summary>
        public DataSet Query(ItemConstruct data)
        {
            TableDescription table = Describe(data.TableName);
            var request = new QueryRequest(data.TableName)
            {
                KeyConditions = new Dictionary<string, Condition>
                {
                    { Key(table, KeyType.HASH), Condition(ComparisonOperator.EQ, Value(data.HashAttributeType, data.HashAttributeName)) }
                }
            };
            string range = Key(table, KeyType.RANGE);
            if (range != null && !string.IsNullOrEmpty(data.RangeAttributeName))
            {
                request.KeyConditions[range] = Condition(ComparisonOperator.FindValue(data.Operator.ToString()), Value(data.RangeAttributeType, data.RangeAttributeName));
            }
            var items = new List<Dictionary<string, AttributeValue>>();
            do
            {
                var response = client.Query(request);
                if (response.Items != null) items.AddRange(response.Items);
                request.ExclusiveStartKey = response.LastEvaluatedKey;
            }
            while (request.ExclusiveStartKey != null);
            return Items(items);
        }

        public DataSet Scan(string table)
        {
            var request = new ScanRequest(table);
            var items = new List<Dictionary<string, AttributeValue>>();
            do
            {
                var response = client.Scan(request);
                if (response.Items != null) items.AddRange(response.Items);
                request.ExclusiveStartKey = response.LastEvaluatedKey;
            }
            while (request.ExclusiveStartKey != null);
            return Items(items);
        }

        private TableDescription Describe(string name) => client.DescribeTable(name).Table;

        private static string Key(TableDescription table, KeyType type) =>
            table.KeySchema.FirstOrDefault(k => k.KeyType == type)?.AttributeName;

        /// <summary>The item's key by the table's key names; the range part only where both have one.</summary>
        private Dictionary<string, AttributeValue> Key(ItemConstruct data)
        {
            TableDescription table = Describe(data.TableName);
            var key = new Dictionary<string, AttributeValue> { { Key(table, KeyType.HASH), Value(data.HashAttributeType, data.HashAttributeName) } };
            string range = Key(table, KeyType.RANGE);
            if (range != null && !string.IsNullOrEmpty(data.RangeAttributeName)) key[range] = Value(data.RangeAttributeType, data.RangeAttributeName);
            return key;
        }

        private static AttributeValue Value(string type, string text) => type == "N" ? new AttributeValue { N = text } : new AttributeValue { S = text };

        private static Condition Condition(ComparisonOperator comparison, AttributeValue value) =>
            new Condition { ComparisonOperator = comparison, AttributeValueList = new List<AttributeValue> { value } };

        /// <summary>One row an item, one column an attribute name met in any item; a missing item gives no row.</summary>
        private static DataSet Items(List<Dictionary<string, AttributeValue>> items)
        {
            items.RemoveAll(i => i == null);
            string[] names = items.SelectMany(i => i.Keys).Distinct().ToArray();
            var result = new DataSet(names);
            foreach (var item in items)
            {
                result.Rows.Add(result.CreateRow(names.Select(n => item.TryGetValue(n, out AttributeValue v) ? v.S ?? v.N : null).ToArray<object>()));
            }
            return result;
        }
    }
}

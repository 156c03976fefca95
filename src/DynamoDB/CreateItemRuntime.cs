/*
 * Inserts one item into a DynamoDB table. The table name and attribute list come from the binder,
 * and each attribute name and value is passed through ExpandBelveNexString before the
 * ItemConstruct is sent. A DynamoDBClient is connected and CreateItem runs inside
 * ThreadExecution.Execute. Progress moves to 30 once connected and to RESULTCREATED at the end.
 */
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
using BelveNex.Plugins.Amazon.Binders.DynamoDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.DynamoDB;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;
using System.Collections.Generic;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes = typeof(CreateItemActivity))]
    public class CreateItemRuntime : DynamoDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            CreateItemBinder binder = (CreateItemBinder)args.Binder;
            string table = binder.RTable;
            Log(R.ActivityRunningDynamoDBCreateItem, table);

            ItemConstruct data = new ItemConstruct();
            data.TableName = table;
            data.ItemAttribute = new List<Data.Attribute>();
            // Each attribute object from the binder has its name and value overwritten with the
            // expanded text. The binder's own list therefore holds the expanded strings
            // afterwards, and those same instances are added to the construct.
            foreach (var v in binder.ItemAttribute)
            {
                v.Name = ExpandBelveNexString(v.Name);
                v.Value = ExpandBelveNexString(v.Value);
                data.ItemAttribute.Add(v);
            }

            DynamoDBClient client = new DynamoDBClient();
            client.ConnectToAmazon(GetDynamoDBClient(binder));
            Progress = 30;

            try
            {
                ThreadExecution.Execute(delegate
                {
                    client.CreateItem(data);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                ErrorArgs error = new ErrorArgs();

                GetDynamoDBError(exc, error);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Deletes one DynamoDB item identified by its key. After logging the table name and connecting a
 * DynamoDBClient, it fills an ItemConstruct with the table, the hash and range key names and their
 * type codes. It then calls DeleteItem inside ThreadExecution.Execute.
 */
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
using BelveNex.Plugins.Amazon.Binders.DynamoDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.DynamoDB;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes = typeof(DeleteItemActivity))]
    public class DeleteItemRuntime : DynamoDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteItemBinder binder = (DeleteItemBinder)args.Binder;
            string table = binder.RTable;
            Log(R.ActivityRunningDynamoDBDeleteItem, table);
            DynamoDBClient client = new DynamoDBClient();
            client.ConnectToAmazon(GetDynamoDBClient(binder));
            Progress = 30;

            ItemConstruct data = new ItemConstruct();
            data.TableName = binder.RTable;
            data.HashAttributeName = binder.RHash;
            // String keys get type code "S"; every other KeyAttributeType gives "N". The range
            // type is mapped the same way whatever binder.Range holds.
            if (binder.HashType == KeyAttributeType.String)
                data.HashAttributeType = "S";
            else
                data.HashAttributeType = "N";

            data.RangeAttributeName = binder.Range;
            if (binder.RangeType == KeyAttributeType.String)
                data.RangeAttributeType = "S";
            else
                data.RangeAttributeType = "N";

            try
            {
                ThreadExecution.Execute(delegate
                {
                    client.DeleteItem(data);
                }, this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown; other failures go through GetDynamoDBError without any details.
                throw;
            }
            catch (Exception exc)
            {
                ErrorArgs error = new ErrorArgs();

                GetDynamoDBError(exc, error);
            }

            // Reached after a successful delete, or after GetDynamoDBError returns for a failure.
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Reads one DynamoDB item by key and stores it as a result dataset. The binder supplies the table,
 * key names and key types, which are mapped to type codes in an ItemConstruct. GetItem runs inside
 * ThreadExecution.Execute and fills a local DataSet that the delegate captures. Progress goes to
 * 30 after connecting and to RESULTCREATED at the end.
 */
using BelveNex.Plugins.Amazon.Binders.DynamoDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using System;
using BelveNex.Resources.Plugins.Amazon;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
using BelveNex.Plugins.Amazon.Constructs.DynamoDB;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes = typeof(GetItemActivity))]
    public class GetItemRuntime : DynamoDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            GetItemBinder binder = (GetItemBinder)args.Binder;
            Log(R.ActivityRunningDynamoDBGetItem, binder.RTable);
            DynamoDBClient client = new DynamoDBClient();
            client.ConnectToAmazon(GetDynamoDBClient(binder));
            Progress = 30;

            // The key is given by its values and type codes: "S" for String, otherwise "N".
            ItemConstruct data = new ItemConstruct();
            data.TableName = binder.RTable;
            data.HashAttributeName = binder.RHash;
            if (binder.HashType == KeyAttributeType.String)
                data.HashAttributeType = "S";
            else
                data.HashAttributeType = "N";

            // The range key is optional, so an empty value may reach the client.
            data.RangeAttributeName = binder.Range;
            if (binder.RangeType == KeyAttributeType.String)
                data.RangeAttributeType = "S";
            else
                data.RangeAttributeType = "N";

            // Starts as null so a failed call leaves it null; the delegate can assign it because
            // the lambda captures this local.
            Types.DataSet resultDataset = null;
            try
            {
                ThreadExecution.Execute(delegate
                {
                    resultDataset = client.GetItem(data);
                }, this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown; other failures go through GetDynamoDBError.
                throw;
            }
            catch (Exception exc)
            {
                ErrorArgs error = new ErrorArgs();

                GetDynamoDBError(exc, error);
            }

            // The dataset named by binder.ResultDataset is created only when a result came back,
            // so a failure passed to GetDynamoDBError produces no dataset.
            if (resultDataset != null)
                CreateDataset(binder.ResultDataset, resultDataset);

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Runs a DynamoDB query and publishes the returned rows as a dataset. It builds an ItemConstruct
 * from the binder's table, key names, key type codes and operator, then connects a DynamoDBClient.
 * Query is called inside ThreadExecution.Execute and its result is captured in a local. Aborts
 * propagate; other exceptions go to GetDynamoDBError.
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
    [ActivityRuntime(Executes = typeof(QueryActivity))]
    public class QueryRuntime : DynamoDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            QueryBinder binder = (QueryBinder)args.Binder;
            Log(R.ActivityRunningDynamoDBQuery, binder.RTable);
            DynamoDBClient client = new DynamoDBClient();
            client.ConnectToAmazon(GetDynamoDBClient(binder));
            Progress = 30;

            // Only key values, key types and the operator are set here; the client works out the
            // rest of the query.
            ItemConstruct data = new ItemConstruct();
            data.TableName = binder.RTable;
            data.HashAttributeName = binder.RHash;
            if (binder.HashType == KeyAttributeType.String)
                data.HashAttributeType = "S";
            else
                data.HashAttributeType = "N";

            data.RangeAttributeName = binder.Range;
            // Both key types map the same way: KeyAttributeType.String becomes "S" and anything
            // else "N". For example, a string hash with a numeric range gives "S" and "N".
            if (binder.RangeType == KeyAttributeType.String)
                data.RangeAttributeType = "S";
            else
                data.RangeAttributeType = "N";

            data.Operator = binder.Operator;

            Types.DataSet resultDataset = null;
            try
            {
                ThreadExecution.Execute(delegate
                {
                    resultDataset = client.Query(data);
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

            // A null result, as after a failed call whose error handler returns, skips dataset
            // creation. A non-null but empty result still creates the dataset.
            if (resultDataset != null)
                CreateDataset(binder.ResultDataset, resultDataset);

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

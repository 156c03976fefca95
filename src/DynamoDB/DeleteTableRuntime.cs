/*
 * Deletes the DynamoDB table named in the binder, connecting either through a stored session or
 * with the binder's own settings via GetDynamoDBClient.
 */
using System;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Binders.SQS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
using BelveNex.Plugins.Amazon.Binders.DynamoDB;
namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes = typeof(DeleteTableActivity))]
    public class DeleteTableRuntime : DynamoDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteTableBinder binder = (DeleteTableBinder)args.Binder;
            var tableName = binder.RName;
            var client = new DynamoDBClient();
            client.ConnectToAmazon(GetDynamoDBClient(binder));
            Progress = 30;
            Log(Resources.Plugins.Amazon.R.ActivityRunningDynamoDBDeleteTable, tableName);
            try
            {
                ThreadExecution.Execute(() =>
                {
                	          client.DeleteTable(tableName);
                }, this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown as is, so it stops the run instead of being turned into a
                // DynamoDB failure by the general handler below.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs errorArgs = new ErrorArgs();
                // GetDynamoDBError always throws, so a failed delete never reaches the
                // result-created progress mark below.
                GetDynamoDBError(ex, errorArgs);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

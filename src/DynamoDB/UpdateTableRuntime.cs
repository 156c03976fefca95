/*
 * Changes a DynamoDB table's read and write capacity. After connecting a DynamoDBClient and
 * logging the table name, it calls UpdateTable inside ThreadExecution.Execute with the name and
 * the binder's Read and Write values.
 */
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
using BelveNex.Plugins.Amazon.Binders.DynamoDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes = typeof(UpdateTableActivity))]
    public class UpdateTableRuntime : DynamoDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            UpdateTableBinder binder = (UpdateTableBinder)args.Binder;
            // The resolved name is logged and sent.
            string name = binder.RName;
            DynamoDBClient client = new DynamoDBClient();
            client.ConnectToAmazon(GetDynamoDBClient(binder));
            Progress = 30;
            Log(R.ActivityRunningDynamoDBUpdateTable, name);

            try
            {
                ThreadExecution.Execute(delegate
                {
                    // binder.Read and binder.Write are read when the delegate runs, not copied
                    // beforehand, since the lambda captures the binder.
                    client.UpdateTable(name, binder.Read, binder.Write);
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

            // Set after success or after GetDynamoDBError returns.
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

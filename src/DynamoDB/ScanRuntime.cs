/*
 * Scans a whole DynamoDB table and writes the rows to the dataset named by binder.ResultDataset.
 * Only the table name is needed. The client's Scan runs inside ThreadExecution.Execute, and its
 * result is captured in a local that starts as null.
 */
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
using BelveNex.Plugins.Amazon.Binders.DynamoDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes = typeof(ScanActivity))]
    public class ScanRuntime : DynamoDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ScanBinder binder = (ScanBinder)args.Binder;
            string table = binder.RTable;
            DynamoDBClient client = new DynamoDBClient();
            client.ConnectToAmazon(GetDynamoDBClient(binder));
            Progress = 30;
            Log(R.ActivityRunningDynamoDBScan, table);

            Types.DataSet resultDataset = null;
            try
            {
                ThreadExecution.Execute(delegate
                {
                    resultDataset = client.Scan(table);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // Non-abort failures go to GetDynamoDBError with an empty ErrorArgs; if it
                // returns, execution continues to dataset creation.
                ErrorArgs error = new ErrorArgs();

                GetDynamoDBError(exc, error);
            }

            CreateDataset(binder.ResultDataset, resultDataset);

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

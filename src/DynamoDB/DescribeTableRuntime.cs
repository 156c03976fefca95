/*
 * Fetches the description of one DynamoDB table as a DataSet and publishes it under the binder's
 * result dataset name. The connection comes from GetDynamoDBClient. The call runs inside
 * ThreadExecution.Execute together with this runtime, and the lambda writes its result into a
 * captured local so the value is still there after Execute returns.
 */
using System;
using BelveNex.Plugins.Amazon.Binders.DynamoDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
using BelveNex.Plugins.Types;
namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes = typeof(DescribeTableActivity))]
    public class DescribeTableRuntime : DynamoDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DescribeTableBinder binder = (DescribeTableBinder)args.Binder;
            var tableName = binder.RName;
            var client = new DynamoDBClient();
            client.ConnectToAmazon(GetDynamoDBClient(binder));
            Progress = 30;
            Log(Resources.Plugins.Amazon.R.ActivityRunningDynamoDBDescribeTable, tableName);
            // Starts null and is replaced only inside the lambda below.
            DataSet resultDataset = null;
            try
            {
                ThreadExecution.Execute(() =>
                {
                	          resultDataset = client.DescribeTable(tableName);
                }, this);
            }
            catch (AmAbortException)
            {
                // Aborts pass through untouched; only other exceptions are converted into a
                // DynamoDB activity error.
                throw;
            }
            catch (Exception ex) 
            {
                ErrorArgs errorArgs = new ErrorArgs();
                // GetDynamoDBError always throws, so a failed call never reaches CreateDataset below
                // with a null dataset.
                GetDynamoDBError(ex, errorArgs);
            }
            CreateDataset(binder.ResultDataset, resultDataset);
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

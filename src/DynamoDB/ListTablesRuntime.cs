/*
 * Lists the DynamoDB tables reachable through the resolved connection and stores the list as a
 * dataset named by the binder. It follows the same flow as the other table runtimes: connect, run
 * the client call through ThreadExecution.Execute, rethrow aborts, and convert other errors with
 * GetDynamoDBError.
 */
using System;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders.SQS;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.SQS;
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
using BelveNex.Plugins.Amazon.Binders.DynamoDB;
using BelveNex.Plugins.Types;
namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes=typeof(ListTablesActivity))]
  public class ListTablesRuntime:DynamoDBRunTime
 {
    protected override void ExecuteStep(ExecuteArgs args)
    {
      ListTablesBinder binder = (ListTablesBinder)args.Binder;
      // This name serves both as the logged argument and as the dataset name passed to
      // CreateDataset at the end.
      var tableReportName = binder.RResultDataset;
      var client = new DynamoDBClient();
      client.ConnectToAmazon(GetDynamoDBClient(binder));
      Progress = 30;
      Log(Resources.Plugins.Amazon.R.ActivityRunningDynamoDBListTables,tableReportName);
      DataSet resultDataset = null;
      try
      {
          ThreadExecution.Execute(() =>
          {
              resultDataset = client.ListTables();
          }, this);
      }
      catch (AmAbortException)
      {
          throw;
      }
      catch (Exception ex)
      {
          ErrorArgs errorArgs = new ErrorArgs();
          // GetDynamoDBError always throws, so CreateDataset is never given the null starting value.
          GetDynamoDBError(ex, errorArgs);
      }
      CreateDataset(tableReportName, resultDataset);
      Progress = ProgressValue.RESULTCREATED;
    }
 }
}

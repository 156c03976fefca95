/*
 * Lists SQS queue URLs, filtered by the binder's prefix, into a one-column dataset. The client is
 * connected from session or binder settings, and ListQueues runs through ThreadExecution. The
 * dataset is created only when the client returns a list. Errors other than aborts pass through
 * GetSQSError, with no queue named.
 */
using System;
using System.Collections.Generic;
using Amazon.SQS;
using Amazon.SQS.Model;
using BelveNex.Plugins.Amazon.Runtime;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders.SQS;
using BelveNex.Plugins.Amazon.Activities.SQS;
using BelveNex.Plugins.Amazon.Constructs.SQS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Amazon;
using BelveNex.Utilities.v11;


namespace BelveNex.Plugins.Amazon.Runtime.Activities.SQS
{
    [ActivityRuntime(Executes = typeof(ListQueuesActivity))]
    public class ListQueuesRuntime : SQSRunTime
    {
        #region === ListQueues ===
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ListQueueBinder binder = (ListQueueBinder)args.Binder;
            SQSConfigConstruct sqsClient = GetSQSClient(binder);
            Progress = 30;

            SQSClient client = new SQSClient();
            client.ConnectToAmazon(sqsClient);

            // Passed to the client unchanged, including when it is null or empty.
            string prefix = binder.Prefix;
            string dataset = binder.RDataset;
            Log(R.ActivityRunningSQSListQueues, dataset);

            List<string> queues = null;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    queues = client.ListQueues(prefix);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs e = new ErrorArgs();
                // No queue is named here, so the invalid-address and missing-queue messages
                // receive a null QueueURL.
                GetSQSError(ex, e);
            }

            // When nothing matches, the dataset is created with no rows.
            if (queues != null)
            {
                // Each returned URL becomes one row in the single QueueURL column. If ListQueues
                // returned null instead of a list, no dataset is created at all.
                DataSet PTable = new DataSet(new string[] { "QueueURL" });
                foreach (var id in queues)
                    PTable.Rows.Add(PTable.CreateRow(id));
                CreateDataset(dataset, PTable);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

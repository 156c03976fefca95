/*
 * Deletes one message from an SQS queue, identified by its receipt handle. The client is connected
 * from session or binder settings, and DeleteMessage runs through ThreadExecution. Errors other
 * than aborts go to GetSQSError.
 */
using System;
using Amazon.SQS;
using Amazon.SQS.Model;
using BelveNex.Plugins.Amazon.Runtime;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders.SQS;
using BelveNex.Plugins.Amazon.Activities.SQS;
using BelveNex.Plugins.Amazon.Constructs.SQS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.v11;
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SQS
{
    [ActivityRuntime(Executes = typeof(DeleteMessageActivity))]
    public class DeleteMessageRuntime : SQSRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteMessageBinder binder = (DeleteMessageBinder)args.Binder;
            SQSConfigConstruct sqsClient = GetSQSClient(binder);
            Progress = 30;

            SQSClient client = new SQSClient();
            client.ConnectToAmazon(sqsClient);

            string queueURL = binder.RQueueURL;
            string receipt = binder.RHandle;
            Log(R.ActivityRunningSQSDeleteMessage, receipt, queueURL);

            // delete message
            try
            {
                ThreadExecution.Execute(() =>
                {
                    client.DeleteMessage(queueURL, receipt);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs e = new ErrorArgs();
                e.QueueURL = queueURL;
                // Both URL and receipt are recorded because GetSQSError reports the receipt for an
                // invalid-receipt-handle code and the URL for address or missing-queue codes.
                e.Receipt = receipt;
                GetSQSError(ex, e);
            }

            // Reached only on success, because GetSQSError always throws.
            Progress = ProgressValue.RESULTCREATED;
            
        }
    }
}

/*
 * Deletes an SQS queue given its URL, using a client connected from session or binder settings.
 * The DeleteQueue call runs through ThreadExecution so the step can be aborted. Any other failure
 * is translated by GetSQSError, with the URL as the only context for invalid-address and
 * missing-queue messages.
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
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.v11;
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SQS
{
    [ActivityRuntime(Executes = typeof(DeleteQueueActivity))]
    public class DeleteQueueRuntime : SQSRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteQueueBinder binder = (DeleteQueueBinder)args.Binder;
            SQSConfigConstruct sqsClient = GetSQSClient(binder);
            Progress = 30;

            SQSClient client = new SQSClient();
            client.ConnectToAmazon(sqsClient);

            string queueURL = binder.RQueueURL;
            Log(R.ActivityRunningSQSDeleteQueue, queueURL);

            // delete queue
            try
            {
                ThreadExecution.Execute(() =>
                {
                    client.DeleteQueue(queueURL);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs e = new ErrorArgs();
                // QueueName stays null, so GetSQSError falls back to this URL in its messages.
                e.QueueURL = queueURL;
                GetSQSError(ex, e);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

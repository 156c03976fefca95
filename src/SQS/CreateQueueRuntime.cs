/*
 * Creates an SQS queue and optionally stores its URL in a workflow variable. The client is
 * connected from session or binder settings, and the timeout is resolved from the binder.
 * CreateQueue runs through ThreadExecution. Failures other than aborts are translated by
 * GetSQSError; QueueName is supplied so a queue-already-exists error can name the queue.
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
    [ActivityRuntime(Executes = typeof(CreateQueueActivity))]
    public class CreateQueueRuntime : SQSRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            CreateQueueBinder binder = (CreateQueueBinder)args.Binder;
            SQSConfigConstruct sqsClient = GetSQSClient(binder);
            Progress = 30;

            SQSClient client = new SQSClient();
            client.ConnectToAmazon(sqsClient);

            // Starts empty so the variable update below is skipped if no URL was assigned.
            string queueURL = string.Empty;
            string queueName = binder.RQueueName;

            //get timeout parameter
            int timeout = 30;
            // The timeout stays at 30 unless the raw TimeOut text is non-empty. For example, an
            // empty field keeps 30, while any entered value is replaced by RTimeOut.
            if (!string.IsNullOrEmpty(binder.TimeOut))
            {
                timeout = binder.RTimeOut;
            }

            string resultVar = binder.RResultVariable;

            Log(R.ActivityRunningSQSCreateQueue, queueName);

            // Create queue
            try
            {
                ThreadExecution.Execute(() =>
                {
                    queueURL = client.CreateQueue(queueName, timeout);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs e = new ErrorArgs();
                // QueueName is set rather than the URL, which does not exist yet; GetSQSError
                // names it in already-exists, invalid-address and missing-queue messages.
                e.QueueName = queueName;
                GetSQSError(ex, e);
            }

            //update result var
            if (!string.IsNullOrEmpty(queueURL) && !string.IsNullOrEmpty(resultVar))
            {
                // This is reached only after success, because the catch above always throws; both
                // the URL and the variable name must be non-empty.
                UpdateVariable(resultVar, queueURL);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

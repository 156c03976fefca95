/*
 * Revokes a labeled permission from an SQS queue. The client is connected from session or binder
 * settings, and RemovePermission runs through ThreadExecution. Failures other than aborts become
 * ActivityExceptions through GetSQSError, with the queue URL as context.
 */
using System;
using Amazon.SQS;
using Amazon.SQS.Model;
using BelveNex.Plugins.Amazon.Runtime;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.SQS;
using BelveNex.Plugins.Amazon.Activities.SQS;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.SQS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.v11;
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SQS
{
    [ActivityRuntime(Executes = typeof(RemovePermissionActivity))]
    public class RemovePermissionRuntime : SQSRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            RemovePermissionBinder binder = (RemovePermissionBinder)args.Binder;
            SQSConfigConstruct sqsClient = GetSQSClient(binder);
            Progress = 30;

            SQSClient client = new SQSClient();
            client.ConnectToAmazon(sqsClient);

            string queueURL = binder.RQueueURL;
            string label = binder.RLabel;
            Log(R.ActivityRunningSQSRemovePermission, label, queueURL);

            // remove permission
            try
            {
                ThreadExecution.Execute(() =>
                {
                    client.RemovePermission(queueURL, label);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs e = new ErrorArgs();
                // QueueName stays null, so invalid-address and missing-queue messages show this
                // URL.
                e.QueueURL = queueURL;
                GetSQSError(ex, e);
            }

            // Reached only on success, because GetSQSError always throws.
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

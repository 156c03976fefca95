/*
 * Grants an account permission on an SQS queue as a workflow step. It resolves connection
 * settings, connects a client, and reads the queue URL, label, action name and account from the
 * binder. The AddPermission call then runs through ThreadExecution so the step stays abortable.
 * Aborts propagate unchanged, and any other failure becomes an ActivityException through
 * GetSQSError, with the queue URL as context.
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
    [ActivityRuntime(Executes = typeof(AddPermissionActivity))]
    public class AddPermissionRuntime : SQSRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AddPermissionBinder binder = (AddPermissionBinder)args.Binder;
            SQSConfigConstruct sqsClient = GetSQSClient(binder);
            Progress = 30;

            SQSClient client = new SQSClient();
            client.ConnectToAmazon(sqsClient);

            string queueURL = binder.RQueueURL;
            string label = binder.RLabel;
            string actionName = binder.RActionName;
            string awsAccount = binder.RAccountID;
            Log(R.ActivityRunningSQSAddPermission, label, queueURL);

            // add permission
            try
            {
                ThreadExecution.Execute(() =>
                {
                    client.AddPermission(queueURL, label, actionName, awsAccount);
                }, this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown before the general catch so it is not turned into an SQS
                // error.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs e = new ErrorArgs();
                e.QueueURL = queueURL;
                // GetSQSError always throws, so the final Progress assignment runs only when the
                // call succeeded.
                GetSQSError(ex, e);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Changes how long a received SQS message stays hidden. The queue URL, receipt handle and timeout
 * come from the bound activity, and the connection settings come from the SQSRunTime base. A
 * single visibility change is sent through ThreadExecution.Execute with this runtime. Aborts pass
 * through unchanged, and any other failure goes to GetSQSError along with the queue URL and
 * receipt.
 */
using System;

using BelveNex.Plugins.Runtime;
using BelveNex.Plugins;
using BelveNex.Plugins.Amazon;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Constructs.SQS;
using BelveNex.Resources.Plugins.Amazon;
using BelveNex.Plugins.Amazon.Activities.SQS;
using BelveNex.Plugins.Amazon.Binders.SQS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SQS
{
    [ActivityRuntime(Executes = typeof(ChangeMessageVisibilityActivity))]
    public class ChangeMessageVisibilityRuntime : SQSRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ChangeMessageBinder b = (ChangeMessageBinder)args.Binder;
            SQSConfigConstruct conn = GetSQSClient(b);
            Progress = 30;
            // The client is built and connected before the try block, so a failure while
            // connecting is not handed to GetSQSError.
            SQSClient sqs = new SQSClient();
            sqs.ConnectToAmazon(conn);

            string queueURL = b.RQueueURL;
            string receipt = b.RHandle;
            int timeoutValue = b.RTimeout;
            Log(R.ActivityRunningChangeTimeout, timeoutValue, receipt);
            try
            {

                ThreadExecution.Execute(
                    delegate { sqs.ChangeMessageVisibility(queueURL, receipt, timeoutValue); },
                    this);
            }
            catch (AmAbortException)
            {
                // Rethrown as is, so the general catch below never turns an abort into an SQS
                // error.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs errorArg = new ErrorArgs();
                errorArg.QueueURL = queueURL;
                errorArg.Receipt = receipt;
                GetSQSError(ex, errorArg);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

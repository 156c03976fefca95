/*
 * Reads attributes of an SQS queue into a workflow variable. The attribute selection is the
 * binder's option value turned into a string. GetQueueAttributes runs through ThreadExecution, and
 * failures other than aborts become ActivityExceptions through GetSQSError. The variable is
 * written only when both the result and the variable name are non-empty.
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
using BelveNex.Plugins;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.v11;
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SQS
{
    [ActivityRuntime(Executes = typeof(GetQueueAttributesActivity))]
    public class GetQueueAttributesRuntime : SQSRunTime
    {
        #region === GetQueueAttributes ===
        protected override void ExecuteStep(ExecuteArgs args)
        {
            GetQueueAttributeBinder binder = (GetQueueAttributeBinder)args.Binder;
            SQSConfigConstruct sqsClient = GetSQSClient(binder);
            Progress = 30;

            SQSClient client = new SQSClient();
            client.ConnectToAmazon(sqsClient);

            string queueURL = binder.RQueueURL;
            // Whatever text ToString yields for the options value is passed unchanged to the
            // client as the attribute list.
            string attributes = binder.SQSAttributesOptions.ToString();
            string resultVar = binder.RResultVariable;
            Log(R.ActivityRunningSQSGetAttributes, queueURL, attributes, resultVar);

            // Starting empty means an empty result from the client leaves the variable untouched.
            string queueAttr = string.Empty;
            // get queue attributes
            try
            {
                ThreadExecution.Execute(() =>
                {
                    queueAttr = client.GetQueueAttributes(queueURL, attributes);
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
                GetSQSError(ex, e);
            }

            //update result var
            if (!string.IsNullOrEmpty(queueAttr) && !string.IsNullOrEmpty(resultVar))
            {
                // Reached only after a successful call, because the catch always throws.
                UpdateVariable(resultVar, queueAttr);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

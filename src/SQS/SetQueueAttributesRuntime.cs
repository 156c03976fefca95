/*
 * Applies a list of attributes to one SQS queue. Each attribute name and value from the binder is
 * expanded with ExpandBelveNexString and collected in a list. The list is sent in one
 * SetQueueAttributes call run through ThreadExecution.Execute. A failure other than an abort goes
 * to GetSQSError with the queue URL.
 */
using System;
using System.Collections.Generic;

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
    [ActivityRuntime(Executes = typeof(SetQueueAttributesActivity))]
    public class SetQueueAttributesRuntime : SQSRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            SetQueueAttributeBinder b = (SetQueueAttributeBinder)args.Binder;
            SQSConfigConstruct conn = GetSQSClient(b);
            Progress = 30;
            SQSClient sqs = new SQSClient();
            sqs.ConnectToAmazon(conn);

            string queueURL = b.RQueueURL;

            List<Constructs.Attribute> itemAttributes = new List<Constructs.Attribute>();

            // The binder's own Attribute objects are overwritten with their expanded text before
            // being added, so the list and the binder share the same objects. An empty attribute
            // collection still leads to one call with an empty list.
            foreach (Constructs.Attribute item in b.Attributes)
            {
                item.Name = ExpandBelveNexString(item.Name);
                item.Value = ExpandBelveNexString(item.Value);
                itemAttributes.Add(item);
            }
            Log(R.ActivityRunningSQSSetAttributes, queueURL);
            try
            {

                ThreadExecution.Execute(
                    delegate { sqs.SetQueueAttributes(queueURL, itemAttributes); },
                    this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown untouched, so only other exceptions reach the error mapping
                // below.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs errorArg = new ErrorArgs();
                errorArg.QueueURL = queueURL;
                GetSQSError(ex, errorArg);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

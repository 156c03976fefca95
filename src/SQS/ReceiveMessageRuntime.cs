/*
 * Receives messages from an SQS queue and writes them to a dataset with one row per message. The
 * maximum count and timeout come from the binder only when their raw text is non-empty. The call
 * runs through ThreadExecution, and failures other than aborts become ActivityExceptions through
 * GetSQSError. The dataset is always created on success, even when no message arrived.
 */
using System;
using System.Collections.Generic;
using System.Threading;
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
using BelveNex.Resources.Plugins.Amazon;
using BelveNex.Utilities.v11;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SQS
{
    [ActivityRuntime(Executes = typeof(ReceiveMessageActivity))]
    public class ReceiveMessageRuntime : SQSRunTime
    {
        #region === ReceiveMessage ===
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ReceiveMessageBinder binder = (ReceiveMessageBinder)args.Binder;
            SQSConfigConstruct sqsClient = GetSQSClient(binder);
            Progress = 30;

            SQSClient client = new SQSClient();
            client.ConnectToAmazon(sqsClient);

            string queueURL = binder.RQueueURL;
            string dataset = binder.Dataset;

            // Both stay 0 when the matching binder field is empty, and are passed to
            // ReceiveMessage as 0.
            int maxNumMessages = 0;
            int timeout = 0;
            string attribute = binder.MessageAttributes.ToString();

            // The raw text is checked first, and the resolved value is used only when that text is
            // non-empty. For example, MaxNumber "" leaves 0, while any entry is replaced by
            // RMaxNumber.
            if (!string.IsNullOrEmpty(binder.MaxNumber))
            {
                maxNumMessages = binder.RMaxNumber;
            }
            if (!string.IsNullOrEmpty(binder.Timeout))
            {
                timeout = binder.RTimeout;
            }

            Log(R.ActivityRunningSQSReceiveMessage, queueURL, dataset);

            // receive message
            List<SQSMessageConstruct> messages = null;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    messages = client.ReceiveMessage(queueURL, maxNumMessages, timeout, attribute);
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

            
            // Columns follow the order of the CreateRow arguments below; changing one without the
            // other shifts values into the wrong columns.
            DataSet PTable = new DataSet(new string[] { "Attribute", "Body", "MD5OfBody", "MessageId", "ReceiptHandle" });
            if (messages != null && messages.Count > 0)
            {
                foreach (var message in messages)
                    PTable.Rows.Add(PTable.CreateRow(message.Attribute, message.Body, message.MD5OfBody, message.MessageId, message.ReceiptHandle));
            }
            // Created even with zero rows, so later steps can rely on the dataset existing after a
            // successful receive.
            CreateDataset(dataset, PTable);
            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

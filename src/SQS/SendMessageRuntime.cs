/*
 * Sends one message to an SQS queue and can record the result in a dataset. The client is
 * connected from session or binder settings, and SendMessage runs through ThreadExecution.
 * Failures other than aborts become ActivityExceptions through GetSQSError. The dataset is written
 * only when a dataset name is given.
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
    [ActivityRuntime(Executes = typeof(SendMessageActivity))]
    public class SendMessageRuntime : SQSRunTime
    {
        #region === SendMessage ===
        protected override void ExecuteStep(ExecuteArgs args)
        {
            SendMessageBinder binder = (SendMessageBinder)args.Binder;
            SQSConfigConstruct sqsClient = GetSQSClient(binder);
            Progress = 30;

            SQSClient client = new SQSClient();
            client.ConnectToAmazon(sqsClient);

            string queueURL = binder.RQueueURL;
            string messagedata = binder.RMessageData;
            Log(R.ActivityRunningSQSSendMessage, messagedata, queueURL);

            SQSMessageConstruct resMessage = null;
            // send message
            try
            {
                ThreadExecution.Execute(() =>
                {
                    resMessage = client.SendMessage(queueURL, messagedata);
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
                GetSQSError( ex, e);
            }

            string dataset = binder.Dataset;
            // An empty dataset name skips the result entirely; the message is still sent.
            if (!string.IsNullOrEmpty(dataset))
            {
                DataSet PTable = new DataSet(new string[] { "Body", "MD5OfBody", "MessageId" });

                if (resMessage != null)
                {
                    // Body is the text that was sent, while MD5OfBody and MessageId come from the
                    // client's reply. No row is added if the client returned null, but the dataset
                    // is still created.
                    PTable.Rows.Add(PTable.CreateRow(messagedata, resMessage.MD5OfBody, resMessage.MessageId));
                }

                CreateDataset(dataset, PTable);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

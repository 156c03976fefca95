using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.SQS;
using Amazon.SQS.Model;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Constructs.SQS;

namespace BelveNex.Plugins.Amazon.Client
{
    /// <summary>
    /// Runs the SQS steps' calls. A service error is rethrown with its code set to the name of the
    /// AmazonError member that stands for it.
    /// </summary>
    public class SQSClient
    {
        private static readonly Dictionary<string, AmazonError> ErrorCodes = new Dictionary<string, AmazonError>(StringComparer.OrdinalIgnoreCase)
        {
            { "QueueAlreadyExists", AmazonError.SQSQueueAlreadyExists },
            { "InvalidAddress", AmazonError.SQSInvalidAddress },
            { "AWS.SimpleQueueService.NonExistentQueue", AmazonError.SQSNonExistentQueue },
            { "ReceiptHandleIsInvalid", AmazonError.SQSInvalidReceiptHandle }
        };

        private AmazonSQSClient client;

        public void ConnectToAmazon(SQSConfigConstruct config)
        {
            client = new AmazonSQSClient(AmazonConnection.Credentials(config), AmazonConnection.Configure(new AmazonSQSConfig(), config));
        }

        public void AddPermission(string queueURL, string label, string actionName, string awsAccount) =>
            Call(() => client.AddPermission(new AddPermissionRequest
            {
                QueueUrl = queueURL,
                Label = label,
                Actions = new List<string> { actionName },
                AWSAccountIds = new List<string> { awsAccount }
            }));

        public void ChangeMessageVisibility(string queueURL, string receipt, int timeout) =>
            Call(() => client.ChangeMessageVisibility(queueURL, receipt, timeout));

        public string CreateQueue(string queueName, int timeout) =>
            Call(() => client.CreateQueue(new CreateQueueRequest
            {
                QueueName = queueName,
                Attributes = new Dictionary<string, string> { { QueueAttributeName.VisibilityTimeout, timeout.ToString() } }
            })).QueueUrl;

        public void DeleteMessage(string queueURL, string receipt) => Call(() => client.DeleteMessage(queueURL, receipt));

        public void DeleteQueue(string queueURL) => Call(() => client.DeleteQueue(queueURL));

        /// <summary>Reads the named attributes ("A, B" or "All") as one "Name=Value; ..." string.</summary>
        public string GetQueueAttributes(string queueURL, string attributes)
        {
            var response = Call(() => client.GetQueueAttributes(queueURL, Names(attributes)));
            return Join(response.Attributes);
        }

        public List<string> ListQueues(string prefix) =>
            Call(() => client.ListQueues(prefix ?? string.Empty)).QueueUrls ?? new List<string>();

        /// <summary>Receives messages; a zero count or timeout leaves the queue's own default.</summary>
        public List<SQSMessagConstruct> ReceiveMessage(string queueURL, int maxNumMessages, int timeout, string attribute)
        {
            var request = new ReceiveMessageRequest { QueueUrl = queueURL, MessageSystemAttributeNames = Names(attribute) };
            if (maxNumMessages > 0) request.MaxNumberOfMessages = maxNumMessages;
            if (timeout > 0) request.VisibilityTimeout = timeout;
            var messages = Call(() => client.ReceiveMessage(request)).Messages ?? new List<Message>();
            return messages.Select(m => new SQSMessagConstruct
            {
                Attribute = Join(m.Attributes),
                Body = m.Body,
                MD5OfBody = m.MD5OfBody,
                MessageId = m.MessageId,
                ReceiptHandle = m.ReceiptHandle
            }).ToList();
        }

        public void RemovePermission(string queueURL, string label) => Call(() => client.RemovePermission(queueURL, label));

        public SQSMessagConstruct SendMessage(string queueURL, string messageBody)
        {
            var response = Call(() => client.SendMessage(queueURL, messageBody));
            return new SQSMessagConstruct { Body = messageBody, MD5OfBody = response.MD5OfMessageBody, MessageId = response.MessageId };
        }

        public void SetQueueAttributes(string queueURL, List<Constructs.Attribute> attributes) =>
            Call(() => client.SetQueueAttributes(queueURL, attributes.ToDictionary(a => a.Name, a => a.Value)));

        private static List<string> Names(string names) =>
            names.Split(',').Select(n => n.Trim()).Where(n => n.Length > 0 && n != "None").ToList();

        private static string Join(Dictionary<string, string> attributes) =>
            attributes == null ? string.Empty : string.Join("; ", attributes.Select(a => a.Key + "=" + a.Value));

        private static T Call<T>(Func<T> call) => AmazonConnection.Call(call, ErrorCodes);
    }
}

/*
 * Wraps the SDK's SQS client so that each queue operation takes and returns plain strings, lists
 * and message constructs instead of request and response objects. ConnectToAmazon must run first,
 * because it creates the client the other methods share. Every SDK call goes through the private
 * Call helper, which passes it to AmazonConnection.Call together with the ErrorCodes table.
 * Comma-separated name lists are split by SplitNames, and attribute dictionaries are flattened
 * into "Name=Value; ..." strings by JoinAttributes.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Keyed by the service's error code strings and looked up ignoring case.
        /// </summary>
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

        public void AddPermission(string queueURL, string label, string actionName, string awsAccount)
        {
            // Each call grants one action to one account, each wrapped in a single-element list.
            Call(() => client.AddPermission(new AddPermissionRequest
            {
                QueueUrl = queueURL,
                Label = label,
                Actions = new List<string> { actionName },
                AWSAccountIds = new List<string> { awsAccount }
            }));
        }

        public void ChangeMessageVisibility(string queueURL, string receipt, int timeout)
        {
            Call(() => client.ChangeMessageVisibility(queueURL, receipt, timeout));
        }

        public string CreateQueue(string queueName, int timeout)
        {
            // The timeout is sent as the queue's VisibilityTimeout attribute in decimal string
            // form, and only the new queue's URL is returned.
            return Call(() => client.CreateQueue(new CreateQueueRequest
            {
                QueueName = queueName,
                Attributes = new Dictionary<string, string> { { QueueAttributeName.VisibilityTimeout, timeout.ToString() } }
            })).QueueUrl;
        }

        public void DeleteMessage(string queueURL, string receipt)
        {
            Call(() => client.DeleteMessage(queueURL, receipt));
        }

        public void DeleteQueue(string queueURL)
        {
            Call(() => client.DeleteQueue(queueURL));
        }

        /// <summary>
        /// Reads the named attributes ("A, B" or "All") as one "Name=Value; ..." string.
        /// </summary>
        public string GetQueueAttributes(string queueURL, string attributes)
        {
            var response = Call(() => client.GetQueueAttributes(queueURL, SplitNames(attributes)));
            return JoinAttributes(response.Attributes);
        }

        public List<string> ListQueues(string prefix)
        {
            // A null prefix is sent as an empty string, and a null URL list is replaced with an
            // empty one so callers can always iterate the result.
            List<string> queueURLs = Call(() => client.ListQueues(prefix != null ? prefix : string.Empty)).QueueUrls;
            if (queueURLs == null)
            {
                queueURLs = new List<string>();
            }
            return queueURLs;
        }

        /// <summary>
        /// Receives messages; a zero count or timeout leaves the queue's own default.
        /// </summary>
        public List<SQSMessageConstruct> ReceiveMessage(string queueURL, int maxNumMessages, int timeout, string attribute)
        {
            var request = new ReceiveMessageRequest { QueueUrl = queueURL, MessageSystemAttributeNames = SplitNames(attribute) };
            // Only positive values are set on the request; zero or a negative value leaves the
            // property unset.
            if (maxNumMessages > 0)
            {
                request.MaxNumberOfMessages = maxNumMessages;
            }
            if (timeout > 0)
            {
                request.VisibilityTimeout = timeout;
            }
            // A null message list is treated as no messages.
            var messages = Call(() => client.ReceiveMessage(request)).Messages;
            if (messages == null)
            {
                messages = new List<Message>();
            }
            List<SQSMessageConstruct> result = new List<SQSMessageConstruct>();
            foreach (Message m in messages)
            {
                // Attributes are flattened with JoinAttributes, which gives the same format that
                // GetQueueAttributes returns.
                result.Add(new SQSMessageConstruct
                {
                    Attribute = JoinAttributes(m.Attributes),
                    Body = m.Body,
                    MD5OfBody = m.MD5OfBody,
                    MessageId = m.MessageId,
                    ReceiptHandle = m.ReceiptHandle
                });
            }
            return result;
        }

        public void RemovePermission(string queueURL, string label)
        {
            Call(() => client.RemovePermission(queueURL, label));
        }

        public SQSMessageConstruct SendMessage(string queueURL, string messageBody)
        {
            var response = Call(() => client.SendMessage(queueURL, messageBody));
            // Body is echoed from the argument rather than read from the reply; ReceiptHandle and
            // Attribute are left unset.
            return new SQSMessageConstruct { Body = messageBody, MD5OfBody = response.MD5OfMessageBody, MessageId = response.MessageId };
        }

        public void SetQueueAttributes(string queueURL, List<Constructs.Attribute> attributes)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (Constructs.Attribute a in attributes)
            {
                // Dictionary.Add throws ArgumentException when two attributes share a name, so a
                // duplicate stops the call before anything is sent.
                values.Add(a.Name, a.Value);
            }
            Call(() => client.SetQueueAttributes(queueURL, values));
        }

        /// <summary>
        /// Expects a non-null string. It trims each comma-separated name and drops blanks and the
        /// literal "None": " A, ,None,B" gives [A, B], and "None" alone gives an empty list.
        /// </summary>
        private static List<string> SplitNames(string names)
        {
            List<string> result = new List<string>();
            foreach (string name in names.Split(','))
            {
                string n = name.Trim();
                if (n.Length > 0 && n != "None")
                {
                    result.Add(n);
                }
            }
            return result;
        }

        /// <summary>
        /// Pairs follow the dictionary's enumeration order: {VisibilityTimeout: 30, DelaySeconds:
        /// 0} gives "VisibilityTimeout=30; DelaySeconds=0". A null dictionary gives an empty
        /// string.
        /// </summary>
        private static string JoinAttributes(Dictionary<string, string> attributes)
        {
            if (attributes == null)
            {
                return string.Empty;
            }
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> a in attributes)
            {
                pairs.Add(a.Key + "=" + a.Value);
            }
            return string.Join("; ", pairs);
        }

        /// <summary>
        /// Every SDK call in this class passes through here, so the ErrorCodes table applies to all
        /// of their errors.
        /// </summary>
        private static T Call<T>(Func<T> call)
        {
            return AmazonConnection.Call(call, ErrorCodes);
        }
    }
}

/*
 * Binders that hold an SQS step's settings as they were written, pairing each raw string with an
 * R-prefixed property that returns it through the inherited Expand or ExpandInt. The R properties
 * compute nothing when set: each read calls the inherited method again, and the stored text keeps
 * its original value. Steps on an existing queue derive from QueueBinder and share its URL. Create
 * and list steps derive from SessionBinder directly, because they name no queue. The two flag
 * enums choose which queue or message attributes a step asks for.
 */
using System;
using System.Collections.Generic;

namespace BelveNex.Plugins.Amazon.Binders.SQS
{
    /// <summary>
    /// Queue attributes a get-queue-attributes step can ask for.
    /// </summary>
    [Flags]
    public enum SQSAttributesOptions
    {
        /// <summary>
        /// All is 0, the value left when no bit is set. Every other member is a single bit, so a
        /// selection such as VisibilityTimeout | QueueArn holds 8 + 512 = 520.
        /// </summary>
        All = 0,
        ApproximateNumberOfMessages = 1,
        ApproximateNumberOfMessagesNotVisible = 2,
        ApproximateNumberOfMessagesDelayed = 4,
        VisibilityTimeout = 8,
        CreatedTimestamp = 16,
        LastModifiedTimestamp = 32,
        Policy = 64,
        MaximumMessageSize = 128,
        MessageRetentionPeriod = 256,
        QueueArn = 512,
        DelaySeconds = 1024,
        ReceiveMessageWaitTimeSeconds = 2048
    }

    /// <summary>
    /// System attributes a receive-message step can ask for with each message.
    /// </summary>
    [Flags]
    public enum MessageAttributes
    {
        /// <summary>
        /// None is the zero value here, and All is a bit of its own (1), so it combines with named
        /// members: All | SenderId is 3.
        /// </summary>
        None = 0,
        All = 1,
        SenderId = 2,
        SentTimestamp = 4,
        ApproximateReceiveCount = 8,
        ApproximateFirstReceiveTimestamp = 16
    }

    /// <summary>
    /// A step on one queue, named by its URL.
    /// </summary>
    public class QueueBinder : SessionBinder
    {
        public string QueueURL { get; set; }
        /// <summary>
        /// Each read calls the inherited Expand on the stored QueueURL, which itself stays as
        /// written.
        /// </summary>
        public string RQueueURL { get { return Expand(QueueURL); } }
    }

    public class AddPermissionBinder : QueueBinder
    {
        public string Label { get; set; }
        public string RLabel { get { return Expand(Label); } }
        public string ActionName { get; set; }
        public string RActionName { get { return Expand(ActionName); } }
        public string AccountID { get; set; }
        public string RAccountID { get { return Expand(AccountID); } }
    }

    public class ChangeMessageBinder : QueueBinder
    {
        public string Handle { get; set; }
        public string RHandle { get { return Expand(Handle); } }
        public string Timeout { get; set; }
        /// <summary>
        /// Timeout is kept as text so it can go through expansion; the int comes from ExpandInt
        /// each time RTimeout is read.
        /// </summary>
        public int RTimeout { get { return ExpandInt(Timeout); } }
    }

    public class CreateQueueBinder : SessionBinder
    {
        public string QueueName { get; set; }
        public string RQueueName { get { return Expand(QueueName); } }
        public string TimeOut { get; set; }
        /// <summary>
        /// TimeOut follows the same pattern: text on the binder, an int from ExpandInt on every
        /// read of RTimeOut.
        /// </summary>
        public int RTimeOut { get { return ExpandInt(TimeOut); } }
        public string ResultVariable { get; set; }
        public string RResultVariable { get { return Expand(ResultVariable); } }
    }

    public class DeleteMessageBinder : QueueBinder
    {
        public string Handle { get; set; }
        public string RHandle { get { return Expand(Handle); } }
    }

    public class DeleteQueueBinder : QueueBinder { }

    public class GetQueueAttributeBinder : QueueBinder
    {
        /// <summary>
        /// The property shares its type's name, which C# allows; it holds the bit combination
        /// described on SQSAttributesOptions.
        /// </summary>
        public SQSAttributesOptions SQSAttributesOptions { get; set; }
        public string ResultVariable { get; set; }
        public string RResultVariable { get { return Expand(ResultVariable); } }
    }

    public class ListQueueBinder : SessionBinder
    {
        public string Prefix { get; set; }
        /// <summary>
        /// Prefix has no expanded counterpart, unlike Dataset, so any step code reading it gets the
        /// text exactly as set.
        /// </summary>
        public string Dataset { get; set; }
        public string RDataset { get { return Expand(Dataset); } }
    }

    public class ReceiveMessageBinder : QueueBinder
    {
        public string Dataset { get; set; }
        public MessageAttributes MessageAttributes { get; set; }
        public string MaxNumber { get; set; }
        /// <summary>
        /// MaxNumber and Timeout are both text fields turned into ints by ExpandInt when their R
        /// properties are read.
        /// </summary>
        public int RMaxNumber { get { return ExpandInt(MaxNumber); } }
        public string Timeout { get; set; }
        public int RTimeout { get { return ExpandInt(Timeout); } }
    }

    public class RemovePermissionBinder : QueueBinder
    {
        public string Label { get; set; }
        public string RLabel { get { return Expand(Label); } }
    }

    public class SendMessageBinder : QueueBinder
    {
        public string MessageData { get; set; }
        public string RMessageData { get { return Expand(MessageData); } }
        public string Dataset { get; set; }
    }

    public class SetQueueAttributeBinder : QueueBinder
    {
        /// <summary>
        /// Starts as an empty list, so a binder built without attributes reports an empty list
        /// rather than null.
        /// </summary>
        public List<Constructs.Attribute> Attributes { get; set; } = new List<Constructs.Attribute>();
    }
}

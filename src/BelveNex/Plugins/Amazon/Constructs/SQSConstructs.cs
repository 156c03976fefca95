namespace BelveNex.Plugins.Amazon.Constructs.SQS
{
    public class SQSConfigConstruct : ConfigConstruct { }

    /// <summary>
    /// A message as the queue returned it.
    /// </summary>
    public class SQSMessageConstruct
    {
        public string Attribute { get; set; }
        public string Body { get; set; }
        public string MD5OfBody { get; set; }
        public string MessageId { get; set; }
        public string ReceiptHandle { get; set; }
    }
}

/*
 * A plain holder of string fields naming the resource involved in a failed call. In the SQS
 * runtimes shown, each caller fills only the fields it knows and passes the object to GetSQSError,
 * which reads QueueName, QueueURL and Receipt to fill error messages.
 */
namespace BelveNex.Plugins.Amazon.Runtime
{
    public class ErrorArgs
    {
        public string DomainName { get; set; }
        public string Query { get; set; }
        public string DBInstanceID { get; set; }
        public string DBSnapShotID { get; set; }
        public string DBSecurityGroup { get; set; }

        public string SecurityGroupName { get; set; }

        // Using SQS Activity
        public string QueueName { get; set; }
        /// <summary>
        /// GetSQSError uses this for invalid-address and missing-queue errors when QueueName is
        /// null.
        /// </summary>
        public string QueueURL { get; set; }
        /// <summary>
        /// GetSQSError reports this value for an invalid receipt handle error.
        /// </summary>
        public string Receipt { get; set; }

        public string EC2InstanceId { get; set; }
        public string EC2VolumeID { get; set; }
        public string EC2SnapShotID { get; set; }
        public string VolumeIds { get; set; }
        public string PublicIP { get; set; }
        public string CidrIP { get; set; }
        public string KeyPairName { get; set; }

        public string BucketName { get; set; }
        public string S3KeyName { get; set; }
        public string FileName { get; set; }

        public string DestBucketName { get; set; }
    }
}

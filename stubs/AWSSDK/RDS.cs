// Stands in for AWSSDK.RDS (Amazon Relational Database Service), which no package registry here serves:
// the client sends the RDS Query API (Version 2014-10-31); call Invoke("DescribeDBInstances", ...) and read the XML.
using System;
using System.Net;
using Amazon.Runtime;
using Amazon.Runtime.QueryStub;

namespace Amazon.RDS
{
    public class AmazonRDSConfig : QueryServiceConfig { }

    public class AmazonRDSClient : QueryServiceClient
    {
        public AmazonRDSClient(string accessKey, string secretKey, AmazonRDSConfig config)
            : base(accessKey, secretKey, config, "rds", "2014-10-31") { }

        protected override Exception CreateException(string code, string message, HttpStatusCode status)
            => new AmazonRDSException(message, null, ErrorTypeOf(status), code, null, status);
    }

    public class AmazonRDSException : AmazonServiceException
    {
        public AmazonRDSException(string message, Exception innerException, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, innerException, errorType, errorCode, requestId, statusCode) { }
    }
}

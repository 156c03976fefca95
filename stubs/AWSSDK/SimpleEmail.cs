// Stands in for AWSSDK.SimpleEmail (Amazon SES, classic API), which no package registry here serves:
// the client sends the SES Query API (Version 2010-12-01); call Invoke("ListIdentities", ...) and read the XML.
using System;
using System.Net;
using Amazon.Runtime;
using Amazon.Runtime.QueryStub;

namespace Amazon.SimpleEmail
{
    public class AmazonSimpleEmailServiceConfig : QueryServiceConfig { }

    public class AmazonSimpleEmailServiceClient : QueryServiceClient
    {
        public AmazonSimpleEmailServiceClient(string accessKey, string secretKey, AmazonSimpleEmailServiceConfig config)
            : base(accessKey, secretKey, config, "ses", "2010-12-01") { }

        protected override string DefaultServiceURL => "https://email.us-east-1.amazonaws.com/";

        protected override Exception CreateException(string code, string message, HttpStatusCode status)
            => new AmazonSimpleEmailServiceException(message, null, ErrorTypeOf(status), code, null, status);
    }

    public class AmazonSimpleEmailServiceException : AmazonServiceException
    {
        public AmazonSimpleEmailServiceException(string message, Exception innerException, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, innerException, errorType, errorCode, requestId, statusCode) { }
    }
}

// Stands in for AWSSDK.SimpleDB (Amazon SimpleDB), which no package registry here serves:
// the client sends the SimpleDB Query API (Version 2009-04-15); call Invoke("ListDomains", ...) and read the XML.
using System;
using System.Net;
using Amazon.Runtime;
using Amazon.Runtime.QueryStub;

namespace Amazon.SimpleDB
{
    public class AmazonSimpleDBConfig : QueryServiceConfig { }

    public class AmazonSimpleDBClient : QueryServiceClient
    {
        public AmazonSimpleDBClient(string accessKey, string secretKey, AmazonSimpleDBConfig config)
            : base(accessKey, secretKey, config, "sdb", "2009-04-15") { }

        protected override string DefaultServiceURL => "https://sdb.amazonaws.com/";

        protected override Exception CreateException(string code, string message, HttpStatusCode status)
            => new AmazonSimpleDBException(message, null, ErrorTypeOf(status), code, null, status);
    }

    public class AmazonSimpleDBException : AmazonServiceException
    {
        public AmazonSimpleDBException(string message, Exception innerException, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, innerException, errorType, errorCode, requestId, statusCode) { }
    }
}

/*
 * Shared base for the DynamoDB table activities. It resolves the connection configuration for a
 * step and turns a failure into an activity error. GetDynamoDBClient chooses between a stored
 * session and a fresh configuration built from the binder, and GetDynamoDBError is called from the
 * table runtimes' catch blocks.
 */
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Constructs.EC2;
using BelveNex.Plugins.Runtime;
using System;
using System.Diagnostics.Contracts;
using BelveNex.Plugins.Amazon.Constructs.DynamoDB;
using BelveNex.Plugins.Amazon.Constructs.SES;
using Amazon.DynamoDBv2;
using BelveNex.Plugins.Types;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
  public abstract class DynamoDBRunTime:ActivityRuntime
  {
    protected DynamoDBConfigConstruct CreateDynamoDBClient(SessionBinder binder)
    {
      var ddbClient = new DynamoDBConfigConstruct();
      ddbClient.AccessKeyID = binder.RAccessKey;
      ddbClient.SecretAccessKeyID = binder.RSecretKey;
      ddbClient.ServiceURL = binder.ServiceUrl;
      ddbClient.UserAgent = binder.UserAgent;
      ddbClient.MaxErrorRetry = binder.MaxErrorRetry;
      ddbClient.ProxyHost = binder.ProxyHost;
      ddbClient.ProxyPort = binder.ProxyPort;
      ddbClient.ProxyUsername = binder.ProxyUsername;
      ddbClient.ProxyPassword = binder.ProxyPassword;
      ddbClient.SignatureMethod = binder.SignatureMethod;
      ddbClient.SignatureVersion = binder.SignatureVersion;
      return ddbClient;
    }
    protected void GetDynamoDBError(Exception ex, ErrorArgs arg)
    {
      // Only DynamoDB service exceptions carry an ErrorCode, which is logged when it is non-empty.
      // Every other exception goes straight to the throw.
      if (ex is AmazonDynamoDBException)
      {
        AmazonDynamoDBException amazonException = (AmazonDynamoDBException)ex;
        if (!string.IsNullOrEmpty(amazonException.ErrorCode))
        {
          Log(amazonException.ErrorCode);
        }
      }
      throw new ActivityException(AmazonError.DynamoDBFailed, Resources.Plugins.Amazon.R.ErrorDynamoDBFailed_f, ex.Message);
    }
    protected DynamoDBConfigConstruct GetDynamoDBClient(SessionBinder binder)
    {
      // In Session mode the stored object is cast to DynamoDBConfigConstruct, so a session under
      // that name that holds another type throws InvalidCastException. Any other mode builds a new
      // configuration on each call.
      return binder.Mode == Provider.Session ? (DynamoDBConfigConstruct)GetSession(binder.SessionName) : CreateDynamoDBClient(binder);
    }
  }
}

/*
 * Builds a DynamoDB connection configuration from the step's binder and stores it under the step's
 * session name. Later table activities running in session mode pick it up through
 * GetDynamoDBClient instead of carrying their own credentials and proxy settings.
 */
using System;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Constructs.DynamoDB;
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes = typeof(CreateSessionActivity))]
    public class CreateSessionRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            Log(Resources.Plugins.Amazon.R.ActivityRunningCreateSession, Resources.Plugins.Amazon.R.ActionTitleDynamoDB, sessionName);
            Progress = 30;
            CreateSessionBinder binder = (CreateSessionBinder)args.Binder;
            // The fields copied here match CreateDynamoDBClient in DynamoDBRunTime. A setting
            // added to one needs adding to the other, or session and direct connections would be
            // configured differently.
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
            Progress = 60;
            AddSession(sessionName, ddbClient, false);
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Builds an SQS connection configuration from the binder's credentials, endpoint, proxy and
 * signing settings. It stores that configuration under the step's session name. Later SQS steps
 * whose binder Mode is Connection fetch it with GetSession and cast it back to SQSConfigConstruct,
 * so the stored type must stay SQSConfigConstruct.
 */
using System;
using System.Linq;
using BelveNex.Resources.Plugins.Amazon;
using BelveNex.Plugins;
using BelveNex.Plugins.Amazon.Activities.SQS;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Constructs.SQS;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.v11;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SQS
{
    [ActivityRuntime(Executes = typeof(CreateSessionActivity))]
    public class CreateSessionRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sesName = args.SessionName;
            Log(R.ActivityRunningAmazonCreateSession, "SQS", sesName);
            Progress = 30;

            //Get the sqs binder from layout file
            CreateSessionBinder binder = (CreateSessionBinder)args.Binder;
            //create a client
            SQSConfigConstruct client = new SQSConfigConstruct();
            // The same field-by-field copy as SQSRunTime.CreateSQSClient(SessionBinder); if the
            // two are not kept in step, session-based and direct connections can end up configured
            // differently.
            client.AccessKeyID = binder.RAccessKey;
            client.SecretAccessKeyID = binder.RSecretKey;
            client.ServiceURL = binder.ServiceUrl;
            client.UserAgent = binder.UserAgent;
            client.MaxErrorRetry = binder.MaxErrorRetry;
            client.ProxyHost = binder.ProxyHost;
            client.ProxyPort = binder.ProxyPort;
            client.ProxyUsername = binder.ProxyUsername;
            client.ProxyPassword = binder.ProxyPassword;
            client.SignatureMethod = binder.SignatureMethod;
            client.SignatureVersion = binder.SignatureVersion;

            Progress = 60;

            // Stored under args.SessionName, the name later steps pass to GetSession through
            // binder.SessionName.
            AddSession(sesName, client, false);
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

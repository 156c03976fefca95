/*
 * Turns the settings of an S3 create-session step into an S3ConfigConstruct and stores it under
 * the step's session name. Later S3 steps can then look the connection up by that name instead of
 * carrying credentials. The binder's values are copied field by field without checks, with the URL
 * protocol kept as its enum name text. Progress moves to 30, then 60, then to the result-created
 * value.
 */
using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.S3;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.S3
{
    [ActivityRuntime(Executes = typeof(CreateSessionActivity))]
    public class CreateSessionRuntime : ActivityRuntime
    {
        #region Protected / Public / Internal Methods
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            Log(R.ActivityRunningAmazonCreateSession, "S3Session", sessionName);

            CreateSessionBinder binder = (CreateSessionBinder)args.Binder;
            Progress = 30;

            S3ConfigConstruct creds = new S3ConfigConstruct();
            creds.AccessKeyID = binder.RAccessKey;
            creds.SecretAccessKeyID = binder.RSecretKey;
            creds.CommunicationProtocol = binder.URLProtocol.ToString();
            creds.ServiceURL = binder.ServiceUrl;
            creds.UserAgent = binder.UserAgent;
            creds.MaxErrorRetry = binder.MaxErrorRetry;
            creds.ProxyHost = binder.ProxyHost;
            creds.ProxyPort = binder.ProxyPort;
            creds.ProxyUsername = binder.ProxyUsername;
            creds.ProxyPassword = binder.ProxyPassword;

            Progress = 60;
            // Registers the construct under sessionName. GetS3Client in S3RunTime later fetches it
            // with GetSession and casts it back to S3ConfigConstruct, so only this type may be
            // stored here.
            AddSession(sessionName, creds, false);
            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

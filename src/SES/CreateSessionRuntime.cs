/*
 * Builds an SESConfigConstruct from an SES create-session step's binder and stores it under the
 * step's session name. SESRunTime.GetSESClient later fetches it for steps in session mode. Besides
 * credentials, service URL, retry and proxy settings, the signature method and version are copied
 * as well. Progress moves to 30, then 60, then to result-created.
 */
using BelveNex.Plugins.Amazon.Activities.SES;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Constructs.SES;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SES
{
    [ActivityRuntime(Executes = typeof(CreateSessionActivity))]
    public class CreateSessionRuntime : ActivityRuntime
    {
        #region Protected / Public / Internal Methods
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            Log(R.ActivityRunningCreateSession, R.ActionTitleSES, sessionName);

            Progress = 30;

            CreateSessionBinder binder = (CreateSessionBinder)args.Binder;

            SESConfigConstruct creds = new SESConfigConstruct();
            creds.AccessKeyID = binder.RAccessKey;
            creds.SecretAccessKeyID = binder.RSecretKey;
            creds.ServiceURL = binder.ServiceUrl;
            creds.UserAgent = binder.UserAgent;
            creds.MaxErrorRetry = binder.MaxErrorRetry;
            creds.ProxyHost = binder.ProxyHost;
            creds.ProxyPort = binder.ProxyPort;
            creds.ProxyUsername = binder.ProxyUsername;
            creds.ProxyPassword = binder.ProxyPassword;
            creds.SignatureMethod = binder.SignatureMethod;
            creds.SignatureVersion = binder.SignatureVersion;

            Progress = 60;
            // The stored object must be an SESConfigConstruct, because GetSESClient casts whatever
            // it finds under the name back to that type.
            AddSession(sessionName, creds, false);

            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

/*
 * Keeps named EC2 sessions for the workflow. The create step copies the binder's credentials,
 * endpoint, retry, proxy and signing fields into an EC2ConfigConstruct and registers it under the
 * session name. The end step removes that name again.
 */
using System;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Constructs.EC2;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(CreateSessionActivity))]
    public class CreateSessionRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string name = args.SessionName;

            Log(R.ActivityRunningAmazonCreateSession, "EC2Session", name);
            this.Progress = 30;

            CreateSessionBinder _binder = (CreateSessionBinder)args.Binder;
            EC2ConfigConstruct config = new EC2ConfigConstruct();
            config.AccessKeyID = _binder.RAccessKey;
            config.SecretAccessKeyID = _binder.RSecretKey;
            config.ServiceURL = _binder.ServiceUrl;
            config.UserAgent = _binder.UserAgent;
            config.MaxErrorRetry = _binder.MaxErrorRetry;
            config.ProxyHost = _binder.ProxyHost;
            config.ProxyPort = _binder.ProxyPort;
            config.ProxyUsername = _binder.ProxyUsername;
            config.ProxyPassword = _binder.ProxyPassword;
            config.SignatureMethod = _binder.SignatureMethod;
            config.SignatureVersion = _binder.SignatureVersion;
            this.Progress = 60;
            // Stores the configuration under the session name. EC2RunTime.GetEC2Client later
            // fetches it with GetSession and casts it back to EC2ConfigConstruct when a binder's
            // mode is Provider.Connection.
            AddSession(name, config, false);
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }

    [ActivityRuntime(Executes = typeof(EndSessionActivity))]
    public class EndSessionRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string name = args.SessionName;
            this.Progress = 30;

            Log(R.ActivityRunningEC2EndSession, name);
            // Removes the entry that CreateSessionRuntime registered under this name.
            RemoveSession(name);
            this.Progress = 60;
        }
    }
}

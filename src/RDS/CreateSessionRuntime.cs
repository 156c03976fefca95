/*
 * Builds an RDS connection config from the session binder's credential, endpoint, proxy and
 * signature fields. It stores the config under the activity's session name with AddSession, so
 * later RDS activities can fetch it by that name through GetSession. The field copy matches
 * RDSRunTime.CreateRDSClient(SessionBinder), so a field added to one must also be added to the
 * other.
 */
using System;
using BelveNex.Plugins;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Constructs.RDS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Activities.RDS;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.RDS
{
    [ActivityRuntime(Executes = typeof(CreateSessionActivity))]
    public class CreateSessionRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            Log(R.ActivityRunningAmazonCreateSession, "RDS", sessionName);

            CreateSessionBinder binder = (CreateSessionBinder)args.Binder;
            this.Progress = 30;
            RDSConfigConstruct cfg = new RDSConfigConstruct();
            cfg.AccessKeyID = binder.RAccessKey;
            cfg.SecretAccessKeyID = binder.RSecretKey;
            cfg.ServiceURL = binder.ServiceUrl;
            cfg.UserAgent = binder.UserAgent;
            cfg.MaxErrorRetry = binder.MaxErrorRetry;
            cfg.ProxyHost = binder.ProxyHost;
            cfg.ProxyPort = binder.ProxyPort;
            cfg.ProxyUsername = binder.ProxyUsername;
            cfg.ProxyPassword = binder.ProxyPassword;
            cfg.SignatureMethod = binder.SignatureMethod;
            cfg.SignatureVersion = binder.SignatureVersion;
            this.Progress = 60;
            // Registers the config under sessionName. The base class's lookups cast it back to
            // RDSConfigConstruct when they read it.
            this.AddSession(sessionName, cfg, false);

            this.Progress = ProgressValue.RESULTCREATED;
        }
    }
}

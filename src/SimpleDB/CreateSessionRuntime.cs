/*
 * Opens a named SimpleDB session. The access key, secret key, service URL, proxy, retry and
 * signature settings from the binder are copied into a new SimpleDBConfigConstruct. That construct
 * is stored under the session name, so later activities in session mode can fetch it through
 * GetSimpleDBClient. No client is connected here, so wrong credentials only show up when a later
 * activity uses the session.
 */
using System;

using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Constructs.SimpleDB;

using BelveNex.Resources.Plugins;
using BelveNex.Resources.Plugins.Amazon;
using BelveNex.Plugins.Amazon.Activities.SimpleDB;
using BelveNex.Plugins.Amazon.Client;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SimpleDB
   
{
    [ActivityRuntime(Executes = typeof(CreateSessionActivity))]
    public class CreateSessionRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            String sessionName = args.SessionName;
            Log(R.ActivityRunningAmazonCreateSession, "SimpleDB", sessionName);
            CreateSessionBinder b = (CreateSessionBinder)args.Binder;
            Progress = 30;

            SimpleDBConfigConstruct conn = new SimpleDBConfigConstruct();
            conn.AccessKeyID = b.RAccessKey;
            conn.SecretAccessKeyID = b.RSecretKey;
            conn.ServiceURL = b.ServiceUrl;
            conn.UserAgent = b.UserAgent;
            conn.MaxErrorRetry = b.MaxErrorRetry;
            conn.ProxyHost = b.ProxyHost;
            conn.ProxyPort = b.ProxyPort;
            conn.ProxyUsername = b.ProxyUsername;
            conn.ProxyPassword = b.ProxyPassword;
            conn.SignatureMethod = b.SignatureMethod;
            conn.SignatureVersion = b.SignatureVersion;
                       
            Progress = 60;

            // Stored under args.SessionName, the same name EndSessionRuntime passes to
            // RemoveSession.
            this.AddSession(sessionName, conn, false);
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

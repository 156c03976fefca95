/*
 * Removes the named RDS session from the runtime's session store, so later activities can no
 * longer resolve its config through GetSession. Progress moves from 30 to 60.
 */
using System;
using BelveNex.Plugins;
using BelveNex.Plugins.Amazon.Binders.RDS;
using BelveNex.Plugins.Amazon.Constructs.RDS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Activities.RDS;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.RDS
{
    [ActivityRuntime(Executes = typeof(EndSessionActivity))]
    public class EndSessionRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            this.Progress = 30;
            this.Log(R.ActivityRunningRDSEndSession, sessionName);
            this.RemoveSession(sessionName);
            this.Progress = 60;
        }
    }
}

/*
 * Removes the named session from the runtime, so later steps can no longer fetch it. Unlike the
 * other SQS steps, it leaves Progress at 60 instead of setting RESULTCREATED.
 */
using System;
using BelveNex.Resources.Plugins.Amazon;
using BelveNex.Plugins;
using BelveNex.Plugins.Amazon.Activities.SQS;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SQS
{
    [ActivityRuntime(Executes = typeof(EndSessionActivity))]
    public class EndSessionRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sesName = args.SessionName;
            Progress = 30;
            Log(R.ActivityRunningSQSEndSession, sesName);

            RemoveSession(sesName);
            Progress = 60;
        }
    }
}

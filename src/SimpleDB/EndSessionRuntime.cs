/*
 * Ends a named session by removing its stored connection settings, after which session-mode
 * activities can no longer fetch them under that name.
 */
using System;

using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Activities.SimpleDB;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Constructs.SimpleDB;

using BelveNex.Resources.Plugins;
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SimpleDB
{
    [ActivityRuntime(Executes = typeof(EndSessionActivity))]
    public class EndSessionRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {

            String sessionName = args.SessionName;

            Progress = 30;
            Log(R.ActivityRunningSimpleDBEndSession, sessionName);

            RemoveSession(sessionName);
            // Progress stops at 60 here; this step never sets ProgressValue.RESULTCREATED.
            Progress = 60;
        }
    }
}

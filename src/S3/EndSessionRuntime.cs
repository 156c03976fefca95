/*
 * Ends a named S3 session by logging the step and removing the entry that AddSession stored under
 * that name. Progress is left at 60 rather than the result-created value.
 */
using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.S3
{
    [ActivityRuntime(Executes = typeof(EndSessionActivity))]
    public class EndSessionRuntime : ActivityRuntime
    {
        #region Protected / Public Methods
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            Progress = 30;
            Log(R.ActivityRunningS3EndSession, sessionName);
            RemoveSession(sessionName);
            Progress = 60;
        }
        #endregion
    }
}

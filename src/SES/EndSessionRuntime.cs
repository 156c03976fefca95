/*
 * Ends a named SES session by logging with the SES title and removing the settings AddSession
 * stored under that name. Progress is left at 60. Later SES steps in session mode look settings up
 * by this name through GetSESClient.
 */
using BelveNex.Plugins.Amazon.Activities.SES;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SES
{
    [ActivityRuntime(Executes = typeof(EndSessionActivity))]
    public class EndSessionRuntime : ActivityRuntime
    {
        #region Protected / Public Methods
        protected override void ExecuteStep(ExecuteArgs args)
        {
            string sessionName = args.SessionName;
            Progress = 30;
            Log(R.ActivityRunningEndSession, R.ActionTitleSES, sessionName);
            RemoveSession(sessionName);
            Progress = 60;
        }
        #endregion
    }
}

/*
 * Logs the end of a DynamoDB session and then drops the session named in the step's arguments
 * through RemoveSession.
 */
using System;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes = typeof(EndSessionActivity))]
    public class EndSessionRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var sessionName = args.SessionName;
            Progress = 30;
            Log(Resources.Plugins.Amazon.R.ActivityRunningEndSession, Resources.Plugins.Amazon.R.ActionTitleDynamoDB, sessionName);
            RemoveSession(sessionName);
            Progress = 60;
        }
    }
}

/*
 * Deletes one SES identity named by the binder. It connects with the session or custom settings
 * from GetSESClient and runs the delete through ThreadExecution. Failures are reported through
 * GetSESError, which always throws, so the final progress update is reached only after a
 * successful delete.
 */
using BelveNex.Plugins.Amazon.Activities.SES;
using BelveNex.Plugins.Amazon.Binders.SES;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.SES;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Amazon;
using Amazon.SimpleEmail;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SES
{
    [ActivityRuntime(Executes = typeof(DeleteIdentityActivity))]
    public class DeleteIdentityRuntime : SESRunTime
    {
        #region Protected / Public Methods
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteIdentityBinder binder = (DeleteIdentityBinder)args.Binder;

            SESClient sesClient = new SESClient();
            sesClient.ConnectToAmazon(GetSESClient(binder));
            Progress = 30;

            Log(R.ActivityRunningSESDeleteIdentity, binder.RIdentity);

            try
            {
                ThreadExecution.Execute(
                () =>
                {
                    sesClient.DeleteIdentity(binder.RIdentity);
                }, this);
            }
            catch (AmAbortException)
            {
                // Rethrown untouched so that an abort is not wrapped as the PW121 SES failure by
                // the general catch below.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                GetSESError(ex, arg);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

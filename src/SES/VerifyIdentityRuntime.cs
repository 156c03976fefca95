/*
 * Starts SES verification of one identity, an e-mail address or a domain as chosen by
 * IdentityType. For domains it stores the returned token in the binder's result variable. The call
 * runs inside ThreadExecution with the same split as the other SES steps: aborts are rethrown, and
 * other failures go to GetSESError, which always throws.
 */
using BelveNex.Plugins.Amazon.Activities.SES;
using BelveNex.Plugins.Amazon.Actions;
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
    [ActivityRuntime(Executes = typeof(VerifyIdentityActivity))]
    public class VerifyIdentityRuntime : SESRunTime
    {
        #region Protected / Public Methods
        protected override void ExecuteStep(ExecuteArgs args)
        {
            VerifyIdentityBinder binder = (VerifyIdentityBinder)args.Binder;

            SESClient sesClient = new SESClient();
            sesClient.ConnectToAmazon(GetSESClient(binder));
            Progress = 30;
            
            Log(R.ActivityRunningSESVerifyIdentity, binder.RIdentity, binder.IdentityType);

            string token = string.Empty;
            try
            {
                ThreadExecution.Execute(
                () =>
                {
                    // Only a domain's verification returns a token; it is stored for domains, and
                    // e-mail identities leave the variable untouched.
                    token = sesClient.VerifyIdentity(binder.RIdentity, binder.IdentityType);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                // Because this call throws, the token write below happens only after a successful
                // verify, never with the empty start value left by a failure.
                GetSESError(ex, arg);
            }
            // Only domain identities write the token to the result variable.
            if (binder.IdentityType == IdentityType.Domain)
            {
                UpdateVariable(binder.ResultVariable, token);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

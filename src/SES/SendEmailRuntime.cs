/*
 * Sends one e-mail described by the binder through SES and can store the returned message ID in a
 * workflow variable. The send runs inside ThreadExecution. An abort is rethrown as is, and any
 * other failure goes to GetSESError, which always throws, so no variable is updated after a failed
 * send.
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
    [ActivityRuntime(Executes = typeof(SendEmailActivity))]
    public class SendEmailRuntime : SESRunTime
    {
        #region Protected / Public Methods
        protected override void ExecuteStep(ExecuteArgs args)
        {
            SendEmailBinder binder = (SendEmailBinder)args.Binder;

            SESClient sesClient = new SESClient();
            sesClient.ConnectToAmazon(GetSESClient(binder));
            Progress = 30;

            Log(R.ActivityRunningSESSendEmail, binder.Subject, binder.RTo, binder.RFrom);

            // Captured by the lambda below and read only after the send has completed.
            string messageId = string.Empty;
            try
            {
                ThreadExecution.Execute(
                () =>
                {
                    messageId = sesClient.SendEmail(binder);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                GetSESError(ex, arg);
            }
            // A null or empty ResultVariable means the message ID is dropped; nothing else in the
            // step uses it.
            if (!string.IsNullOrEmpty(binder.ResultVariable))
                UpdateVariable(binder.ResultVariable, messageId);

            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

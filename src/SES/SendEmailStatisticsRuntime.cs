/*
 * Fetches the account's SES sending quota into one dataset. When a second dataset name is given,
 * it also fetches the sending statistics into another. Both calls share one ThreadExecution run,
 * so a failure in either one stops the step through GetSESError before any dataset is created.
 */
using BelveNex.Plugins.Amazon.Activities.SES;
using BelveNex.Plugins.Amazon.Binders.SES;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.SES;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using Amazon.SimpleEmail;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SES
{
    [ActivityRuntime(Executes = typeof(SendEmailStatisticsActivity))]
    public class SendEmailStatisticsRuntime : SESRunTime
    {
        #region Protected / Public Methods
        protected override void ExecuteStep(ExecuteArgs args)
        {
            SendEmailStatisticsBinder binder = (SendEmailStatisticsBinder)args.Binder;

            SESClient sesClient = new SESClient();
            sesClient.ConnectToAmazon(GetSESClient(binder));
            Progress = 30;

            Log(R.ActivityRunningSESSendEmailStatistics, binder.RResultDataset);

            DataSet resultDataset = null;
            DataSet statisticsDataset = null;

            try
            {
                ThreadExecution.Execute(
                () =>
                {
                    resultDataset = sesClient.GetSendQuota();
                    // Statistics are requested only when a dataset name for them is set, so no
                    // call is made for data the step would discard.
                    if (!string.IsNullOrEmpty(binder.StatisticsDataset))
                    {
                        statisticsDataset = sesClient.GetSendStatistics();
                    }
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
            CreateDataset(binder.RResultDataset, resultDataset);

            // The same test again, so CreateDataset is never handed the null statisticsDataset
            // left when no statistics were requested.
            if (!string.IsNullOrEmpty(binder.StatisticsDataset))
            {
                CreateDataset(binder.StatisticsDataset, statisticsDataset);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

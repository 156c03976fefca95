/*
 * Lists the SES identities of the connected account into a dataset whose name the binder gives.
 * The call runs inside ThreadExecution and writes its result into a captured local. Any failure
 * other than an abort goes to GetSESError, which always throws, so the dataset is created only
 * after the call returns.
 */
using BelveNex.Plugins.Amazon.Activities.SES;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders.SES;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Amazon;
using Amazon.SimpleEmail;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SES
{
    [ActivityRuntime(Executes = typeof(ListIdentitiesActivity))]
    public class ListIdentitiesRuntime : SESRunTime
    {
        #region Protected / Public Methods
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ListIdentitiesBinder binder = (ListIdentitiesBinder)args.Binder;

            SESClient sesClient = new SESClient();
            sesClient.ConnectToAmazon(GetSESClient(binder));

            Progress = 30;

            Log(R.ActivityRunningSESListIdentities, binder.RResultDataset);

            // Assigned inside the lambda. A failed call ends in a throw before CreateDataset, so
            // this null start value is never handed on after a failure.
            DataSet resultDataset = null;
            
            try
            {
                ThreadExecution.Execute(
                () =>
                {
                    resultDataset = sesClient.ListIdentities();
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
            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

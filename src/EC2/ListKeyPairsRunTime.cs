/*
 * Lists EC2 key pair names and writes them into a one-column KeyPairName dataset named by
 * binder.RDataset. GetKeyPairs runs inside ThreadExecution.Execute after the client connects with
 * the session from GetEC2Client. Its result is captured in a local that starts as null.
 */
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;
using System.Collections.Generic;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(ListKeyPairsActivity))]
    public class ListKeyPairsRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ListKeyPairsBinder binder = (ListKeyPairsBinder)args.Binder;
            var sessionEC2 = GetEC2Client(binder);
            Progress = 30;
            EC2Client ec2client = new EC2Client();
            ec2client.ConnectToAmazon(sessionEC2);
            string dataset = binder.RDataset;
            Log(R.ActivityRunningEC2ListKeyPairs, dataset);
            List<string> list = null;

            try
            {
                ThreadExecution.Execute(delegate
                {
                    list = ec2client.GetKeyPairs();

                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // A failed call reaches GetEC2Error with an empty ErrorArgs, since the listing has
                // no input to record, and list stays null.
                ErrorArgs error = new ErrorArgs();
                GetEC2Error(exc, error);
            }

            // A failed listing creates no dataset; an empty one creates it with no rows.
            if (list != null)
            {
                var ds = new Types.DataSet(new[] { "KeyPairName" });
                // One row per name, in the order the client returned them.
                foreach (string keyPair in list)
                    ds.Rows.Add(ds.CreateRow(keyPair));

                CreateDataset(dataset, ds);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Lists EC2 addresses for the public IP value from the binder. Each one is written as a row of
 * InstanceID and PublicIP into the dataset named by binder.RDataset. The call runs inside
 * ThreadExecution.Execute after connecting with the session from GetEC2Client.
 */
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.EC2;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;
using System.Collections.Generic;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(ListAddressesActivity))]
    public class ListAddressesRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ListAddressBinder binder = (ListAddressBinder)args.Binder;
            var sessionEC2 = GetEC2Client(binder);
            Progress = 30;
            EC2Client ec2client = new EC2Client();
            ec2client.ConnectToAmazon(sessionEC2);
            string publicIP = binder.PublicIP;
            string dataset = binder.RDataset;
            Log(R.ActivityRunningEC2ListAddresses, dataset);
            List<EC2AddressConstruct> list = null;

            try
            {
                ThreadExecution.Execute(delegate
                {
                    // List Amazon EC2 address
                    list = ec2client.ListAddresses(publicIP);

                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                ErrorArgs error = new ErrorArgs();
                error.PublicIP = publicIP;
                GetEC2Error(exc, error);
            }

            // The dataset is built and created even when the list is null or empty, so a failure
            // whose handler returns still yields an empty dataset with both columns.
            var ds = new Types.DataSet(new[] { "InstanceID", "PublicIP"});
            if (list != null && list.Count > 0)
            {
                // Row values follow the column order: instance ID first, then public IP.
                foreach (EC2AddressConstruct address in list)
                    ds.Rows.Add(ds.CreateRow(address.InstanceId, address.PublicIp));
            }

            CreateDataset(dataset, ds);

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

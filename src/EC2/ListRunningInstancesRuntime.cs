/*
 * Lists the EC2 instances returned by client.GetRunningInstances and writes them into a named
 * dataset. The instance ids from the ListRunningInstancesBinder are passed straight to the client,
 * and the call runs inside ThreadExecution.Execute. The result is captured into a local list
 * through the lambda. Each returned instance becomes one row of a 30-column table, which goes to
 * CreateDataset when a dataset name is set. Non-abort failures are routed to GetEC2Error with the
 * instance ids.
 */
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.EC2;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Amazon;
using System;
using System.Collections.Generic;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(ListRunningInstancesActivity))]
    public class ListRunningInstancesRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (ListRunningInstancesBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            // InstanceID is read without the R prefix used for the dataset name below. Its value
            // goes unchanged to both GetRunningInstances and the error arguments.
            var instanceIDs = binder.InstanceID;
            var datasetName = binder.RDataset;

            // The log names the target dataset rather than the instances.
            Log(R.ActivityRunningEC2ListRunningInstances, datasetName);

            // The list stays null if the call fails and GetEC2Error returns, which the null check
            // below handles.
            List<EC2RunningInstanceConstruct> runInstances = null;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    runInstances = client.GetRunningInstances(instanceIDs);
                }, this);
               
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                ErrorArgs para = new ErrorArgs();
                para.EC2InstanceId = instanceIDs;
                GetEC2Error(error, para);
            }
            // An empty or null dataset name skips building the table entirely.
            if (!string.IsNullOrEmpty(datasetName))
            {
                var dataset = new DataSet("AmiLaunchIndex", "Architecture", "GroupName", "ImageID", "InstanceID", "InstanceLifecycle", "InstanceState", "InstanceType", "IPAddress", "KernelId", "KeyName", "LaunchTime", "Monitoring", "OwnerID", "Placement", "Platform", "PrivateDnsName", "PrivateIPAddress", "ProductCode", "PublicDnsName", "RamdiskID", "RequesterID", "ReservationID", "RootDeviceName", "RootDeviceType", "SpotInstanceRequestID", "StateReason", "StateTransitionReason", "SubnetID", "VpcID");
                // A null or empty result still yields a dataset with all 30 columns and zero rows.
                if (runInstances != null && runInstances.Count > 0)
                {
                    foreach (EC2RunningInstanceConstruct instance in runInstances)
                    {
                        // The CreateRow arguments follow the 30 column names above in the same
                        // order. A new column must be added at the same position in both lists, or
                        // values land under the wrong heading.
                        dataset.Rows.Add(dataset.CreateRow(instance.AmiLaunchIndex, instance.Architecture, instance.GroupName, instance.ImageId, instance.InstanceId, instance.InstanceLifecycle, instance.InstanceState, instance.InstanceType, instance.IpAddress, instance.KernelId, instance.KeyName, instance.LaunchTime, instance.Monitoring, instance.OwnerId, instance.Placement, instance.Platform, instance.PrivateDnsName, instance.PrivateIpAddress, instance.ProductCode, instance.PublicDnsName, instance.RamdiskId, instance.RequesterId, instance.ReservationId, instance.RootDeviceName, instance.RootDeviceType, instance.SpotInstanceRequestId, instance.StateReason, instance.StateTransitionReason, instance.SubnetId, instance.VpcId));
                    }
                }
                CreateDataset(datasetName, dataset);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

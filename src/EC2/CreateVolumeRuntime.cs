/*
 * Creates an EC2 volume from the size, availability zone and optional snapshot id in a
 * CreateVolumeBinder. client.CreateVolume runs inside ThreadExecution.Execute, and its result is
 * captured into a local variable through the lambda. Non-abort failures go to GetEC2Error with the
 * snapshot id. When a dataset name is given, the new volume's seven fields become a table with at
 * most one row, passed to CreateDataset.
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

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(CreateVolumeActivity))]
    public class CreateVolumeRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (CreateVolumeBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            var volumeSize = binder.RVolumeSize;
            var zone = binder.AvailabilityZone;
            var snapshotID = binder.SnapShotID;
            var datasetName = binder.Dataset;

            Log(R.ActivityRunningEC2CreateVolume, volumeSize);

            // The variable is assigned inside the lambda and stays null if the call fails and
            // GetEC2Error returns without throwing.
            EC2VolumeConstruct volume = null;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    volume = client.CreateVolume(zone, volumeSize, snapshotID);
                }, this);

            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                ErrorArgs para = new ErrorArgs();
                // The snapshot id is the only context passed to GetEC2Error; the zone and size are
                // not included.
                para.EC2SnapShotID = snapshotID;
                GetEC2Error(error, para);
            }
            if (!string.IsNullOrEmpty(datasetName))
            {
                var dataset = new DataSet("Attachment", "AvailabilityZone", "CreateTime", "Size", "SnapshotID", "Status", "VolumeID");
                // With no volume, the dataset is still created with its seven columns and no rows.
                // The CreateRow arguments match the column names in the same order.
                if (volume != null)
                {
                    dataset.Rows.Add(dataset.CreateRow(volume.Attachment, volume.AvailabilityZone, volume.CreateTime, volume.Size, volume.SnapshotId, volume.Status, volume.VolumeId));
                }
                CreateDataset(datasetName, dataset);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

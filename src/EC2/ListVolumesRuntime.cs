/*
 * Lists EC2 volumes through client.ListVolumes and stores them as a dataset. The binder's volume
 * ids go to the client unchanged, inside ThreadExecution.Execute. Each returned volume becomes a
 * row of seven columns. Non-abort failures go to GetEC2Error with the volume ids.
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
    [ActivityRuntime(Executes = typeof(ListVolumesActivity))]
    public class ListVolumesRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (ListVolumesBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            var volumeIds = binder.VolumeID;
            var datasetName = binder.RDataset;

            Log(R.ActivityRunningEC2ListVolumes, datasetName);

            // The list stays null when the call fails and GetEC2Error returns; the check below
            // handles that case.
            List<EC2VolumeConstruct> volumes = null;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    volumes = client.ListVolumes(volumeIds);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                ErrorArgs para = new ErrorArgs();
                para.VolumeIds = volumeIds;
                GetEC2Error(error, para);
            }
            // The table is built and passed to CreateDataset whether or not datasetName is empty,
            // because no dataset-name check guards this block.
            var dataset = new DataSet("Attachment", "AvailabilityZone", "CreateTime", "Size", "SnapshotId", "Status", "VolumeId");
            // A null or empty result still yields the seven-column dataset with zero rows.
            if (volumes != null && volumes.Count > 0)
            {
                foreach (EC2VolumeConstruct volume in volumes)
                {
                    // Argument order matches the seven column names in the same order.
                    dataset.Rows.Add(dataset.CreateRow(volume.Attachment, volume.AvailabilityZone, volume.CreateTime, volume.Size, volume.SnapshotId, volume.Status, volume.VolumeId));
                }
            }
            CreateDataset(datasetName, dataset);
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Takes a snapshot of the volume named in a CreateSnapShotBinder and, when asked, stores the
 * result as a dataset. client.CreateSnapshot runs inside ThreadExecution.Execute, and the lambda
 * writes its result into a local variable. Failures other than an abort go to GetEC2Error. When
 * the binder names a dataset, a table of the snapshot's nine fields, with at most one row, is
 * handed to CreateDataset.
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
    [ActivityRuntime(Executes = typeof(CreateSnapshotActivity))]
    public class CreateSnapshotRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (CreateSnapShotBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            var volumeId = binder.RVolumeID;
            var description = binder.Description;
            var datasetName = binder.Dataset;


            Log(R.ActivityRunningEC2CreateSnapShot, volumeId);

            // The variable is declared outside the lambda so the value assigned inside it is still
            // readable afterwards. It stays null if the call fails and GetEC2Error returns.
            EC2SnapshotConstruct snapshot = null;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    snapshot = client.CreateSnapshot(volumeId, description);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                ErrorArgs para = new ErrorArgs();
                para.VolumeIds = volumeId;
                GetEC2Error(error, para);
            }
            // An empty or null dataset name skips building the table; the snapshot is still
            // created.
            if (!string.IsNullOrEmpty(datasetName))
            {
                var dataset = new DataSet("Description", "OwnerAlias", "OwnerID", "Progress", "SnapshotID", "StartTime", "Status", "VolumeID", "VolumeSize");
                // A null snapshot still produces a dataset, with the nine columns and no rows. The
                // CreateRow arguments follow the column order above one for one.
                if (snapshot != null)
                {
                    dataset.Rows.Add(dataset.CreateRow(snapshot.Description, snapshot.OwnerAlias, snapshot.OwnerId, snapshot.Progress, snapshot.SnapshotId, snapshot.StartTime, snapshot.Status, snapshot.VolumeId, snapshot.VolumeSize));
                }
                CreateDataset(datasetName, dataset);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Lists EC2 snapshots through client.ListSnapshots and writes them into a named dataset. The
 * snapshot ids, owner and restorable-by values from the ListSnapShotsBinder go to the client as
 * given, inside ThreadExecution.Execute. Each returned snapshot becomes a row of nine columns.
 * Non-abort failures are passed to GetEC2Error with the snapshot ids.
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
    [ActivityRuntime(Executes = typeof(ListSnapShotsActivity))]
    public class ListSnapShotsRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (ListSnapShotsBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            // These three filters are read without the R prefix and passed on unchanged. The
            // snapshot ids also serve as the error context below.
            var snapshotIds = binder.SnapShotID;
            var owner = binder.Owner;
            var restorableBy = binder.RestorableBy;
            var datasetName = binder.RDataset;


            Log(R.ActivityRunningEC2ListSnapshots, datasetName);

            // The list is assigned inside the lambda and stays null if the call fails and
            // GetEC2Error returns.
            List<EC2SnapshotConstruct> snapshots = null;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    snapshots = client.ListSnapshots(snapshotIds, owner, restorableBy);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                ErrorArgs para = new ErrorArgs();
                para.EC2SnapShotID = snapshotIds;
                GetEC2Error(error, para);
            }
            // With no dataset name, no table is built and nothing is stored.
            if (!string.IsNullOrEmpty(datasetName))
            {
                // These column names differ in case from CreateSnapshotRuntime's (OwnerId rather
                // than OwnerID, and so on), so the two runtimes produce datasets with differently
                // spelled columns.
                var dataset = new DataSet("Description", "OwnerAlias", "OwnerId", "Progress", "SnapshotId", "StartTime", "Status", "VolumeId", "VolumeSize");
                // A null or empty result leaves the dataset with its nine columns and no rows.
                if (snapshots != null && snapshots.Count > 0)
                {
                    foreach (EC2SnapshotConstruct snapshot in snapshots)
                    {
                        // CreateRow arguments follow the column order above one for one.
                        dataset.Rows.Add(dataset.CreateRow(snapshot.Description, snapshot.OwnerAlias, snapshot.OwnerId, snapshot.Progress, snapshot.SnapshotId, snapshot.StartTime, snapshot.Status, snapshot.VolumeId, snapshot.VolumeSize));
                    }
                }
                CreateDataset(datasetName, dataset);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

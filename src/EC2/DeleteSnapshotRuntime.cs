/*
 * Deletes the EC2 snapshot whose id comes from a DeleteSnapShotBinder. The id is logged, then
 * client.DeleteSnapshot runs inside ThreadExecution.Execute. An abort is rethrown unchanged, and
 * other failures reach GetEC2Error with the snapshot id.
 */
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(DeleteSnapshotActivity))]
    public class DeleteSnapshotRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (DeleteSnapShotBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            var snapshotId = binder.RSnapShotID;

            Log(R.ActivityRunningEC2DeleteSnapShot, snapshotId);

            try
            {
                ThreadExecution.Execute(() =>
                {
                    client.DeleteSnapshot(snapshotId);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                // The snapshot id is the only context passed to GetEC2Error. Progress reaches
                // RESULTCREATED whenever GetEC2Error returns.
                ErrorArgs para = new ErrorArgs();
                para.EC2SnapShotID = snapshotId;
                GetEC2Error(error, para);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Deletes the EC2 volume whose id comes from a DeleteVolumeBinder. The id is logged, then
 * client.DeleteVolume runs inside ThreadExecution.Execute. An abort propagates unchanged, and
 * other failures reach GetEC2Error with the volume id.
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
    [ActivityRuntime(Executes = typeof(DeleteVolumeActivity))]
    public class DeleteVolumeRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (DeleteVolumeBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            var volumeId = binder.RVolumeID;

            Log(R.ActivityRunningEC2DeleteVolume, volumeId);

            try
            {
                ThreadExecution.Execute(() =>
                {
                    client.DeleteVolume(volumeId);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                // The volume id is the only context for GetEC2Error. If that call returns, the
                // step still finishes at RESULTCREATED.
                ErrorArgs para = new ErrorArgs();
                para.EC2VolumeID = volumeId;
                GetEC2Error(error, para);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

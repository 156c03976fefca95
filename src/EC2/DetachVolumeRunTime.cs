/*
 * Detaches an EC2 volume. The volume ID, instance ID, device and force flag from the binder are
 * passed to EC2Client.DetachVolume inside ThreadExecution.Execute, after connecting with the
 * session from GetEC2Client.
 */
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;
using System.Linq;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(DetachVolumeActivity))]
    public class DetachVolumeRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DetachVolumeBinder binder = (DetachVolumeBinder)args.Binder;
            var sessionEC2 = GetEC2Client(binder);
            Progress = 30;
            EC2Client ec2client = new EC2Client();
            ec2client.ConnectToAmazon(sessionEC2);
            string volumeId = binder.RVolumeID;
            // InstanceID, Device and IsForce are read from the binder as they stand, while the
            // volume ID comes from RVolumeID. Only the volume ID is logged.
            string instanceId = binder.InstanceID;
            string device = binder.Device;
            bool force = binder.IsForce;
            Log(R.ActivityRunningEC2DetachVolume, volumeId);

            try
            {
                ThreadExecution.Execute(delegate
                {
                    // Detach Amazon EC2 volume from instance
                    ec2client.DetachVolume(volumeId, instanceId, device, force);

                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // The volume and instance IDs go into ErrorArgs before GetEC2Error handles a
                // non-abort failure.
                ErrorArgs error = new ErrorArgs();
                error.VolumeIds = volumeId;
                error.EC2InstanceId = instanceId;

                GetEC2Error(exc, error);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

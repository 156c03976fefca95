/*
 * Attaches an EC2 volume to an instance at a device name. After connecting an EC2Client with the
 * session from GetEC2Client, it reads the volume ID, instance ID and device from the binder. It
 * then calls AttachVolume inside ThreadExecution.Execute.
 */
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(AttachVolumeActivity))]
    public class AttachVolumeRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AttachVolumeBinder binder = (AttachVolumeBinder)args.Binder;
            var sessionEC2 = GetEC2Client(binder);
            Progress = 30;
            EC2Client ec2client = new EC2Client();
            ec2client.ConnectToAmazon(sessionEC2);
            string volumeId = binder.RVolumeID;
            string instanceId = binder.RInstanceID;
            string device = binder.RDevice;
            // The device is passed to the call but not logged; the log shows only the volume and
            // instance.
            Log(R.ActivityRunningEC2AttachVolume, volumeId, instanceId);

            try
            {
                ThreadExecution.Execute(delegate
                {
                    //  Attach Amazon EC2 volume to instance
                    ec2client.AttachVolume(volumeId, instanceId, device);

                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // ErrorArgs gets the volume and instance IDs, but not the device, before
                // GetEC2Error handles the failure.
                ErrorArgs error = new ErrorArgs();
                error.VolumeIds = volumeId;
                error.EC2InstanceId = instanceId;

                GetEC2Error(exc, error);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

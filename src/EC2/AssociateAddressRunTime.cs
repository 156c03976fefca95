/*
 * Binds an EC2 public address to an instance. The public IP and instance ID come from the binder
 * and are logged. They are then passed to EC2Client.AssociateAddress inside
 * ThreadExecution.Execute, after connecting with the session from GetEC2Client.
 */
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(AssociateAddressActivity))]
    public class AssociateAddressRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AssociateAddressBinder binder = (AssociateAddressBinder)args.Binder;
            var sessionEC2 = GetEC2Client(binder);
            Progress = 30;
            EC2Client ec2client = new EC2Client();
            ec2client.ConnectToAmazon(sessionEC2);
            string publicIP = binder.RPublicIP;
            string instanceID = binder.RInstanceID;
            Log(R.ActivityRunningEC2AssociateAddresses, publicIP, instanceID);

            try
            {
                ThreadExecution.Execute(delegate
                {
                    //Associate address to EC2 instance
                    ec2client.AssociateAddress(publicIP, instanceID);

                }, this);
            }
            catch (AmAbortException)
            {
                // Aborts bypass GetEC2Error and propagate unchanged.
                throw;
            }
            catch (Exception exc)
            {
                // The address and instance ID are copied into ErrorArgs before GetEC2Error, so the
                // error handling has both values of the failed call.
                ErrorArgs error = new ErrorArgs();
                error.PublicIP = publicIP;
                error.EC2InstanceId = instanceID;

                GetEC2Error(exc, error);
            }

            // Reached after success or once GetEC2Error returns.
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Disassociates an EC2 public address. The address from the binder is logged and passed to
 * EC2Client.DisassociateAddress inside ThreadExecution.Execute, after connecting with the session
 * from GetEC2Client.
 */
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(DisassociateAddressActivity))]
    public class DisassociateAddressRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DisassociateAddressBinder binder = (DisassociateAddressBinder)args.Binder;
            var sessionEC2 = GetEC2Client(binder);
            Progress = 30;
            EC2Client ec2client = new EC2Client();
            ec2client.ConnectToAmazon(sessionEC2);
            string publicIP = binder.RPublicIP;
            Log(R.ActivityRunningEC2DisassociateAddresses, publicIP);

            try
            {
                ThreadExecution.Execute(delegate
                {
                    // Disassociate address
                    ec2client.DisassociateAddress(publicIP);

                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // Only the public IP is recorded in ErrorArgs, as it is the single input of the
                // call.
                ErrorArgs error = new ErrorArgs();
                error.PublicIP = publicIP;
                GetEC2Error(exc, error);
            }

            // Reached after success or once GetEC2Error returns; aborts never get here.
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

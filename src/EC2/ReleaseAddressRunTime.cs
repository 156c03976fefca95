/*
 * Releases an EC2 public address. The address from the binder is logged and passed to
 * EC2Client.ReleaseAddress inside ThreadExecution.Execute once the client connects with the
 * session from GetEC2Client. Progress is 30 after the session is obtained and RESULTCREATED at the
 * end.
 */
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(ReleaseAddressActivity))]
    public class ReleaseAddressRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ReleaseAddressBinder binder = (ReleaseAddressBinder)args.Binder;
            var sessionEC2 = GetEC2Client(binder);
            Progress = 30;
            EC2Client ec2client = new EC2Client();
            ec2client.ConnectToAmazon(sessionEC2);
            string publicIP = binder.RPublicIP;
            Log(R.ActivityRunningEC2ReleaseAddresses, publicIP);

            try
            {
                ThreadExecution.Execute(delegate
                {
                    //Release Amazon EC2 address
                    ec2client.ReleaseAddress(publicIP);

                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // The public IP is stored in ErrorArgs so GetEC2Error receives it; aborts are
                // rethrown before this.
                ErrorArgs error = new ErrorArgs();
                error.PublicIP = publicIP;
                GetEC2Error(exc, error);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

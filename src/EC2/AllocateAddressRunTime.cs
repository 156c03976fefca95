/*
 * Allocates an EC2 public address and stores it in a workflow variable. The EC2 session comes from
 * GetEC2Client, an EC2Client connects with it, and AllocateAddress runs inside
 * ThreadExecution.Execute. Progress steps through 30, 60 and RESULTCREATED.
 */
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(AllocateAddressActivity))]
    public class AllocateAddressRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            AllocateAddressBinder binder = (AllocateAddressBinder)args.Binder;
            var sessionEC2 = GetEC2Client(binder);
            Progress = 30;
            EC2Client ec2client = new EC2Client();
            ec2client.ConnectToAmazon(sessionEC2);
            string resultVariable = binder.RResultVariable;
            Log(R.ActivityRunningEC2AllocateAddress, resultVariable);
            // Starts empty so a failed allocation leaves nothing to store.
            String publicIp = String.Empty;

            try
            {
                ThreadExecution.Execute(delegate
                {
                    publicIp = ec2client.AllocateAddress();

                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                ErrorArgs error = new ErrorArgs();

                GetEC2Error(exc, error);
            }

            Progress = 60;

            // The variable is updated only when an address came back and a variable name was
            // given; an empty result variable name skips the update.
            if ((publicIp != String.Empty) && !String.IsNullOrEmpty(resultVariable))
            {
                UpdateVariable(resultVariable, publicIp);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

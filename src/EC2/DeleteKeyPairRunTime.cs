/*
 * Deletes an EC2 key pair by name. The name comes from the binder, is logged, and goes to
 * EC2Client.DeleteKeyPair. That call runs inside ThreadExecution.Execute after the client connects
 * with the session from GetEC2Client.
 */
using BelveNex.Plugins.Amazon.Activities;
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(DeleteKeyPairActivity))]
    public class DeleteKeyPairRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteKeyPairBinder binder = (DeleteKeyPairBinder)args.Binder;
            var sessionEC2 = GetEC2Client(binder);
            Progress = 30;
            EC2Client ec2client = new EC2Client();
            ec2client.ConnectToAmazon(sessionEC2);
            string keyPairName = binder.RKeypairName;
            Log(R.ActivityRunningEC2DeleteKeyPair, keyPairName);

            try
            {
                ThreadExecution.Execute(delegate
                {
                    // Delete EC2 keypair;
                    ec2client.DeleteKeyPair(keyPairName);

                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // On failure the key pair name is put in ErrorArgs so GetEC2Error has it; aborts
                // skip this and propagate.
                ErrorArgs error = new ErrorArgs();
                error.KeyPairName = keyPairName;

                GetEC2Error(exc, error);
            }

            // Set after success or once GetEC2Error returns.
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Deletes the EC2 security group named in a DeleteSecurityGroupBinder. It connects an EC2Client
 * with GetEC2Client's configuration, logs the name, and calls client.DeleteSecurityGroup inside
 * ThreadExecution.Execute. An abort is rethrown as-is, and any other exception goes to GetEC2Error
 * with the group name set.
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
    [ActivityRuntime(Executes = typeof(DeleteSecurityGroupActivity))]
    public class DeleteSecurityGroupRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (DeleteSecurityGroupBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            var groupName = binder.RGroupName;

            Log(R.ActivityRunningEC2DeleteSecurityGroup, groupName);

            try
            {
                ThreadExecution.Execute(() =>
                {
                    client.DeleteSecurityGroup(groupName);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                // ErrorArgs gets only the group name. If GetEC2Error returns, Progress still
                // advances to RESULTCREATED.
                ErrorArgs para = new ErrorArgs();
                para.SecurityGroupName = groupName;
                GetEC2Error(error, para);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

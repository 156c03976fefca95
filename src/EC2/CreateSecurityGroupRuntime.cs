/*
 * Creates an EC2 security group from the name and description in a CreateSecurityGroupBinder. It
 * connects an EC2Client with GetEC2Client's configuration and logs the group name. It then runs
 * client.CreateSecurityGroup inside ThreadExecution.Execute and reports failures through
 * GetEC2Error with the group name set.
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
    [ActivityRuntime(Executes = typeof(CreateSecurityGroupActivity))]
    public class CreateSecurityGroupRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (CreateSecurityGroupBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            var groupName = binder.RGroupName;
            var groupDescription = binder.RGroupDescription;

            Log(R.ActivityRunningEC2CreateSecurityGroup, groupName);

            try
            {
                ThreadExecution.Execute(() =>
                {
                    client.CreateSecurityGroup(groupName, groupDescription);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                // The group name is the only context passed to GetEC2Error; the description is
                // left out.
                ErrorArgs para = new ErrorArgs();
                para.SecurityGroupName = groupName;
                GetEC2Error(error, para);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Lists EC2 security groups through client.ListSecurityGroups and writes them to a named dataset.
 * The binder's GroupName is passed to the client as given, and the call runs inside
 * ThreadExecution.Execute. Each returned group becomes one row of a four-column table: name,
 * description, permission and owner id. Failures other than an abort go to GetEC2Error with the
 * group name.
 */
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.EC2;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Amazon;
using System;
using System.Collections.Generic;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(ListSecurityGroupsActivity))]
    public class ListSecurityGroupsRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (ListSecurityGroupsBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            // GroupName is read without the R prefix used for RDataset. Its value goes unchanged
            // to the client and to the error arguments.
            var groupName = binder.GroupName;
            var datasetName = binder.RDataset;

            Log(R.ActivityRunningEC2ListSecurityGroup, datasetName);

            // The list stays null when the call fails and GetEC2Error returns.
            List<EC2SecurityGroupConstruct> groups = null;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    groups = client.ListSecurityGroups(groupName);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                ErrorArgs para = new ErrorArgs();
                para.SecurityGroupName = groupName;
                GetEC2Error(error, para);
            }
            if (!string.IsNullOrEmpty(datasetName))
            {
                var dataset = new DataSet("GroupName", "GroupDescription", "IPPermission", "OwnerID");
                // Only null is tested; an empty list simply adds no rows. Either way the
                // four-column dataset is created.
                if (groups != null)
                {
                    foreach (EC2SecurityGroupConstruct group in groups)
                    {
                        // Argument order matches the four column names one for one.
                        dataset.Rows.Add(dataset.CreateRow(group.GroupName, group.GroupDescription, group.IpPermission, group.OwnerId));
                    }
                }
                CreateDataset(datasetName, dataset);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

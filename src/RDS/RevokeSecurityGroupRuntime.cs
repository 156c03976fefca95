/*
 * Withdraws ingress from an RDS database security group as one runtime step, either for a CIDR
 * range or for an EC2 security group and its owner. ExecuteStep connects an RDSClient with config
 * from GetRDSClient and calls RevokeDBSecurityGroup inside ThreadExecution.Execute. When a dataset
 * name is set, it stores the returned groups in a four-column table.
 */
using System;
using System.Collections.Generic;

using BelveNex.Plugins.Amazon.Binders.RDS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.RDS;
using BelveNex.Plugins.Amazon.Runtime.Activities;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using R = BelveNex.Resources.Plugins.Amazon.R;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.RDS
{
	[ActivityRuntime(Executes = typeof(Amazon.Activities.RDS.RevokeSecurityGroupActivity))]
	public class RevokeSecurityGroupRuntime : RDSRunTime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			RevokeSecurityGroupBinder binder = (RevokeSecurityGroupBinder)args.Binder;
			RDSConfigConstruct config = GetRDSClient(binder);
			Progress = 30;
			
			RDSClient client = new RDSClient();
			client.ConnectToAmazon(config);
			string resultList = binder.Dataset;
			string groupName = binder.RGroupName;
			string cidrip = null;
			string ec2Group = null;
			string ec2OwnerID = null;
			// When CIDRIP is true, only cidrip is passed and the EC2 pair stays null. When it is
			// false, cidrip is null and ec2Group and ec2OwnerID are sent.
			if (binder.CIDRIP)
			{
				cidrip = binder.RCIDRIPName;
			}
			else
			{
				ec2Group = binder.REC2SecurityName;
				ec2OwnerID = binder.ROwnerID;
			}
			Log(R.ActivityRunningRDSAuthorizeSecurityGroup, groupName);
			List<RDSSecurityGroupConstruct> groupList = null;
			try
			{
				ThreadExecution.Execute(delegate
					{
						groupList = client.RevokeDBSecurityGroup(groupName, cidrip, ec2Group, ec2OwnerID);
					}
					,this);
			}
			catch (AmAbortException)
			{
				// Aborts are rethrown so the general catch does not report them as RDS errors.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				error.DBSecurityGroup = groupName;
				GetRDSError(ex, error);
			}
			
			// When the call returns no groups and a dataset name is set, the stored table has no rows.
			if (!string.IsNullOrEmpty(resultList))
			{
				DataSet ds = new DataSet(new string[] { "DBSecurityGroupDescription", "DBSecurityGroupName", "EC2SecurityGroup", "OwnerId"});
			
				if (groupList != null && groupList.Count > 0)
				{
					foreach (RDSSecurityGroupConstruct groupCon in groupList)
					{
						// Arguments follow the four column names above in order.
						ds.Rows.Add(ds.CreateRow(groupCon.DBSecurityGroupDescription, groupCon.DBSecurityGroupName, groupCon.EC2SecurityGroup, groupCon.OwnerId));

					}
				}
				CreateDataset(resultList, ds);
			}
			
			Progress = ProgressValue.RESULTCREATED;
		}
	}
}

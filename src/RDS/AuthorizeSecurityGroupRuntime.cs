/*
 * Grants ingress to an RDS database security group as one runtime step, either for a CIDR range or
 * for an EC2 security group and its owner. ExecuteStep reads its settings from the binder and
 * connects an RDSClient with the config from GetRDSClient. It then calls AuthorizeDBSecurityGroup
 * inside ThreadExecution.Execute and, if a dataset name is given, stores the returned groups as
 * rows.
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
	[ActivityRuntime(Executes = typeof(Amazon.Activities.RDS.AuthorizeSecurityGroupActivity))]
	public class AuthorizeSecurityGroupRuntime : RDSRunTime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			AuthorizeSecurityGroupBinder binder = (AuthorizeSecurityGroupBinder)args.Binder;
			RDSConfigConstruct config = GetRDSClient(binder);
			Progress = 30;
			
			RDSClient client = new RDSClient();
			client.ConnectToAmazon(config);
			string resultList = binder.Dataset;
			string groupName = binder.RGroupName;
			string cidrip = null;
			string ec2Group = null;
			string ec2OwnerID = null;
			// CIDRIP picks one source. When it is true, only cidrip is filled, from RCIDRIPName,
			// and ec2Group and ec2OwnerID stay null. When it is false, cidrip stays null and the
			// EC2 group and owner pair is passed instead.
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
						groupList = client.AuthorizeDBSecurityGroup(groupName, cidrip, ec2Group, ec2OwnerID);
					}
					,this);
			}
			catch (AmAbortException)
			{
				// Aborts are rethrown unchanged so the general handler below does not report them
				// as RDS errors.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				error.DBSecurityGroup = groupName;
				GetRDSError(ex, error);
			}
			
			// When a dataset name is set, the table is stored, and is empty if the call returned no
			// groups.
			if (!string.IsNullOrEmpty(resultList))
			{
				DataSet ds = new DataSet(new string[] { "DBSecurityGroupDescription", "DBSecurityGroupName", "EC2SecurityGroup", "OwnerId"});
			
				if (groupList != null && groupList.Count > 0)
				{
					foreach (RDSSecurityGroupConstruct groupCon in groupList)
					{
						ds.Rows.Add(ds.CreateRow(groupCon.DBSecurityGroupDescription, groupCon.DBSecurityGroupName, groupCon.EC2SecurityGroup, groupCon.OwnerId));

					}
				}
				CreateDataset(resultList, ds);
			}
			
			Progress = ProgressValue.RESULTCREATED;
		}
	}
}

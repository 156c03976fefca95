/*
 * Creates an RDS database security group with a name and a description in one runtime step.
 * ExecuteStep takes both values from the binder and connects an RDSClient using the config from
 * GetRDSClient. It runs CreateDBSecurityGroup through ThreadExecution.Execute and writes the
 * returned groups to a named dataset when one is set.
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
	[ActivityRuntime(Executes = typeof(Amazon.Activities.RDS.CreateSecurityGroupActivity))]
	public class CreateSecurityGroupRuntime : RDSRunTime
	{		
		protected override void ExecuteStep(ExecuteArgs args)
		{
			CreateSecurityGroupBinder binder = (CreateSecurityGroupBinder)args.Binder;
			RDSConfigConstruct config = GetRDSClient(binder);
			Progress = 30;
			
			RDSClient client = new RDSClient();
			client.ConnectToAmazon(config);
			string resultList = binder.Dataset;
			string groupDescription = binder.RGroupDescription;
			string groupName = binder.RGroupName;
			Log(R.ActivityRunningCreateSecurityGroup, groupName);
			List<RDSSecurityGroupConstruct> groupList = null;
			try
			{
				ThreadExecution.Execute(delegate
					{
						// The delegate assigns the captured local, so groupList holds the result
						// once Execute returns.
						groupList = client.CreateDBSecurityGroup(groupName, groupDescription);
					}
					,this);
			}
			catch (AmAbortException)
			{
				// Abort is rethrown before the general catch, which would otherwise pass it to
				// GetRDSError.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				// The group name goes into both error fields passed to GetRDSError.
				error.SecurityGroupName = groupName;
				error.DBSecurityGroup= groupName;
				GetRDSError(ex, error);
			}
			// When a dataset name is set, a table with four columns is stored, with no rows if the
			// call returned none.
			if (!string.IsNullOrEmpty(resultList))
			{
				DataSet ds = new DataSet(new string[] { "DBSecurityGroupDescription", "DBSecurityGroupName", "EC2SecurityGroup", "OwnerId"});
			
				if (groupList != null && groupList.Count > 0)
				{
					foreach (RDSSecurityGroupConstruct groupCon in groupList)
					{
						// The argument order here must follow the four column names above.
						ds.Rows.Add(ds.CreateRow(groupCon.DBSecurityGroupDescription, groupCon.DBSecurityGroupName, groupCon.EC2SecurityGroup, groupCon.OwnerId));

					}
				}
				CreateDataset(resultList, ds);
			}
			
			Progress = ProgressValue.RESULTCREATED;
		}
	}
}

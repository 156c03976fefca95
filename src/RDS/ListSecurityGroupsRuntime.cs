/*
 * Lists RDS database security groups as one runtime step, optionally for one group name and paged
 * with a marker and a record limit. ExecuteStep connects an RDSClient with config from
 * GetRDSClient and calls ListDBSecurityGroups inside ThreadExecution.Execute. When RDataset names
 * a dataset, each group is stored as a row with five columns, which adds IPRange to the four used
 * by the authorize and create runtimes.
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
	[ActivityRuntime(Executes = typeof(Amazon.Activities.RDS.ListSecurityGroupsActivity))]
	public class ListSecurityGroupsRuntime : RDSRunTime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			ListSecurityGroupBinder binder = (ListSecurityGroupBinder)args.Binder;
			RDSConfigConstruct config = GetRDSClient(binder);
			Progress = 30;
			
			RDSClient client = new RDSClient();
			client.ConnectToAmazon(config);
			string resultList = binder.RDataset;
			string groupName = binder.GroupName;
			string marker = binder.Marker;
			int maxRecordsValue = 0;
			// An empty Records string leaves maxRecordsValue at 0; only a non-empty one causes
			// RRecords to be read.
			if (!string.IsNullOrEmpty(binder.Records))
			{
				maxRecordsValue = binder.RRecords;
			}
			Log(R.ActivityRunningListSecurityGroups, resultList);
			List<RDSSecurityGroupConstruct> groupList = null;
			try
			{
				ThreadExecution.Execute(delegate
					{
						groupList = client.ListDBSecurityGroups(groupName, marker, maxRecordsValue);
					}
					,this);
			}
			catch (AmAbortException)
			{
				// Aborts bypass GetRDSError by being rethrown here.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				error.DBSecurityGroup = groupName;
				GetRDSError(ex, error);
			}
			
			if (!string.IsNullOrEmpty(resultList))
			{
				DataSet ds = new DataSet(new string[] { "DBSecurityGroupDescription", "DBSecurityGroupName", "EC2SecurityGroup", "IPRange", "OwnerId"});
			
				if (groupList != null && groupList.Count > 0)
				{
					foreach (RDSSecurityGroupConstruct groupCon in groupList)
					{
						// IPRange sits fourth, matching its place among the column names.
						ds.Rows.Add(ds.CreateRow(groupCon.DBSecurityGroupDescription, groupCon.DBSecurityGroupName, groupCon.EC2SecurityGroup, groupCon.IPRange, groupCon.OwnerId));

					}
				}
				CreateDataset(resultList, ds);
			}
			
			Progress = ProgressValue.RESULTCREATED;
		}
	}
}

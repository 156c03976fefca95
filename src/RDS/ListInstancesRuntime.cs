/*
 * Lists RDS database instances as one runtime step, optionally narrowed to one instance identifier
 * and paged with a marker and a record limit. ExecuteStep reads these from the binder and connects
 * an RDSClient with config from GetRDSClient. It calls ListDBInstances inside
 * ThreadExecution.Execute and, if RDataset names a dataset, writes each returned instance as a
 * seventeen-column row.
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
	[ActivityRuntime(Executes = typeof(Amazon.Activities.RDS.ListInstancesActivity))]
	public class ListInstancesRuntime : RDSRunTime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			ListInstancesBinder binder = (ListInstancesBinder)args.Binder;
			RDSConfigConstruct config = GetRDSClient(binder);
			Progress = 30;
			
			RDSClient client = new RDSClient();
			client.ConnectToAmazon(config);
			string resultList = binder.RDataset;
			string instanceID = binder.InstanceIdentifier;
			// The log entry carries the dataset name, not the instance identifier.
			Log(R.ActivityRunningRDSListInstances, resultList);
			List<RDSDBInstanceConstruct> rdsList = null;
			int maxRecordsValue = 0;
			// Records is checked as text, and RRecords is read only when it is non-empty. For
			// example, an empty Records leaves maxRecordsValue at 0, which is passed on as is.
			if (!string.IsNullOrEmpty(binder.Records))
			{
				maxRecordsValue = binder.RRecords;
			}
			string marker = binder.Marker;
			try
			{
				ThreadExecution.Execute(delegate
					{
						rdsList = client.ListDBInstances(instanceID, marker, maxRecordsValue);
					}
					,this);
			}
			catch (AmAbortException)
			{
				// Abort is rethrown so it is not reported as an RDS error.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				error.DBInstanceID = instanceID;			
				// GetRDSError always throws, so the dataset below is stored only after the call
				// succeeds.
				GetRDSError(ex, error);
			}
			if (!string.IsNullOrEmpty(resultList))
			{
				DataSet ds = new DataSet(new string[] { "AllocatedStorage", "AvailabilityZone", "BackupRetentionPeriod", "DBInstanceClass", "DBInstanceIdentifier", "DBInstanceStatus", "DBName", "DBParameterGroup", "DBSecurityGroup",
														"EndPointAddress", "EndPointPort", "Engine", "InstanceCreateTime", "LatestRestorableTime", "MasterUsername", "PreferredBackupWindow", "PreferredMaintenanceWindow"});
			
				if (rdsList != null && rdsList.Count > 0)
				{
					foreach (RDSDBInstanceConstruct instanceConstruct in rdsList)
					{
						// The seventeen values follow the column names above in the same order;
						// adding a column means adding its value at the same position.
						ds.Rows.Add(ds.CreateRow(instanceConstruct.AllocatedStorage,instanceConstruct.AvailabilityZone, instanceConstruct.BackupRetentionPeriod, instanceConstruct.DBInstanceClass,
							instanceConstruct.DBInstanceIdentifier, instanceConstruct.DBInstanceStatus, instanceConstruct.DBName, instanceConstruct.DBParameterGroup, instanceConstruct.DBSecurityGroup,
							instanceConstruct.EndPointAddress, instanceConstruct.EndPointPort, instanceConstruct.Engine, instanceConstruct.InstanceCreateTime, instanceConstruct.LatestRestorableTime,
							instanceConstruct.MasterUsername, instanceConstruct.PreferredBackupWindow, instanceConstruct.PreferredMaintenanceWindow));

					}
				}
				CreateDataset(resultList, ds);
			}
			
			Progress = ProgressValue.RESULTCREATED;
		}
	}
}

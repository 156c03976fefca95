/*
 * Reboots an RDS database instance as one runtime step. ExecuteStep reads the instance identifier
 * from the binder and connects an RDSClient with config from GetRDSClient. It calls
 * RebootDBInstance inside ThreadExecution.Execute and, when a dataset name is set, stores the
 * returned instance records as seventeen-column rows in the same layout ListInstancesRuntime uses.
 * Failures other than abort go to GetRDSError with the identifier.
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
	[ActivityRuntime(Executes = typeof(Amazon.Activities.RDS.RebootInstanceActivity))]
	public class RebootInstanceRuntime : RDSRunTime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			RebootInstanceBinder binder = (RebootInstanceBinder)args.Binder;
			RDSConfigConstruct config = GetRDSClient(binder);
			// Progress moves once the configuration is built and before the client connects.
			Progress = 30;
			
			RDSClient client = new RDSClient();
			client.ConnectToAmazon(config);
			string instanceID = binder.RInstanceIdentifier;
			Log(R.ActivityRunningRDSRebootInstance, instanceID);
			List<RDSDBInstanceConstruct> rdsList = null;
			string resultList = binder.Dataset;
			try
			{
				ThreadExecution.Execute(delegate
					{
						// The delegate writes the captured rdsList, which the dataset step reads
						// after Execute returns.
						rdsList = client.RebootDBInstance(instanceID);
					}
					,this);
			}
			catch (AmAbortException)
			{
				// Abort is rethrown here rather than reported through GetRDSError.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				error.DBInstanceID = instanceID;			
				// GetRDSError always throws, so execution never goes on with rdsList still null.
				GetRDSError(ex, error);
			}
			
			if (!string.IsNullOrEmpty(resultList))
			{
				DataSet ds = new DataSet(new string[] { "AllocatedStorage", "AvailabilityZone", "BackupRetentionPeriod", "DBInstanceClass", "DBInstanceIdentifier", "DBInstanceStatus", "DBName", "DBParameterGroup", "DBSecurityGroup",
														"EndPointAddress", "EndPointPort", "Engine", "InstanceCreateTime", "LatestRestorableTime", "MasterUsername", "PreferredBackupWindow", "PreferredMaintenanceWindow"});
			
				// When the call returned nothing, the dataset is still created, with its
				// columns but no rows.
				if (rdsList != null && rdsList.Count > 0)
				{
					foreach (RDSDBInstanceConstruct instanceConstruct in rdsList)
					{
						// The values must stay in the order of the column names above, from
						// AllocatedStorage to PreferredMaintenanceWindow; a shifted value lands in
						// the wrong column.
						ds.Rows.Add(ds.CreateRow(instanceConstruct.AllocatedStorage,instanceConstruct.AvailabilityZone, instanceConstruct.BackupRetentionPeriod, instanceConstruct.DBInstanceClass,
							instanceConstruct.DBInstanceIdentifier, instanceConstruct.DBInstanceStatus, instanceConstruct.DBName, instanceConstruct.DBParameterGroup, instanceConstruct.DBSecurityGroup,
							instanceConstruct.EndPointAddress, instanceConstruct.EndPointPort, instanceConstruct.Engine, instanceConstruct.InstanceCreateTime, instanceConstruct.LatestRestorableTime,
							instanceConstruct.MasterUsername, instanceConstruct.PreferredBackupWindow, instanceConstruct.PreferredMaintenanceWindow));

					}
				}
				CreateDataset(resultList, ds);
			}
			
			// Progress reaches its final value only when no exception has escaped the steps above.
			Progress = ProgressValue.RESULTCREATED;
		}
	}
}

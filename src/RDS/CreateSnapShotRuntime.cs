/*
 * Takes a snapshot of an RDS database instance as one runtime step. ExecuteStep reads the instance
 * and snapshot identifiers and connects an RDSClient with config from GetRDSClient. It calls
 * CreateDBSnapshot inside ThreadExecution.Execute and, when a dataset name is set, writes each
 * returned snapshot as a ten-column row. Failures other than abort go to GetRDSError with both
 * identifiers.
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
	[ActivityRuntime(Executes = typeof(Amazon.Activities.RDS.CreateSnapShotActivity))]
	public class CreateSnapShotRuntime : RDSRunTime
	{		
		protected override void ExecuteStep(ExecuteArgs args)
		{
			CreateSnapShotBinder binder = (CreateSnapShotBinder)args.Binder;
			RDSConfigConstruct config = GetRDSClient(binder);
			// Progress is raised once the configuration is built and before connecting.
			Progress = 30;
			
			RDSClient client = new RDSClient();
			client.ConnectToAmazon(config);
			string resultList = binder.Dataset;
			string instanceID = binder.InstanceIdentifier;
			string snapShotID = binder.SnapshotIdentifier;
			Log(R.ActivityRunningRDSCreateSnapShot, snapShotID, instanceID);
			List<RDSDBSnapshotConstruct> snapshotList = null;
		
			try
			{
				ThreadExecution.Execute(delegate
					{
						// Note the argument order: snapshot identifier first, then instance
						// identifier.
						snapshotList = client.CreateDBSnapshot(snapShotID, instanceID);
					}
					,this);
			}
			catch (AmAbortException)
			{
				// Aborts pass through untouched rather than being turned into an RDS error.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				error.DBSnapShotID = snapShotID;
				error.DBInstanceID = instanceID;
				GetRDSError(ex, error);
			}
			
			// The dataset is written only when a name is given, and is empty if the call returned none.
			if (!string.IsNullOrEmpty(resultList))
			{
				DataSet ds = new DataSet(new string[] { "AllocatedStorage", "AvailabilityZone", "DBInstanceIdentifier", 
														"DBSnapshotIdentifier", "Engine", "InstanceCreateTime", "MasterUsername", "Port", "SnapshotCreateTime", "Status"});
			
				if (snapshotList != null && snapshotList.Count > 0)
				{
					foreach (RDSDBSnapshotConstruct snapshotCon in snapshotList)
					{
						// Arguments follow the ten column names above in order, from
						// AllocatedStorage to Status; changing one list means changing the other.
						ds.Rows.Add(ds.CreateRow(snapshotCon.AllocatedStorage, snapshotCon.AvailabilityZone, snapshotCon.DBInstanceIdentifier, 
							snapshotCon.DBSnapshotIdentifier, snapshotCon.Engine, snapshotCon.InstanceCreateTime, snapshotCon.MasterUsername, snapshotCon.Port, snapshotCon.SnapshotCreateTime,
							snapshotCon.Status));

					}
				}
				CreateDataset(resultList, ds);
			}
			
			Progress = ProgressValue.RESULTCREATED;
		}
	}
}

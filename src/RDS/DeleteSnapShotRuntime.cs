/*
 * Deletes the RDS database snapshot named by the binder as one runtime step. ExecuteStep connects
 * an RDSClient with config from GetRDSClient and calls DeleteDBSnapshot inside
 * ThreadExecution.Execute. When a dataset name is given, it records the snapshots the call returns
 * in a ten-column table. Errors other than abort are handed to GetRDSError with the snapshot
 * identifier.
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
	[ActivityRuntime(Executes = typeof(Amazon.Activities.RDS.DeleteSnapShotActivity))]
	public class DeleteSnapShotRuntime : RDSRunTime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			DeleteSnapShotBinder binder = (DeleteSnapShotBinder)args.Binder;
			RDSConfigConstruct config = GetRDSClient(binder);
			Progress = 30;
			
			RDSClient client = new RDSClient();
			client.ConnectToAmazon(config);
			string resultList = binder.Dataset;
			string snapShotID = binder.RSnapshotIdentifier;
			Log(R.ActivityRunningRDSDeleteSnapshot, snapShotID);
			List<RDSDBSnapshotConstruct> snapshotList = null;
			try
			{
				ThreadExecution.Execute(delegate
					{
						// The delegate fills the captured local snapshotList, which the dataset
						// step below reads after Execute returns.
						snapshotList = client.DeleteDBSnapshot(snapShotID);
					}
					,this);
			}
			catch (AmAbortException)
			{
				// Aborts are rethrown before the general catch can pass them to GetRDSError.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				error.DBSnapShotID = snapShotID;
				GetRDSError(ex, error);
			}
			
			// With a dataset name and no snapshot returned, an empty table is still stored.
			if (!string.IsNullOrEmpty(resultList))
			{
				DataSet ds = new DataSet(new string[] { "AllocatedStorage", "AvailabilityZone", "DBInstanceIdentifier", 
														"DBSnapshotIdentifier", "Engine", "InstanceCreateTime", "MasterUsername", "Port", "SnapshotCreateTime", "Status"});
			
				if (snapshotList != null && snapshotList.Count > 0)
				{
					foreach (RDSDBSnapshotConstruct snapshotCon in snapshotList)
					{
						// Arguments match the ten column names above by order, AllocatedStorage
						// first and Status last.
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

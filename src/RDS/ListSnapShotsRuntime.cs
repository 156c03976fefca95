/*
 * Lists RDS database snapshots as one runtime step, optionally filtered by snapshot and instance
 * identifier and paged with a marker and a record limit. ExecuteStep reads these from the binder
 * and connects an RDSClient with config from GetRDSClient. It runs ListDBSnapshots inside
 * ThreadExecution.Execute and writes the returned snapshots to the dataset named by RDataset, if
 * that name is set.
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
	[ActivityRuntime(Executes = typeof(Amazon.Activities.RDS.ListSnapShotsActivity))]
	public class ListSnapShotsRuntime : RDSRunTime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			ListSnapShotBinder binder = (ListSnapShotBinder)args.Binder;
			RDSConfigConstruct config = GetRDSClient(binder);
			Progress = 30;
			
			RDSClient client = new RDSClient();
			client.ConnectToAmazon(config);
			string resultList = binder.RDataset;
			string snapShotID = binder.SnapshotIdentifier;
			string instanceID = binder.InstanceIdentifier;
			string marker = binder.Marker;
			int maxRecordsValue = 0;
			// With Records empty, maxRecordsValue stays 0 and RRecords is never read.
			if (!string.IsNullOrEmpty(binder.Records))
			{
				maxRecordsValue = binder.RRecords;
			}
			Log(R.ActivityRunningListSnapShot, resultList);
			List<RDSDBSnapshotConstruct> snapshotList = null;
			try
			{
				ThreadExecution.Execute(delegate
					{
						// The delegate sets the captured snapshotList, which the dataset step
						// reads after Execute returns.
						snapshotList = client.ListDBSnapshots(snapShotID, instanceID, marker, maxRecordsValue);
					}
					,this);
			}
			catch (AmAbortException)
			{
				// Aborts are rethrown so GetRDSError only sees other failures.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				error.DBSnapShotID = snapShotID;
				error.DBInstanceID = instanceID;
				GetRDSError(ex, error);
			}
			
			// If GetRDSError returns instead of throwing, snapshotList is still null here, and a
			// named dataset is stored with columns but no rows.
			if (!string.IsNullOrEmpty(resultList))
			{
				DataSet ds = new DataSet(new string[] { "AllocatedStorage", "AvailabilityZone", "DBInstanceIdentifier", 
														"DBSnapshotIdentifier", "Engine", "InstanceCreateTime", "MasterUsername", "Port", "SnapshotCreateTime", "Status"});
			
				if (snapshotList != null && snapshotList.Count > 0)
				{
					foreach (RDSDBSnapshotConstruct snapshotCon in snapshotList)
					{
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

/*
 * Deletes one RDS instance named in the binder, optionally skipping the final snapshot, and can
 * list the returned instance records in a named dataset. It follows the same flow as the create
 * runtime. It resolves the config, connects, and runs the client call through
 * ThreadExecution.Execute. Non-abort failures go to GetRDSError, which always throws, and only a
 * successful call reaches the dataset step.
 */
using System;
using System.Collections.Generic;
using BelveNex.Plugins;
using BelveNex.Plugins.Amazon.Binders.RDS;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.RDS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Runtime.Activities.RDS;
using BelveNex.Plugins.Amazon.Activities.RDS;
using BelveNex.Plugins.Runtime;
using BelveNex.Utilities.v11;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.RDS
{
    [ActivityRuntime(Executes = typeof(DeleteInstanceActivity))]
    public class DeleteInstanceRuntime : RDSRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteInstanceBinder binder = (DeleteInstanceBinder)args.Binder;
            RDSConfigConstruct config = GetRDSClient(binder);

            this.Progress = 30;
            RDSClient client = new RDSClient();
            client.ConnectToAmazon(config);

            string instanceID = binder.RInstanceIdentifier;
            this.Log(R.ActivityRunningRDSDeleteInstance, instanceID);

            // The skip flag and the snapshot ID are both passed to DeleteDBInstance as read. This
            // method does not check one against the other.
            bool skip = binder.IsSkipFinalSnapshot;

            string finalSnapshotID = binder.FinalSnapshot;

            List<RDSDBInstanceConstruct> result = null;
            string dataset = binder.Dataset;

            try
            {

                ThreadExecution.Execute(new ThreadExecution.Function(
                    () =>
                    {
                        result = client.DeleteDBInstance(instanceID, skip, finalSnapshotID);
                    }), this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs errArg = new ErrorArgs();
                errArg.DBInstanceID = instanceID;
                // The snapshot ID is set so that snapshot-already-exists and snapshot-not-found
                // errors can name it. Instance errors use DBInstanceID instead.
                errArg.DBSnapShotID = finalSnapshotID;
                this.GetRDSError(ex, errArg);
            }
            // To set data set.
            if (!string.IsNullOrEmpty(dataset))
            {
                // These are the same 17 columns, in the same order, as in the create and modify
                // runtimes. Each row's value array must follow this order.
                DataSet data = new DataSet(new string[] { "AllocatedStorage", "AvailabilityZone", "BackupRetentionPeriod",
                    "DBInstanceClass", "DBInstanceIdentifier", "DBInstanceStatus", "DBName", "DBParameterGroup", "DBSecurityGroup",
                    "EndPointAddress", "EndPointPort", "Engine", "InstanceCreateTime",
                    "LatestRestorableTime", "MasterUsername", "PreferredBackupWindow", "PreferredMaintenanceWindow" });
                // If nothing is returned, a dataset with only its columns is still created.
                if (result != null && result.Count > 0)
                {
                    foreach (RDSDBInstanceConstruct item in result)
                        data.Rows.Add(data.CreateRow(new object[] { item.AllocatedStorage, item.AvailabilityZone, item.BackupRetentionPeriod,
                    item.DBInstanceClass, item.DBInstanceIdentifier, item.DBInstanceStatus, item.DBName, item.DBParameterGroup, item.DBSecurityGroup,
                    item.EndPointAddress, item.EndPointPort, item.Engine, item.InstanceCreateTime, item.LatestRestorableTime, item.MasterUsername,
                    item.PreferredBackupWindow, item.PreferredMaintenanceWindow }));
                }
                CreateDataset(dataset, data);
            }
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }
}

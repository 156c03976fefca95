/*
 * Creates one RDS database instance from the activity's binder settings and can write the returned
 * instance details into a named dataset. It gets connection settings through the shared base
 * class, either from a named session or from per-activity credentials, and connects a client. It
 * then fills an instance description and sends it with the master password through
 * ThreadExecution.Execute. Abort exceptions pass through unchanged. Every other failure goes to
 * GetRDSError, which always throws, so the dataset step runs only after a successful call.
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
using BelveNex.Plugins.Amazon.Actions;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.RDS
{
    [ActivityRuntime(Executes = typeof(CreateInstanceActivity))]
    public class CreateInstanceRuntime : RDSRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            CreateInstanceBinder binder = (CreateInstanceBinder)args.Binder;
            // GetRDSClient uses the binder's Mode to choose between the stored session config and
            // a config built from the binder's own credential fields.
            RDSConfigConstruct config = GetRDSClient(binder);

            this.Progress = 30;
            RDSClient client = new RDSClient();
            client.ConnectToAmazon(config);

            string instanceIdentifier = binder.RInstanceIdentifier;
            this.Log(R.ActivityRunningRDSCreateInstance, instanceIdentifier);

            string instanceType = binder.RInstanceType;
            string availabilityZone = binder.RAvailabilityZone;
            string masterUserName = binder.RMasterUserName;
            string masterPassword = binder.MasterPassword;

            int size = binder.RSize;
            int port = binder.RPort;
            string engine = binder.Engine;
            string dataset = binder.Dataset;
            int backupPeriod = 0;
            // An empty or missing engine defaults to MySQL.
            if (string.IsNullOrEmpty(engine))
                engine = "MySQL";

            RDSDBInstanceConstruct instanceConstruct = new RDSDBInstanceConstruct();
            List<RDSDBInstanceConstruct> result = null;

            instanceConstruct.DBInstanceIdentifier = instanceIdentifier;
            instanceConstruct.DBInstanceClass = instanceType;
            // The comparison ignores case, so "No Preference" in any casing leaves
            // AvailabilityZone unset. Any other value is passed through as the zone.
            if (!availabilityZone.ToLower().Equals("no preference"))
                instanceConstruct.AvailabilityZone = availabilityZone;
            instanceConstruct.MasterUsername = masterUserName;
            instanceConstruct.EndPointPort = port;
            instanceConstruct.AllocatedStorage = size;
            instanceConstruct.Engine = engine;
            instanceConstruct.DBSecurityGroup = binder.SecurityGroup;
            instanceConstruct.DBParameterGroup = binder.ParameterGroup;
            instanceConstruct.DBName = binder.DatabaseName;
            // The typed RBackupPeriod is read only when the BackupPeriod text is non-empty. A
            // blank entry therefore sends a retention period of 0.
            if (!string.IsNullOrEmpty(binder.BackupPeriod))
            {
                backupPeriod = binder.RBackupPeriod;
            }
            instanceConstruct.BackupRetentionPeriod = backupPeriod;
            instanceConstruct.PreferredBackupWindow = binder.BackupWindow;
            instanceConstruct.PreferredMaintenanceWindow = binder.MaintananceWindow;

            try
            {
                ThreadExecution.Execute(new ThreadExecution.Function(
                    () =>
                    {
                        result = client.CreateDBInstance(instanceConstruct, masterPassword);
                    }), this);
            }
            catch (AmAbortException)
            {
                // The abort is rethrown as is, so GetRDSError does not wrap it as an Amazon
                // failure.
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs errArg = new ErrorArgs();
                errArg.DBInstanceID = instanceIdentifier;
                // GetRDSError always throws. Here it carries the instance identifier for the
                // already-exists and not-found messages.
                this.GetRDSError(ex, errArg);
            }

            // Display information in data set.
            if (!string.IsNullOrEmpty(dataset))
            {
                // The 17 column names must stay in the same order as the values in each row below.
                // Reordering only one of the two lists would put values under the wrong columns.
                DataSet data = new DataSet(new string[] { "AllocatedStorage", "AvailabilityZone", "BackupRetentionPeriod",
                    "DBInstanceClass", "DBInstanceIdentifier", "DBInstanceStatus", "DBName", "DBParameterGroup", "DBSecurityGroup",
                    "EndPointAddress", "EndPointPort", "Engine", "InstanceCreateTime",
                    "LatestRestorableTime", "MasterUsername", "PreferredBackupWindow", "PreferredMaintenanceWindow" });

                // With a null or empty result, the dataset is still created, with its columns and
                // no rows.
                if (result != null && result.Count > 0)
                {
                    foreach (RDSDBInstanceConstruct item in result)
                        data.Rows.Add(data.CreateRow(new object[] { item.AllocatedStorage, item.AvailabilityZone, item.BackupRetentionPeriod,
                    item.DBInstanceClass, item.DBInstanceIdentifier, item.DBInstanceStatus, item.DBName, item.DBParameterGroup, item.DBSecurityGroup,
                    item.EndPointAddress, item.EndPointPort, item.Engine, item.InstanceCreateTime, item.LatestRestorableTime, item.MasterUsername,
                    item.PreferredBackupWindow, item.PreferredMaintenanceWindow }));
                }
                this.CreateDataset(dataset, data);
            }
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }
}

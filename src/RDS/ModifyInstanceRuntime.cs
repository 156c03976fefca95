/*
 * Changes settings of an existing RDS instance and can report the returned instance records in a
 * named dataset. Only the settings the user filled in are copied onto an otherwise empty instance
 * description. That description goes to ModifyDBInstance together with the master password and the
 * apply flag. Config resolution, the ThreadExecution.Execute call, abort pass-through and the
 * GetRDSError mapping, which always throws, follow the same pattern as the create and delete
 * runtimes.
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
    [ActivityRuntime(Executes = typeof(ModifyInstanceActivity))]
    public class ModifyInstanceRuntime : RDSRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ModifyInstanceBinder binder = (ModifyInstanceBinder)args.Binder;
            RDSConfigConstruct config = GetRDSClient(binder);

            this.Progress = 30;
            RDSClient client = new RDSClient();
            client.ConnectToAmazon(config);

            string instanceIdentifier = binder.RInstanceIdentifier;
            this.Log(R.ActivityRunningRDSModifyInstance, instanceIdentifier);

            string instanceType = binder.InstanceType;
            string masterPassword = binder.MasterPassword;
            // Size and backup period use 0 to mean "not given". Each typed R property is read only
            // when its text form is non-empty, so a blank field never reaches the typed getter.
            int size = 0;
            if (!string.IsNullOrEmpty(binder.Size))
            {
                size = binder.RSize;
            }
            string securityGroup = binder.SecurityGroup;
            string parameterGroup = binder.ParameterGroup;
            int backupPeriod = 0;
            if (!string.IsNullOrEmpty(binder.BackupPeriod))
            {
                backupPeriod = binder.RBackupPeriod;
            }
            string backupWindow = binder.BackupWindow;
            string maintenanceWindow = binder.MaintananceWindow;

            // IsApply is passed straight to ModifyDBInstance alongside the construct and the
            // password.
            bool apply = binder.IsApply;
            string dataset = binder.Dataset;

            RDSDBInstanceConstruct instanceConstruct = new RDSDBInstanceConstruct();
            List<RDSDBInstanceConstruct> result = null;

            // Each optional setting is assigned only when present; an empty string or 0 leaves the
            // property at its default on the new construct. For example, Size "" and BackupPeriod
            // "7" set BackupRetentionPeriod to 7 and leave AllocatedStorage unset. A requested
            // backup period of 0 cannot be told apart from a blank one here.
            if (instanceType != string.Empty)
                instanceConstruct.DBInstanceClass = instanceType;
            if (size != 0)
                instanceConstruct.AllocatedStorage = size;
            if (parameterGroup != string.Empty)
                instanceConstruct.DBParameterGroup = parameterGroup;
            if (securityGroup != string.Empty)
                instanceConstruct.DBSecurityGroup = securityGroup;
            if (backupPeriod != 0)
                instanceConstruct.BackupRetentionPeriod = backupPeriod;
            if (backupWindow != string.Empty)
                instanceConstruct.PreferredBackupWindow = backupWindow;
            if (maintenanceWindow != string.Empty)
                instanceConstruct.PreferredMaintenanceWindow = maintenanceWindow;
            // The identifier is always set because it names the instance to change.
            instanceConstruct.DBInstanceIdentifier = instanceIdentifier;

            try
            {

                ThreadExecution.Execute(new ThreadExecution.Function(
                    () =>
                    {
                        result = client.ModifyDBInstance(instanceConstruct, masterPassword, apply);
                    }), this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs errArg = new ErrorArgs();
                errArg.DBInstanceID = instanceIdentifier;
                // Only DBInstanceID is set on the error arguments before GetRDSError throws.
                this.GetRDSError(ex, errArg);
            }

            if (!string.IsNullOrEmpty(dataset))
            {
                // The column order must match the value order in each row added below.
                DataSet data = new DataSet(new string[] { "AllocatedStorage", "AvailabilityZone", "BackupRetentionPeriod",
                    "DBInstanceClass", "DBInstanceIdentifier", "DBInstanceStatus", "DBName", "DBParameterGroup", "DBSecurityGroup",
                    "EndPointAddress", "EndPointPort", "Engine", "InstanceCreateTime",
                    "LatestRestorableTime", "MasterUsername", "PreferredBackupWindow", "PreferredMaintenanceWindow" });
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

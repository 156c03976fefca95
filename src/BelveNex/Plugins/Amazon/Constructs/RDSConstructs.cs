namespace BelveNex.Plugins.Amazon.Constructs.RDS
{
    public class RDSConfigConstruct : ConfigConstruct { }

    /// <summary>
    /// A DB instance: the settings a step sends, or the instance as the service returned it.
    /// </summary>
    public class RDSDBInstanceConstruct
    {
        /// <summary>
        /// Zero leaves the service's default.
        /// </summary>
        public int AllocatedStorage { get; set; }
        public string AvailabilityZone { get; set; }
        /// <summary>
        /// Null leaves it unchanged; 0 turns backups off.
        /// </summary>
        public int? BackupRetentionPeriod { get; set; }
        public string DBInstanceClass { get; set; }
        public string DBInstanceIdentifier { get; set; }
        public string DBInstanceStatus { get; set; }
        public string DBName { get; set; }
        public string DBParameterGroup { get; set; }
        /// <summary>
        /// Group names, separated by commas.
        /// </summary>
        public string DBSecurityGroup { get; set; }
        public string EndPointAddress { get; set; }
        /// <summary>
        /// Zero leaves the engine's default port.
        /// </summary>
        public int EndPointPort { get; set; }
        public string Engine { get; set; }
        public string InstanceCreateTime { get; set; }
        public string LatestRestorableTime { get; set; }
        public string MasterUsername { get; set; }
        public string PreferredBackupWindow { get; set; }
        public string PreferredMaintenanceWindow { get; set; }
    }

    /// <summary>
    /// A DB snapshot as the service returned it.
    /// </summary>
    public class RDSDBSnapshotConstruct
    {
        public int AllocatedStorage { get; set; }
        public string AvailabilityZone { get; set; }
        public string DBInstanceIdentifier { get; set; }
        public string DBSnapshotIdentifier { get; set; }
        public string Engine { get; set; }
        public string InstanceCreateTime { get; set; }
        public string MasterUsername { get; set; }
        public int Port { get; set; }
        public string SnapshotCreateTime { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// A DB security group as the service returned it; the lists are joined with ", ".
    /// </summary>
    public class RDSSecurityGroupConstruct
    {
        public string DBSecurityGroupDescription { get; set; }
        public string DBSecurityGroupName { get; set; }
        public string EC2SecurityGroup { get; set; }
        public string IPRange { get; set; }
        public string OwnerId { get; set; }
    }
}

/*
 * Holds the settings of each RDS step as plain properties for the Activity types that name these
 * binders. Bases group what steps share: one DB instance with its dataset, the instance settings
 * of create and modify, a page of a listing, and one DB security group with the access-rule shape
 * of authorize and revoke. R-prefixed properties return the stored text through Expand, or through
 * ExpandInt for numbers, and fields without one are only stored.
 */
namespace BelveNex.Plugins.Amazon.Binders.RDS
{
    /// <summary>
    /// A step on one DB instance.
    /// </summary>
    public class InstanceBinder : SessionBinder
    {
        public string InstanceIdentifier { get; set; }
        public string RInstanceIdentifier { get { return Expand(InstanceIdentifier); } }
        /// <summary>
        /// Every instance step, reboot included, inherits this Dataset, which has no expanded form.
        /// </summary>
        public string Dataset { get; set; }
    }

    /// <summary>
    /// The instance settings that create and modify steps share.
    /// </summary>
    public class InstanceSettingsBinder : InstanceBinder
    {
        /// <summary>
        /// InstanceType has an expanded form only in CreateInstanceBinder, so modify steps keep
        /// only the stored text.
        /// </summary>
        public string InstanceType { get; set; }
        public string MasterPassword { get; set; }
        public string Size { get; set; }
        /// <summary>
        /// Size and backup period are text read as ints through ExpandInt.
        /// </summary>
        public int RSize { get { return ExpandInt(Size); } }
        public string SecurityGroup { get; set; }
        public string ParameterGroup { get; set; }
        public string BackupPeriod { get; set; }
        public int RBackupPeriod { get { return ExpandInt(BackupPeriod); } }
        public string BackupWindow { get; set; }
        public string MaintananceWindow { get; set; }
    }

    public class CreateInstanceBinder : InstanceSettingsBinder
    {
        public string RInstanceType { get { return Expand(InstanceType); } }
        /// <summary>
        /// "No preference" lets the service pick the zone.
        /// </summary>
        public string AvailabilityZone { get; set; } = "No preference";
        public string RAvailabilityZone { get { return Expand(AvailabilityZone); } }
        public string MasterUserName { get; set; }
        public string RMasterUserName { get { return Expand(MasterUserName); } }
        public string Port { get; set; }
        /// <summary>
        /// The port is text read as an int through ExpandInt, while the engine and database name
        /// are only stored.
        /// </summary>
        public int RPort { get { return ExpandInt(Port); } }
        public string Engine { get; set; }
        public string DatabaseName { get; set; }
    }

    public class ModifyInstanceBinder : InstanceSettingsBinder
    {
        public bool IsApply { get; set; }
    }

    public class RebootInstanceBinder : InstanceBinder { }

    public class DeleteInstanceBinder : InstanceBinder
    {
        public bool IsSkipFinalSnapshot { get; set; }
        public string FinalSnapshot { get; set; }
    }

    /// <summary>
    /// A listing step: the dataset to fill and the page to read.
    /// </summary>
    public class ListBinder : SessionBinder
    {
        public string Dataset { get; set; }
        public string RDataset { get { return Expand(Dataset); } }
        /// <summary>
        /// These are the page fields: Marker is kept as text, and Records is text read through
        /// ExpandInt.
        /// </summary>
        public string Marker { get; set; }
        public string Records { get; set; }
        public int RRecords { get { return ExpandInt(Records); } }
    }

    public class ListInstancesBinder : ListBinder
    {
        /// <summary>
        /// A list filter, kept separate from InstanceBinder's identifier because this type derives
        /// from ListBinder, and it has no expanded form.
        /// </summary>
        public string InstanceIdentifier { get; set; }
    }

    public class CreateSnapShotBinder : SessionBinder
    {
        /// <summary>
        /// Snapshot creation derives from the session base, so its dataset and identifiers are its
        /// own and none has an expanded form.
        /// </summary>
        public string Dataset { get; set; }
        public string InstanceIdentifier { get; set; }
        public string SnapshotIdentifier { get; set; }
    }

    public class ListSnapShotBinder : ListBinder
    {
        public string SnapshotIdentifier { get; set; }
        public string InstanceIdentifier { get; set; }
    }

    public class DeleteSnapShotBinder : SessionBinder
    {
        public string Dataset { get; set; }
        public string SnapshotIdentifier { get; set; }
        public string RSnapshotIdentifier { get { return Expand(SnapshotIdentifier); } }
    }

    /// <summary>
    /// A step on one DB security group.
    /// </summary>
    public class GroupBinder : SessionBinder
    {
        public string GroupName { get; set; }
        public string RGroupName { get { return Expand(GroupName); } }
    }

    public class CreateSecurityGroupBinder : GroupBinder
    {
        public string Dataset { get; set; }
        public string GroupDescription { get; set; }
        public string RGroupDescription { get { return Expand(GroupDescription); } }
    }

    /// <summary>
    /// An access rule: a CIDR range when CIDRIP is set, else an EC2 security group and its owner.
    /// </summary>
    public class IngressBinder : GroupBinder
    {
        public string Dataset { get; set; }
        /// <summary>
        /// Here CIDRIP is a flag and CIDRIPName is the range, while in the EC2 rule binder CIDRIP
        /// is the range itself; the summary gives the flag's meaning.
        /// </summary>
        public bool CIDRIP { get; set; }
        public string CIDRIPName { get; set; }
        public string RCIDRIPName { get { return Expand(CIDRIPName); } }
        public string EC2SecurityName { get; set; }
        public string REC2SecurityName { get { return Expand(EC2SecurityName); } }
        public string OwnerID { get; set; }
        public string ROwnerID { get { return Expand(OwnerID); } }
    }

    public class AuthorizeSecurityGroupBinder : IngressBinder { }

    public class RevokeSecurityGroupBinder : IngressBinder { }

    public class ListSecurityGroupBinder : ListBinder
    {
        /// <summary>
        /// A list filter, kept apart from GroupBinder's GroupName because this type is a listing
        /// step.
        /// </summary>
        public string GroupName { get; set; }
    }

    public class DeleteSecurityGroupBinder : GroupBinder { }
}

/*
 * Holds the settings of each EC2 step as plain properties for the Activity types that name these
 * binders. Small bases gather what several steps share: a dataset for list steps; an instance,
 * volume or Elastic IP address for steps on one of them; and one rule shape for authorizing and
 * revoking. Each string is stored as entered. Where an R-prefixed property exists, it returns that
 * text passed through Expand, or through ExpandInt for numbers, and fields without an R twin are
 * only stored.
 */
namespace BelveNex.Plugins.Amazon.Binders.EC2
{
    /// <summary>
    /// The protocol of a CIDR security-group rule, by its wire name.
    /// </summary>
    public enum EC2IPProtocolType
    {
        tcp,
        udp,
        icmp
    }

    /// <summary>
    /// A list step, writing its result to the named dataset.
    /// </summary>
    public class EC2ListBinder : SessionBinder
    {
        /// <summary>
        /// Both properties are shared by every list binder below, and each of those adds only its
        /// own filter field.
        /// </summary>
        public string Dataset { get; set; }
        public string RDataset { get { return Expand(Dataset); } }
    }

    /// <summary>
    /// A step on one instance.
    /// </summary>
    public class EC2InstanceBinder : SessionBinder
    {
        /// <summary>
        /// AttachVolumeBinder and AssociateAddressBinder declare their own InstanceID instead,
        /// since they derive from the volume and address bases.
        /// </summary>
        public string InstanceID { get; set; }
        public string RInstanceID { get { return Expand(InstanceID); } }
    }

    /// <summary>
    /// A step on one volume.
    /// </summary>
    public class EC2VolumeBinder : SessionBinder
    {
        public string VolumeID { get; set; }
        public string RVolumeID { get { return Expand(VolumeID); } }
    }

    /// <summary>
    /// A step on one Elastic IP address.
    /// </summary>
    public class EC2AddressBinder : SessionBinder
    {
        public string PublicIP { get; set; }
        public string RPublicIP { get { return Expand(PublicIP); } }
    }

    public class ListImagesBinder : EC2ListBinder
    {
        public string ImageID { get; set; }
        public string ExecutableBy { get; set; }
        public string Owner { get; set; }
    }

    /// <summary>
    /// Derives from the session base, not from EC2ListBinder, so its Dataset is its own and has no
    /// expanded form.
    /// </summary>
    public class LaunchInstanceBinder : SessionBinder
    {
        public string Dataset { get; set; }
        public string ImageIDParameter { get; set; }
        public string RImageIDParameter { get { return Expand(ImageIDParameter); } }
        public string InstanceTypeParameter { get; set; }
        public string RInstanceTypeParameter { get { return Expand(InstanceTypeParameter); } }
        public string SecurityGroup { get; set; }
        public string RSecurityGroup { get { return Expand(SecurityGroup); } }
        public string KeyPairName { get; set; }
        public string RKeyPairName { get { return Expand(KeyPairName); } }
        /// <summary>
        /// Starts as the literal No Preference, with a capital P, unlike the RDS default;
        /// RAvailabilityZone passes whatever text is stored through Expand.
        /// </summary>
        public string AvailabilityZone { get; set; } = "No Preference";
        public string RAvailabilityZone { get { return Expand(AvailabilityZone); } }
        public string KernalID { get; set; }
        public string RAMDiskID { get; set; }
        public string UserData { get; set; }
        public bool IsEnable { get; set; }
        /// <summary>
        /// The count is stored as text with a default of 1 and read through ExpandInt, so the same
        /// field takes either a literal number or text for ExpandInt to turn into one.
        /// </summary>
        public string NumberInstance { get; set; } = "1";
        public int RNumberInstance { get { return ExpandInt(NumberInstance); } }
    }

    public class StartInstanceBinder : EC2InstanceBinder
    {
        /// <summary>
        /// Start, stop and terminate each declare their own Dataset, since EC2InstanceBinder has
        /// none.
        /// </summary>
        public string Dataset { get; set; }
    }

    public class StopInstanceBinder : EC2InstanceBinder
    {
        public string Dataset { get; set; }
        public bool IsForce { get; set; }
    }

    public class TerminateInstanceBinder : EC2InstanceBinder
    {
        public string Dataset { get; set; }
    }

    /// <summary>
    /// Reboot adds nothing to the instance base, so its step carries only the instance id.
    /// </summary>
    public class RebootInstanceBinder : EC2InstanceBinder { }

    public class ListRunningInstancesBinder : EC2ListBinder
    {
        /// <summary>
        /// A list filter, stored without an expanded form, unlike the instance base's id.
        /// </summary>
        public string InstanceID { get; set; }
    }

    public class CreateKeyBinder : SessionBinder
    {
        /// <summary>
        /// Spelled KeypairName here and in DeleteKeyPairBinder, while LaunchInstanceBinder uses
        /// KeyPairName.
        /// </summary>
        public string KeypairName { get; set; }
        public string RKeypairName { get { return Expand(KeypairName); } }
        public string FilePath { get; set; }
        public string RFilePath { get { return Expand(FilePath); } }
        public bool IsOverwrite { get; set; }
    }

    public class ListKeyPairsBinder : EC2ListBinder { }

    public class DeleteKeyPairBinder : SessionBinder
    {
        public string KeypairName { get; set; }
        public string RKeypairName { get { return Expand(KeypairName); } }
    }

    public class CreateSecurityGroupBinder : SessionBinder
    {
        public string GroupName { get; set; }
        public string RGroupName { get { return Expand(GroupName); } }
        public string GroupDescription { get; set; }
        public string RGroupDescription { get { return Expand(GroupDescription); } }
    }

    /// <summary>
    /// An inbound rule: a CIDR range with protocol and ports, or a source group and its owner.
    /// </summary>
    public class EC2SecurityGroupRuleBinder : SessionBinder
    {
        public string SecurityGroup { get; set; }
        public string RSecurityGroup { get { return Expand(SecurityGroup); } }
        public string UserID { get; set; }
        public string RUserID { get { return Expand(UserID); } }
        public bool CIDRIPPermission { get; set; }
        public string CIDRIP { get; set; }
        public string RCIDRIP { get { return Expand(CIDRIP); } }
        /// <summary>
        /// Ports are kept as text and read as ints through ExpandInt; RFromPort and RToPort are the
        /// forms a step gets as numbers.
        /// </summary>
        public string FromPort { get; set; }
        public int RFromPort { get { return ExpandInt(FromPort); } }
        public string ToPort { get; set; }
        public int RToPort { get { return ExpandInt(ToPort); } }
        /// <summary>
        /// Defaults to tcp, the zero member of EC2IPProtocolType.
        /// </summary>
        public EC2IPProtocolType IPProtocolType { get; set; }
        public string SourceSecurityGroup { get; set; }
        public string RSourceSecurityGroup { get { return Expand(SourceSecurityGroup); } }
        public string SourceOwnerID { get; set; }
        public string RSourceOwnerID { get { return Expand(SourceOwnerID); } }
    }

    /// <summary>
    /// Authorize and revoke share every field through the rule base and differ only in type.
    /// </summary>
    public class AuthorizeSecurityGroupBinder : EC2SecurityGroupRuleBinder { }

    public class RevokeSecurityGroupBinder : EC2SecurityGroupRuleBinder { }

    public class ListSecurityGroupsBinder : EC2ListBinder
    {
        public string GroupName { get; set; }
    }

    public class DeleteSecurityGroupBinder : SessionBinder
    {
        public string GroupName { get; set; }
        public string RGroupName { get { return Expand(GroupName); } }
    }

    public class CreateVolumeBinder : SessionBinder
    {
        /// <summary>
        /// The size is text read as an int through ExpandInt, while the zone, snapshot id and
        /// dataset are only stored.
        /// </summary>
        public string VolumeSize { get; set; }
        public int RVolumeSize { get { return ExpandInt(VolumeSize); } }
        public string AvailabilityZone { get; set; }
        public string SnapShotID { get; set; }
        public string Dataset { get; set; }
    }

    public class AttachVolumeBinder : EC2VolumeBinder
    {
        /// <summary>
        /// The volume comes from the base; the instance and device are added here, each with an
        /// expanded form.
        /// </summary>
        public string InstanceID { get; set; }
        public string RInstanceID { get { return Expand(InstanceID); } }
        public string Device { get; set; }
        public string RDevice { get { return Expand(Device); } }
    }

    public class DetachVolumeBinder : EC2VolumeBinder
    {
        /// <summary>
        /// Unlike in attach, the instance and device here have no expanded forms, and IsForce
        /// stands beside them as in StopInstanceBinder.
        /// </summary>
        public string InstanceID { get; set; }
        public string Device { get; set; }
        public bool IsForce { get; set; }
    }

    public class ListVolumesBinder : EC2ListBinder
    {
        /// <summary>
        /// ListVolumesBinder is a list binder, not a volume binder, so this VolumeID is a separate
        /// filter field.
        /// </summary>
        public string VolumeID { get; set; }
    }

    public class DeleteVolumeBinder : EC2VolumeBinder { }

    public class CreateSnapShotBinder : EC2VolumeBinder
    {
        public string Description { get; set; }
        public string Dataset { get; set; }
    }

    public class ListSnapShotsBinder : EC2ListBinder
    {
        public string SnapShotID { get; set; }
        public string Owner { get; set; }
        public string RestorableBy { get; set; }
    }

    public class DeleteSnapShotBinder : SessionBinder
    {
        /// <summary>
        /// Snapshot deletion derives from the session base, so the snapshot id is its own field,
        /// with an expanded form.
        /// </summary>
        public string SnapShotID { get; set; }
        public string RSnapShotID { get { return Expand(SnapShotID); } }
    }

    public class AllocateAddressBinder : SessionBinder
    {
        public string ResultVariable { get; set; }
        public string RResultVariable { get { return Expand(ResultVariable); } }
    }

    public class AssociateAddressBinder : EC2AddressBinder
    {
        /// <summary>
        /// The address comes from EC2AddressBinder, and the instance id is added with its own
        /// expanded form.
        /// </summary>
        public string InstanceID { get; set; }
        public string RInstanceID { get { return Expand(InstanceID); } }
    }

    public class DisassociateAddressBinder : EC2AddressBinder { }

    public class ListAddressBinder : EC2ListBinder
    {
        public string PublicIP { get; set; }
    }

    public class ReleaseAddressBinder : EC2AddressBinder { }
}

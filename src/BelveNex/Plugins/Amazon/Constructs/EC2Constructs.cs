/*
 * Holds EC2 data as plain property bags: connection settings, machine images, launch requests,
 * running instances, state changes, security groups and their inbound rules, volumes, snapshots
 * and addresses. No type has behaviour or validation, since every member is an auto-property, so
 * an unset value keeps its language default: null for strings, zero for numbers, false for bools.
 * Most values are held as strings, including counts, sizes, times and flags, so any parsing or
 * comparison falls to the code that reads them.
 */
namespace BelveNex.Plugins.Amazon.Constructs.EC2
{
    /// <summary>
    /// Declares no members of its own, so EC2 connections carry exactly the inherited
    /// ConfigConstruct settings, with MaxErrorRetry and ProxyPort still as strings.
    /// </summary>
    public class EC2ConfigConstruct : ConfigConstruct { }

    /// <summary>
    /// A machine image as the service describes it.
    /// </summary>
    public class EC2ImageConstruct
    {
        public string Architecture { get; set; }
        public string Description { get; set; }
        public string ImageLocation { get; set; }
        public string ImageOwnerAlias { get; set; }
        public string ImageState { get; set; }
        public string ImageType { get; set; }
        public string KernelId { get; set; }
        public string Name { get; set; }
        public string OwnerId { get; set; }
        public string Platform { get; set; }
        public string ProductCode { get; set; }
        public string RamdiskId { get; set; }
        public string RootDeviceName { get; set; }
        public string RootDeviceType { get; set; }
        public string StateReason { get; set; }
        public string Visibility { get; set; }
    }

    /// <summary>
    /// What a launch asks for; MaxCount instances are launched.
    /// </summary>
    public class EC2RunInstancesRequestConstruct
    {
        public string ImageId { get; set; }
        /// <summary>
        /// An int that is 0 when left unset; nothing in this type requires a positive count.
        /// </summary>
        public int MaxCount { get; set; }
        public string InstanceType { get; set; }
        public string SecurityGroup { get; set; }
        public string KeyName { get; set; }
        public string Placement { get; set; }
        public string KernelId { get; set; }
        public string RamdiskId { get; set; }
        public string UserData { get; set; }
        /// <summary>
        /// A bool here, while EC2RunningInstanceConstruct.Monitoring is a string, so one can't be
        /// assigned to the other without a conversion.
        /// </summary>
        public bool Monitoring { get; set; }
    }

    /// <summary>
    /// An instance with its reservation's owner, requester and ID.
    /// </summary>
    public class EC2RunningInstanceConstruct
    {
        /// <summary>
        /// Every member of this type is a string, including the launch index, launch time and IP
        /// addresses.
        /// </summary>
        public string AmiLaunchIndex { get; set; }
        public string Architecture { get; set; }
        public string GroupName { get; set; }
        public string ImageId { get; set; }
        public string InstanceId { get; set; }
        public string InstanceLifecycle { get; set; }
        public string InstanceState { get; set; }
        public string InstanceType { get; set; }
        public string IpAddress { get; set; }
        public string KernelId { get; set; }
        public string KeyName { get; set; }
        public string LaunchTime { get; set; }
        public string Monitoring { get; set; }
        public string OwnerId { get; set; }
        public string Placement { get; set; }
        public string Platform { get; set; }
        public string PrivateDnsName { get; set; }
        public string PrivateIpAddress { get; set; }
        public string ProductCode { get; set; }
        public string PublicDnsName { get; set; }
        public string RamdiskId { get; set; }
        public string RequesterId { get; set; }
        public string ReservationId { get; set; }
        public string RootDeviceName { get; set; }
        public string RootDeviceType { get; set; }
        public string SpotInstanceRequestId { get; set; }
        public string StateReason { get; set; }
        public string StateTransitionReason { get; set; }
        public string SubnetId { get; set; }
        public string VpcId { get; set; }
    }

    /// <summary>
    /// Both states are plain strings, so comparing them is text comparison.
    /// </summary>
    public class EC2InstanceStateChangeConstruct
    {
        public string InstanceId { get; set; }
        public string CurrentState { get; set; }
        public string PreviousState { get; set; }
    }

    public class EC2SecurityGroupConstruct
    {
        public string GroupName { get; set; }
        public string GroupDescription { get; set; }
        /// <summary>
        /// A single string rather than a collection, so one group holds all its permissions as
        /// text.
        /// </summary>
        public string IpPermission { get; set; }
        public string OwnerId { get; set; }
    }

    /// <summary>
    /// An inbound rule: CidrIp with IpProtocol and ports, or a source group and its owner.
    /// </summary>
    public class EC2AuthorizeSecurityGroupConstruct
    {
        public string GroupName { get; set; }
        public string UserId { get; set; }
        public string CidrIp { get; set; }
        /// <summary>
        /// Ports are decimal rather than int; the type itself accepts fractions and negative
        /// values, so any range check belongs to the caller.
        /// </summary>
        public decimal FromPort { get; set; }
        public decimal ToPort { get; set; }
        public string IpProtocol { get; set; }
        public string SourceSecurityGroupName { get; set; }
        public string SourceSecurityGroupOwnerId { get; set; }
    }

    public class EC2VolumeConstruct
    {
        public string Attachment { get; set; }
        public string AvailabilityZone { get; set; }
        public string CreateTime { get; set; }
        /// <summary>
        /// Size is a string, so it has to be parsed before it can be compared or summed.
        /// </summary>
        public string Size { get; set; }
        public string SnapshotId { get; set; }
        public string Status { get; set; }
        public string VolumeId { get; set; }
    }

    public class EC2SnapshotConstruct
    {
        public string Description { get; set; }
        public string OwnerAlias { get; set; }
        public string OwnerId { get; set; }
        public string Progress { get; set; }
        public string SnapshotId { get; set; }
        public string StartTime { get; set; }
        public string Status { get; set; }
        public string VolumeId { get; set; }
        public string VolumeSize { get; set; }
    }

    /// <summary>
    /// Each record holds just these two strings, and either one may be null when unset.
    /// </summary>
    public class EC2AddressConstruct
    {
        public string InstanceId { get; set; }
        public string PublicIp { get; set; }
    }
}

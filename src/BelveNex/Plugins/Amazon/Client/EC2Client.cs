using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Amazon.EC2;
using Amazon.EC2.Model;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Constructs.EC2;

namespace BelveNex.Plugins.Amazon.Client
{
    /// <summary>
    /// Runs the EC2 steps' calls. IDs are given as one comma-separated string, empty for all. A service
    /// error is rethrown with its code set to the AmazonError member named "AmazonEC2" plus the code
    /// without its dot (InvalidKeyPair.Duplicate: AmazonEC2InvalidKeyPairDuplicate).
    /// </summary>
    public class EC2Client
    {
        private AmazonEC2Client client;

        public void ConnectToAmazon(EC2ConfigConstruct config)
        {
            client = new AmazonEC2Client(AmazonConnection.Credentials(config), AmazonConnection.Configure(new AmazonEC2Config(), config));
        }

        public List<EC2ImageConstruct> ListImages(string imageIDs, string executableBy, string owner)
        {
            var request = new DescribeImagesRequest { ImageIds = Ids(imageIDs), ExecutableUsers = Ids(executableBy), Owners = Ids(owner) };
            return (Call(() => client.DescribeImages(request)).Images ?? new List<Image>()).Select(i => new EC2ImageConstruct
            {
                Architecture = i.Architecture?.Value,
                Description = i.Description,
                ImageLocation = i.ImageLocation,
                ImageOwnerAlias = i.ImageOwnerAlias,
                ImageState = i.State?.Value,
                ImageType = i.ImageType?.Value,
                KernelId = i.KernelId,
                Name = i.Name,
                OwnerId = i.OwnerId,
                Platform = i.Platform?.Value,
                ProductCode = Join(i.ProductCodes, c => c.ProductCodeId),
                RamdiskId = i.RamdiskId,
                RootDeviceName = i.RootDeviceName,
                RootDeviceType = i.RootDeviceType?.Value,
                StateReason = i.StateReason?.Message,
                Visibility = i.Public == true ? "public" : "private"
            }).ToList();
        }

        /// <summary>Launches exactly MaxCount instances (sent as MinCount too); user data goes base64-encoded.</summary>
        public List<EC2RunningInstanceConstruct> LaunchInstance(EC2RunInstancesRequestConstruct request)
        {
            var run = new RunInstancesRequest
            {
                ImageId = request.ImageId,
                MinCount = request.MaxCount,
                MaxCount = request.MaxCount,
                InstanceType = string.IsNullOrEmpty(request.InstanceType) ? null : InstanceType.FindValue(request.InstanceType),
                SecurityGroups = Ids(request.SecurityGroup),
                KeyName = Blank(request.KeyName),
                Placement = string.IsNullOrEmpty(request.Placement) ? null : new Placement { AvailabilityZone = request.Placement },
                KernelId = Blank(request.KernelId),
                RamdiskId = Blank(request.RamdiskId),
                UserData = string.IsNullOrEmpty(request.UserData) ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(request.UserData)),
                Monitoring = request.Monitoring
            };
            return Instances(Call(() => client.RunInstances(run)).Reservation).ToList();
        }

        public List<EC2InstanceStateChangeConstruct> StartInstance(string instanceID) =>
            States(Call(() => client.StartInstances(new StartInstancesRequest { InstanceIds = Ids(instanceID) })).StartingInstances);

        public List<EC2InstanceStateChangeConstruct> StopInstance(string instanceID, bool force) =>
            States(Call(() => client.StopInstances(new StopInstancesRequest { InstanceIds = Ids(instanceID), Force = force })).StoppingInstances);

        public List<EC2InstanceStateChangeConstruct> TerminateInstance(string instanceID) =>
            States(Call(() => client.TerminateInstances(new TerminateInstancesRequest { InstanceIds = Ids(instanceID) })).TerminatingInstances);

        public void RebootInstance(string instanceID) =>
            Call(() => client.RebootInstances(new RebootInstancesRequest { InstanceIds = Ids(instanceID) }));

        public List<EC2RunningInstanceConstruct> GetRunningInstances(string instanceIDs)
        {
            var reservations = Call(() => client.DescribeInstances(new DescribeInstancesRequest { InstanceIds = Ids(instanceIDs) })).Reservations;
            return (reservations ?? new List<Reservation>()).SelectMany(Instances).ToList();
        }

        /// <summary>Creates the key pair and writes its private key to filePath, replacing the file.</summary>
        public void CreateKeyPair(string keyPairName, string filePath)
        {
            var response = Call(() => client.CreateKeyPair(new CreateKeyPairRequest { KeyName = keyPairName }));
            File.WriteAllText(filePath, response.KeyPair.KeyMaterial);
        }

        public void DeleteKeyPair(string keyPairName) =>
            Call(() => client.DeleteKeyPair(new DeleteKeyPairRequest { KeyName = keyPairName }));

        public List<string> GetKeyPairs() =>
            (Call(() => client.DescribeKeyPairs(new DescribeKeyPairsRequest())).KeyPairs ?? new List<KeyPairInfo>()).Select(k => k.KeyName).ToList();

        public void CreateSecurityGroup(string groupName, string groupDescription) =>
            Call(() => client.CreateSecurityGroup(new CreateSecurityGroupRequest { GroupName = groupName, Description = groupDescription }));

        public void DeleteSecurityGroup(string groupName) =>
            Call(() => client.DeleteSecurityGroup(new DeleteSecurityGroupRequest { GroupName = groupName }));

        public List<EC2SecurityGroupConstruct> ListSecurityGroups(string groupName)
        {
            var groups = Call(() => client.DescribeSecurityGroups(new DescribeSecurityGroupsRequest { GroupNames = Ids(groupName) })).SecurityGroups;
            return (groups ?? new List<SecurityGroup>()).Select(g => new EC2SecurityGroupConstruct
            {
                GroupName = g.GroupName,
                GroupDescription = g.Description,
                IpPermission = Join(g.IpPermissions, Rule, "; "),
                OwnerId = g.OwnerId
            }).ToList();
        }

        public void AuthorizeSecurityGroup(EC2AuthorizeSecurityGroupConstruct request) =>
            Call(() => client.AuthorizeSecurityGroupIngress(new AuthorizeSecurityGroupIngressRequest { GroupName = request.GroupName, IpPermissions = Permissions(request) }));

        public void RevokeSecurityGroup(EC2AuthorizeSecurityGroupConstruct request) =>
            Call(() => client.RevokeSecurityGroupIngress(new RevokeSecurityGroupIngressRequest { GroupName = request.GroupName, IpPermissions = Permissions(request) }));

        public EC2VolumeConstruct CreateVolume(string zone, int volumeSize, string snapshotID)
        {
            var request = new CreateVolumeRequest { AvailabilityZone = zone, SnapshotId = Blank(snapshotID) };
            if (volumeSize > 0) request.Size = volumeSize;
            return Volume(Call(() => client.CreateVolume(request)).Volume);
        }

        public void AttachVolume(string volumeId, string instanceId, string device) =>
            Call(() => client.AttachVolume(new AttachVolumeRequest { VolumeId = volumeId, InstanceId = instanceId, Device = device }));

        public void DettachVolume(string volumeId, string instanceId, string device, bool force) =>
            Call(() => client.DetachVolume(new DetachVolumeRequest { VolumeId = volumeId, InstanceId = Blank(instanceId), Device = Blank(device), Force = force }));

        public List<EC2VolumeConstruct> ListVolumes(string volumeIds) =>
            (Call(() => client.DescribeVolumes(new DescribeVolumesRequest { VolumeIds = Ids(volumeIds) })).Volumes ?? new List<Volume>()).Select(Volume).ToList();

        public void DeleteVolume(string volumeId) =>
            Call(() => client.DeleteVolume(new DeleteVolumeRequest { VolumeId = volumeId }));

        public EC2SnapshotConstruct CreateSnapshot(string volumeId, string description) =>
            Snapshot(Call(() => client.CreateSnapshot(new CreateSnapshotRequest { VolumeId = volumeId, Description = Blank(description) })).Snapshot);

        public List<EC2SnapshotConstruct> ListSnapshots(string snapshotIds, string owner, string restorableBy)
        {
            var request = new DescribeSnapshotsRequest { SnapshotIds = Ids(snapshotIds), OwnerIds = Ids(owner), RestorableByUserIds = Ids(restorableBy) };
            return (Call(() => client.DescribeSnapshots(request)).Snapshots ?? new List<Snapshot>()).Select(Snapshot).ToList();
        }

        public void DeleteSnapshot(string snapshotId) =>
            Call(() => client.DeleteSnapshot(new DeleteSnapshotRequest { SnapshotId = snapshotId }));

        public string AllocateAddress() => Call(() => client.AllocateAddress(new AllocateAddressRequest())).PublicIp;

        public void AssociateAddress(string publicIP, string instanceID) =>
            Call(() => client.AssociateAddress(new AssociateAddressRequest { PublicIp = publicIP, InstanceId = instanceID }));

        public void DisassociateAddress(string publicIP) =>
            Call(() => client.DisassociateAddress(new DisassociateAddressRequest { PublicIp = publicIP }));

        public void ReleaseAddress(string publicIP) =>
            Call(() => client.ReleaseAddress(new ReleaseAddressRequest { PublicIp = publicIP }));

        public List<EC2AddressConstruct> ListAddresses(string publicIP)
        {
            var addresses = Call(() => client.DescribeAddresses(new DescribeAddressesRequest { PublicIps = Ids(publicIP) })).Addresses;
            return (addresses ?? new List<Address>()).Select(a => new EC2AddressConstruct { InstanceId = a.InstanceId, PublicIp = a.PublicIp }).ToList();
        }

        /// <summary>A CIDR rule with its protocol and ports, or else a rule for all traffic from a source group.</summary>
        private static List<IpPermission> Permissions(EC2AuthorizeSecurityGroupConstruct request)
        {
            if (!string.IsNullOrEmpty(request.CidrIp))
            {
                return new List<IpPermission> { new IpPermission
                {
                    IpProtocol = request.IpProtocol,
                    FromPort = (int)request.FromPort,
                    ToPort = (int)request.ToPort,
                    Ipv4Ranges = new List<IpRange> { new IpRange { CidrIp = request.CidrIp } }
                } };
            }
            return new List<IpPermission> { new IpPermission
            {
                IpProtocol = "-1",
                UserIdGroupPairs = new List<UserIdGroupPair> { new UserIdGroupPair { GroupName = request.SourceSecurityGroupName, UserId = Blank(request.SourceSecurityGroupOwnerId) } }
            } };
        }

        private static string Rule(IpPermission p) =>
            $"{p.IpProtocol} {p.FromPort}-{p.ToPort} " + string.Join(",", (p.Ipv4Ranges ?? new List<IpRange>()).Select(r => r.CidrIp)
                .Concat((p.UserIdGroupPairs ?? new List<UserIdGroupPair>()).Select(g => g.UserId + "/" + (g.GroupName ?? g.GroupId))));

        private static IEnumerable<EC2RunningInstanceConstruct> Instances(Reservation reservation) =>
            (reservation.Instances ?? new List<Instance>()).Select(i => new EC2RunningInstanceConstruct
            {
                AmiLaunchIndex = i.AmiLaunchIndex?.ToString(),
                Architecture = i.Architecture?.Value,
                GroupName = Join(i.SecurityGroups, g => g.GroupName),
                ImageId = i.ImageId,
                InstanceId = i.InstanceId,
                InstanceLifecycle = i.InstanceLifecycle?.Value,
                InstanceState = i.State?.Name?.Value,
                InstanceType = i.InstanceType?.Value,
                IpAddress = i.PublicIpAddress,
                KernelId = i.KernelId,
                KeyName = i.KeyName,
                LaunchTime = Time(i.LaunchTime),
                Monitoring = i.Monitoring?.State?.Value,
                OwnerId = reservation.OwnerId,
                Placement = i.Placement?.AvailabilityZone,
                Platform = i.Platform?.Value,
                PrivateDnsName = i.PrivateDnsName,
                PrivateIpAddress = i.PrivateIpAddress,
                ProductCode = Join(i.ProductCodes, c => c.ProductCodeId),
                PublicDnsName = i.PublicDnsName,
                RamdiskId = i.RamdiskId,
                RequesterId = reservation.RequesterId,
                ReservationId = reservation.ReservationId,
                RootDeviceName = i.RootDeviceName,
                RootDeviceType = i.RootDeviceType?.Value,
                SpotInstanceRequestId = i.SpotInstanceRequestId,
                StateReason = i.StateReason?.Message,
                StateTransitionReason = i.StateTransitionReason,
                SubnetId = i.SubnetId,
                VpcId = i.VpcId
            });

        private static List<EC2InstanceStateChangeConstruct> States(List<InstanceStateChange> changes) =>
            (changes ?? new List<InstanceStateChange>()).Select(c => new EC2InstanceStateChangeConstruct
            {
                InstanceId = c.InstanceId,
                CurrentState = c.CurrentState?.Name?.Value,
                PreviousState = c.PreviousState?.Name?.Value
            }).ToList();

        private static EC2VolumeConstruct Volume(Volume v) => new EC2VolumeConstruct
        {
            Attachment = Join(v.Attachments, a => $"{a.InstanceId} {a.Device} {a.State?.Value}"),
            AvailabilityZone = v.AvailabilityZone,
            CreateTime = Time(v.CreateTime),
            Size = v.Size?.ToString(),
            SnapshotId = v.SnapshotId,
            Status = v.State?.Value,
            VolumeId = v.VolumeId
        };

        private static EC2SnapshotConstruct Snapshot(Snapshot s) => new EC2SnapshotConstruct
        {
            Description = s.Description,
            OwnerAlias = s.OwnerAlias,
            OwnerId = s.OwnerId,
            Progress = s.Progress,
            SnapshotId = s.SnapshotId,
            StartTime = Time(s.StartTime),
            Status = s.State?.Value,
            VolumeId = s.VolumeId,
            VolumeSize = s.VolumeSize?.ToString()
        };

        private static List<string> Ids(string ids)
        {
            var list = (ids ?? string.Empty).Split(',').Select(i => i.Trim()).Where(i => i.Length > 0).ToList();
            return list.Count > 0 ? list : null;
        }

        private static string Blank(string text) => string.IsNullOrEmpty(text) ? null : text;

        private static string Join<T>(List<T> items, Func<T, string> text, string separator = ", ") =>
            items == null ? string.Empty : string.Join(separator, items.Select(text));

        private static string Time(DateTime? time) => time?.ToUniversalTime().ToString("u");

        private static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (AmazonEC2Exception ex) when (Enum.TryParse("AmazonEC2" + ex.ErrorCode?.Replace(".", ""), true, out AmazonError error))
            {
                ex.ErrorCode = error.ToString();
                throw;
            }
        }
    }
}

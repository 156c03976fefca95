/*
 * Executes the EC2 steps' requests on an AmazonEC2Client that ConnectToAmazon must create before
 * any other method runs. Every request goes through the private Call, which renames EC2 error
 * codes, and each response is flattened into the plugin's construct types as strings. Lists become
 * joined text, timestamps become universal time strings, and enum-like values become their names.
 * ID arguments are split by CreateIdList. Optional text arguments go through ConvertEmptyToNull,
 * so an empty value is left out of a request rather than sent as "".
 */
using System;
using System.Collections.Generic;
using System.IO;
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
            // Replaces any earlier client. Credentials and settings come from AmazonConnection,
            // but errors are mapped by this class's own Call.
            client = new AmazonEC2Client(AmazonConnection.Credentials(config), AmazonConnection.Configure(new AmazonEC2Config(), config));
        }

        public List<EC2ImageConstruct> ListImages(string imageIDs, string executableBy, string owner)
        {
            // Each filter that is empty or null becomes a null list, so an all-empty call sets
            // none of the three filters.
            var request = new DescribeImagesRequest { ImageIds = CreateIdList(imageIDs), ExecutableUsers = CreateIdList(executableBy), Owners = CreateIdList(owner) };
            // A null Images list in the response yields an empty result rather than an error.
            List<Image> images = Call(() => client.DescribeImages(request)).Images;
            List<EC2ImageConstruct> result = new List<EC2ImageConstruct>();
            if (images != null)
            {
                foreach (Image i in images)
                {
                    result.Add(new EC2ImageConstruct
                    {
                        Architecture = i.Architecture != null ? i.Architecture.Value : null,
                        Description = i.Description,
                        ImageLocation = i.ImageLocation,
                        ImageOwnerAlias = i.ImageOwnerAlias,
                        ImageState = i.State != null ? i.State.Value : null,
                        ImageType = i.ImageType != null ? i.ImageType.Value : null,
                        KernelId = i.KernelId,
                        Name = i.Name,
                        OwnerId = i.OwnerId,
                        Platform = i.Platform != null ? i.Platform.Value : null,
                        ProductCode = JoinItems(i.ProductCodes, c => c.ProductCodeId),
                        RamdiskId = i.RamdiskId,
                        RootDeviceName = i.RootDeviceName,
                        RootDeviceType = i.RootDeviceType != null ? i.RootDeviceType.Value : null,
                        StateReason = i.StateReason != null ? i.StateReason.Message : null,
                        Visibility = i.Public == true ? "public" : "private"
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Launches exactly MaxCount instances (sent as MinCount too); user data goes base64-encoded.
        /// </summary>
        public List<EC2RunningInstanceConstruct> LaunchInstance(EC2RunInstancesRequestConstruct request)
        {
            // MinCount gets MaxCount, so the launch asks for that exact number rather than a
            // range.
            var run = new RunInstancesRequest
            {
                ImageId = request.ImageId,
                MinCount = request.MaxCount,
                MaxCount = request.MaxCount,
                InstanceType = string.IsNullOrEmpty(request.InstanceType) ? null : InstanceType.FindValue(request.InstanceType),
                SecurityGroups = CreateIdList(request.SecurityGroup),
                KeyName = ConvertEmptyToNull(request.KeyName),
                Placement = string.IsNullOrEmpty(request.Placement) ? null : new Placement { AvailabilityZone = request.Placement },
                KernelId = ConvertEmptyToNull(request.KernelId),
                RamdiskId = ConvertEmptyToNull(request.RamdiskId),
                UserData = string.IsNullOrEmpty(request.UserData) ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(request.UserData)),
                Monitoring = request.Monitoring
            };
            // Only the instances of the returned reservation are converted, and they share that
            // reservation's owner, requester and reservation IDs.
            return new List<EC2RunningInstanceConstruct>(ConvertInstances(Call(() => client.RunInstances(run)).Reservation));
        }

        public List<EC2InstanceStateChangeConstruct> StartInstance(string instanceID)
        {
            // An empty instanceID gives a null ID list, so the request names no instance. Any
            // service error then surfaces through Call.
            return ConvertStateChanges(Call(() => client.StartInstances(new StartInstancesRequest { InstanceIds = CreateIdList(instanceID) })).StartingInstances);
        }

        public List<EC2InstanceStateChangeConstruct> StopInstance(string instanceID, bool force)
        {
            // force is passed through as given; the state change list comes back in the same shape
            // as for start and terminate.
            return ConvertStateChanges(Call(() => client.StopInstances(new StopInstancesRequest { InstanceIds = CreateIdList(instanceID), Force = force })).StoppingInstances);
        }

        public List<EC2InstanceStateChangeConstruct> TerminateInstance(string instanceID)
        {
            return ConvertStateChanges(Call(() => client.TerminateInstances(new TerminateInstancesRequest { InstanceIds = CreateIdList(instanceID) })).TerminatingInstances);
        }

        public void RebootInstance(string instanceID)
        {
            // The response carries no state changes, so nothing is returned.
            Call(() => client.RebootInstances(new RebootInstancesRequest { InstanceIds = CreateIdList(instanceID) }));
        }

        public List<EC2RunningInstanceConstruct> GetRunningInstances(string instanceIDs)
        {
            // Instances of every reservation are merged into one list, and each carries the fields
            // of its own reservation.
            var reservations = Call(() => client.DescribeInstances(new DescribeInstancesRequest { InstanceIds = CreateIdList(instanceIDs) })).Reservations;
            List<EC2RunningInstanceConstruct> instances = new List<EC2RunningInstanceConstruct>();
            if (reservations != null)
            {
                foreach (Reservation reservation in reservations)
                {
                    instances.AddRange(ConvertInstances(reservation));
                }
            }
            return instances;
        }

        /// <summary>
        /// Creates the key pair and writes its private key to filePath, replacing the file.
        /// </summary>
        public void CreateKeyPair(string keyPairName, string filePath)
        {
            // The key material arrives only in this response; the file is written after the call
            // succeeds.
            var response = Call(() => client.CreateKeyPair(new CreateKeyPairRequest { KeyName = keyPairName }));
            // A failed create throws inside Call before this line, so an existing file at filePath
            // is left as it was.
            File.WriteAllText(filePath, response.KeyPair.KeyMaterial);
        }

        public void DeleteKeyPair(string keyPairName)
        {
            Call(() => client.DeleteKeyPair(new DeleteKeyPairRequest { KeyName = keyPairName }));
        }

        public List<string> GetKeyPairs()
        {
            // A request with no names lists every key pair the account can see; only the names are
            // kept.
            List<KeyPairInfo> keyPairs = Call(() => client.DescribeKeyPairs(new DescribeKeyPairsRequest())).KeyPairs;
            List<string> names = new List<string>();
            if (keyPairs != null)
            {
                foreach (KeyPairInfo k in keyPairs)
                {
                    names.Add(k.KeyName);
                }
            }
            return names;
        }

        public void CreateSecurityGroup(string groupName, string groupDescription)
        {
            // Both values go to the service as given; empty text is not converted to null here.
            Call(() => client.CreateSecurityGroup(new CreateSecurityGroupRequest { GroupName = groupName, Description = groupDescription }));
        }

        public void DeleteSecurityGroup(string groupName)
        {
            Call(() => client.DeleteSecurityGroup(new DeleteSecurityGroupRequest { GroupName = groupName }));
        }

        public List<EC2SecurityGroupConstruct> ListSecurityGroups(string groupName)
        {
            // An empty groupName gives a null name list, so all visible groups are returned.
            var groups = Call(() => client.DescribeSecurityGroups(new DescribeSecurityGroupsRequest { GroupNames = CreateIdList(groupName) })).SecurityGroups;
            List<EC2SecurityGroupConstruct> result = new List<EC2SecurityGroupConstruct>();
            if (groups != null)
            {
                foreach (SecurityGroup g in groups)
                {
                    result.Add(new EC2SecurityGroupConstruct
                    {
                        GroupName = g.GroupName,
                        GroupDescription = g.Description,
                        IpPermission = JoinItems(g.IpPermissions, FormatRule, "; "),
                        OwnerId = g.OwnerId
                    });
                }
            }
            return result;
        }

        public void AuthorizeSecurityGroup(EC2AuthorizeSecurityGroupConstruct request)
        {
            // Authorize and revoke build the same permission list from the construct, so a rule
            // can be revoked with the values used to add it.
            Call(() => client.AuthorizeSecurityGroupIngress(new AuthorizeSecurityGroupIngressRequest { GroupName = request.GroupName, IpPermissions = CreatePermissions(request) }));
        }

        public void RevokeSecurityGroup(EC2AuthorizeSecurityGroupConstruct request)
        {
            Call(() => client.RevokeSecurityGroupIngress(new RevokeSecurityGroupIngressRequest { GroupName = request.GroupName, IpPermissions = CreatePermissions(request) }));
        }

        public EC2VolumeConstruct CreateVolume(string zone, int volumeSize, string snapshotID)
        {
            // An empty snapshot ID is left out, so the volume is created empty and not from a
            // snapshot.
            var request = new CreateVolumeRequest { AvailabilityZone = zone, SnapshotId = ConvertEmptyToNull(snapshotID) };
            // A size of zero or less is not sent, which leaves Size unset on the request.
            if (volumeSize > 0)
            {
                request.Size = volumeSize;
            }
            return ConvertVolume(Call(() => client.CreateVolume(request)).Volume);
        }

        public void AttachVolume(string volumeId, string instanceId, string device)
        {
            Call(() => client.AttachVolume(new AttachVolumeRequest { VolumeId = volumeId, InstanceId = instanceId, Device = device }));
        }

        public void DetachVolume(string volumeId, string instanceId, string device, bool force)
        {
            // Empty instance or device values are left out, so only the volume ID is required for
            // a detach.
            Call(() => client.DetachVolume(new DetachVolumeRequest { VolumeId = volumeId, InstanceId = ConvertEmptyToNull(instanceId), Device = ConvertEmptyToNull(device), Force = force }));
        }

        public List<EC2VolumeConstruct> ListVolumes(string volumeIds)
        {
            // Each volume is flattened by ConvertVolume, the same conversion CreateVolume uses for
            // its single result.
            List<Volume> volumes = Call(() => client.DescribeVolumes(new DescribeVolumesRequest { VolumeIds = CreateIdList(volumeIds) })).Volumes;
            List<EC2VolumeConstruct> result = new List<EC2VolumeConstruct>();
            if (volumes != null)
            {
                foreach (Volume v in volumes)
                {
                    result.Add(ConvertVolume(v));
                }
            }
            return result;
        }

        public void DeleteVolume(string volumeId)
        {
            Call(() => client.DeleteVolume(new DeleteVolumeRequest { VolumeId = volumeId }));
        }

        public EC2SnapshotConstruct CreateSnapshot(string volumeId, string description)
        {
            // An empty description is left out of the request rather than sent as "".
            return ConvertSnapshot(Call(() => client.CreateSnapshot(new CreateSnapshotRequest { VolumeId = volumeId, Description = ConvertEmptyToNull(description) })).Snapshot);
        }

        public List<EC2SnapshotConstruct> ListSnapshots(string snapshotIds, string owner, string restorableBy)
        {
            // Three independent filters, each split by CreateIdList; all three empty means no
            // filter is set.
            var request = new DescribeSnapshotsRequest { SnapshotIds = CreateIdList(snapshotIds), OwnerIds = CreateIdList(owner), RestorableByUserIds = CreateIdList(restorableBy) };
            List<Snapshot> snapshots = Call(() => client.DescribeSnapshots(request)).Snapshots;
            List<EC2SnapshotConstruct> result = new List<EC2SnapshotConstruct>();
            if (snapshots != null)
            {
                foreach (Snapshot s in snapshots)
                {
                    result.Add(ConvertSnapshot(s));
                }
            }
            return result;
        }

        public void DeleteSnapshot(string snapshotId)
        {
            Call(() => client.DeleteSnapshot(new DeleteSnapshotRequest { SnapshotId = snapshotId }));
        }

        public string AllocateAddress()
        {
            // Returns only the public IP, which is also the value the associate, disassociate and
            // release methods take.
            return Call(() => client.AllocateAddress(new AllocateAddressRequest())).PublicIp;
        }

        public void AssociateAddress(string publicIP, string instanceID)
        {
            Call(() => client.AssociateAddress(new AssociateAddressRequest { PublicIp = publicIP, InstanceId = instanceID }));
        }

        public void DisassociateAddress(string publicIP)
        {
            Call(() => client.DisassociateAddress(new DisassociateAddressRequest { PublicIp = publicIP }));
        }

        public void ReleaseAddress(string publicIP)
        {
            Call(() => client.ReleaseAddress(new ReleaseAddressRequest { PublicIp = publicIP }));
        }

        public List<EC2AddressConstruct> ListAddresses(string publicIP)
        {
            // An empty publicIP lists every address; each result keeps only the IP and its
            // instance.
            var addresses = Call(() => client.DescribeAddresses(new DescribeAddressesRequest { PublicIps = CreateIdList(publicIP) })).Addresses;
            List<EC2AddressConstruct> result = new List<EC2AddressConstruct>();
            if (addresses != null)
            {
                foreach (Address a in addresses)
                {
                    result.Add(new EC2AddressConstruct { InstanceId = a.InstanceId, PublicIp = a.PublicIp });
                }
            }
            return result;
        }

        /// <summary>
        /// A CIDR rule with its protocol and ports, or else a rule for all traffic from a source group.
        /// </summary>
        private static List<IpPermission> CreatePermissions(EC2AuthorizeSecurityGroupConstruct request)
        {
            // A non-empty CIDR selects the address-range form; every other field of the construct
            // is then ignored except protocol, ports and group name.
            if (!string.IsNullOrEmpty(request.CidrIp))
            {
                return new List<IpPermission> { new IpPermission
                {
                    // Protocol and the port range are copied as given; the casts convert the
                    // construct's port values to int.
                    IpProtocol = request.IpProtocol,
                    FromPort = (int)request.FromPort,
                    ToPort = (int)request.ToPort,
                    Ipv4Ranges = new List<IpRange> { new IpRange { CidrIp = request.CidrIp } }
                } };
            }
            return new List<IpPermission> { new IpPermission
            {
                // "-1" means all protocols, so the group rule opens all traffic from the source
                // group without ports.
                IpProtocol = "-1",
                UserIdGroupPairs = new List<UserIdGroupPair> { new UserIdGroupPair { GroupName = request.SourceSecurityGroupName, UserId = ConvertEmptyToNull(request.SourceSecurityGroupOwnerId) } }
            } };
        }

        private static string FormatRule(IpPermission p)
        {
            List<string> sources = new List<string>();
            if (p.Ipv4Ranges != null)
            {
                foreach (IpRange r in p.Ipv4Ranges)
                {
                    sources.Add(r.CidrIp);
                }
            }
            if (p.UserIdGroupPairs != null)
            {
                foreach (UserIdGroupPair g in p.UserIdGroupPairs)
                {
                    // A group source is written as user/group, falling back to the group ID when
                    // no name is present; a null UserId yields "/web".
                    sources.Add(g.UserId + "/" + (g.GroupName != null ? g.GroupName : g.GroupId));
                }
            }
            return string.Format("{0} {1}-{2} ", p.IpProtocol, p.FromPort, p.ToPort) + string.Join(",", sources);
        }

        private static IEnumerable<EC2RunningInstanceConstruct> ConvertInstances(Reservation reservation)
        {
            // A reservation without an instance list converts to an empty sequence.
            List<Instance> instances = reservation.Instances;
            List<EC2RunningInstanceConstruct> result = new List<EC2RunningInstanceConstruct>();
            if (instances != null)
            {
                foreach (Instance i in instances)
                {
                    result.Add(new EC2RunningInstanceConstruct
                    {
                        AmiLaunchIndex = i.AmiLaunchIndex.HasValue ? i.AmiLaunchIndex.Value.ToString() : null,
                        Architecture = i.Architecture != null ? i.Architecture.Value : null,
                        GroupName = JoinItems(i.SecurityGroups, g => g.GroupName),
                        ImageId = i.ImageId,
                        InstanceId = i.InstanceId,
                        InstanceLifecycle = i.InstanceLifecycle != null ? i.InstanceLifecycle.Value : null,
                        InstanceState = i.State != null && i.State.Name != null ? i.State.Name.Value : null,
                        InstanceType = i.InstanceType != null ? i.InstanceType.Value : null,
                        IpAddress = i.PublicIpAddress,
                        KernelId = i.KernelId,
                        KeyName = i.KeyName,
                        LaunchTime = FormatTime(i.LaunchTime),
                        Monitoring = i.Monitoring != null && i.Monitoring.State != null ? i.Monitoring.State.Value : null,
                        OwnerId = reservation.OwnerId,
                        Placement = i.Placement != null ? i.Placement.AvailabilityZone : null,
                        Platform = i.Platform != null ? i.Platform.Value : null,
                        PrivateDnsName = i.PrivateDnsName,
                        PrivateIpAddress = i.PrivateIpAddress,
                        ProductCode = JoinItems(i.ProductCodes, c => c.ProductCodeId),
                        PublicDnsName = i.PublicDnsName,
                        RamdiskId = i.RamdiskId,
                        RequesterId = reservation.RequesterId,
                        ReservationId = reservation.ReservationId,
                        RootDeviceName = i.RootDeviceName,
                        RootDeviceType = i.RootDeviceType != null ? i.RootDeviceType.Value : null,
                        SpotInstanceRequestId = i.SpotInstanceRequestId,
                        StateReason = i.StateReason != null ? i.StateReason.Message : null,
                        StateTransitionReason = i.StateTransitionReason,
                        SubnetId = i.SubnetId,
                        VpcId = i.VpcId
                    });
                }
            }
            return result;
        }

        private static List<EC2InstanceStateChangeConstruct> ConvertStateChanges(List<InstanceStateChange> changes)
        {
            List<EC2InstanceStateChangeConstruct> result = new List<EC2InstanceStateChangeConstruct>();
            if (changes != null)
            {
                foreach (InstanceStateChange c in changes)
                {
                    result.Add(new EC2InstanceStateChangeConstruct
                    {
                        InstanceId = c.InstanceId,
                        CurrentState = c.CurrentState != null && c.CurrentState.Name != null ? c.CurrentState.Name.Value : null,
                        PreviousState = c.PreviousState != null && c.PreviousState.Name != null ? c.PreviousState.Name.Value : null
                    });
                }
            }
            return result;
        }

        private static EC2VolumeConstruct ConvertVolume(Volume v)
        {
            return new EC2VolumeConstruct
            {
                Attachment = JoinItems(v.Attachments, a => string.Format("{0} {1} {2}", a.InstanceId, a.Device, a.State != null ? a.State.Value : null)),
                AvailabilityZone = v.AvailabilityZone,
                CreateTime = FormatTime(v.CreateTime),
                Size = v.Size.HasValue ? v.Size.Value.ToString() : null,
                SnapshotId = v.SnapshotId,
                Status = v.State != null ? v.State.Value : null,
                VolumeId = v.VolumeId
            };
        }

        private static EC2SnapshotConstruct ConvertSnapshot(Snapshot s)
        {
            return new EC2SnapshotConstruct
            {
                Description = s.Description,
                OwnerAlias = s.OwnerAlias,
                OwnerId = s.OwnerId,
                Progress = s.Progress,
                SnapshotId = s.SnapshotId,
                StartTime = FormatTime(s.StartTime),
                Status = s.State != null ? s.State.Value : null,
                VolumeId = s.VolumeId,
                VolumeSize = s.VolumeSize.HasValue ? s.VolumeSize.Value.ToString() : null
            };
        }

        private static List<string> CreateIdList(string ids)
        {
            List<string> list = new List<string>();
            // Null is treated as empty. " a, ,b " splits into "a" and "b", because blank parts are
            // dropped after trimming.
            foreach (string id in (ids != null ? ids : string.Empty).Split(','))
            {
                string trimmed = id.Trim();
                if (trimmed.Length > 0)
                {
                    list.Add(trimmed);
                }
            }
            // An input with no IDs gives null rather than an empty list, so callers leave that
            // request filter unset.
            return list.Count > 0 ? list : null;
        }

        private static string ConvertEmptyToNull(string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static string JoinItems<T>(List<T> items, Func<T, string> text, string separator = ", ")
        {
            if (items == null)
            {
                // A missing list gives an empty string, the same result as an empty list.
                return string.Empty;
            }
            List<string> texts = new List<string>();
            foreach (T item in items)
            {
                texts.Add(text(item));
            }
            return string.Join(separator, texts);
        }

        private static string FormatTime(DateTime? time)
        {
            if (time.HasValue)
            {
                // The "u" format gives "yyyy-MM-dd HH:mm:ssZ" after conversion to universal time.
                return time.Value.ToUniversalTime().ToString("u");
            }
            return null;
        }

        private static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (AmazonEC2Exception ex)
            {
                // Dots are removed so the code can form part of an enum member name; a null code
                // becomes the bare prefix "AmazonEC2".
                string code = ex.ErrorCode != null ? ex.ErrorCode.Replace(".", string.Empty) : null;
                AmazonError error;
                // Matching ignores case. For example, "InvalidInstanceID.NotFound" is renamed only
                // if AmazonError has a member named AmazonEC2InvalidInstanceIDNotFound.
                if (Enum.TryParse("AmazonEC2" + code, true, out error))
                {
                    ex.ErrorCode = error.ToString();
                }
                // Bare throw rethrows the same exception, with its stack trace and any renamed
                // code.
                throw;
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BelveNex.Plugins.Amazon.Tests
{
    [Collection("emulator")]
    public class EC2Tests
    {
        private readonly Emulator emulator;

        public EC2Tests(Emulator emulator)
        {
            this.emulator = emulator;
        }

        private TaskResult Run(string steps) => emulator.Run("AMEC2", steps);

        private static string Step(string activity, string settings = "") => $"<AMEC2 ACTIVITY='{activity}' SESSION='s' {settings}/>";

        private static string Launch(string settings = "") =>
            Step("launch_instance", "IMAGEIDPARAMETER='ami-12c6146b' INSTANCETYPEPARAMETER='t2.micro' DATASET='launched' " + settings);

        private static string Volume(string name = "volume") => Step("create_volume", $"AVAILABILITYZONE='us-east-1a' VOLUMESIZE='5' DATASET='{name}'");

        private static readonly string Snapshot = Volume() + Step("create_snapshot", "VOLUMEID='%volume.VolumeID%' DESCRIPTION='nightly' DATASET='snapshot'");

        private static string Cell(TaskResult result, string dataset, string column, int row = 0) =>
            Column(result, dataset, column)[row];

        private static string[] Column(TaskResult result, string dataset, string column)
        {
            var data = result.Runner.Datasets[dataset];
            int index = Array.FindIndex(data.Columns, c => c.Equals(column, StringComparison.OrdinalIgnoreCase));
            return data.Rows.Select(r => r[index]?.ToString()).ToArray();
        }

        private static string Row(TaskResult result, string dataset, string value) =>
            string.Join("|", result.Runner.Datasets[dataset].Rows.Single(r => r.Contains(value)));

        private static void Fails(TaskResult result, string code, string text)
        {
            Assert.Equal(1, result.ExitCode);
            string last = result.Output.Split('\n').Last(l => l.Length > 0);
            Assert.Contains($"[{code}]", last);
            Assert.Contains(text, last);
        }

        /// <summary>A key file's path in a new temporary folder.</summary>
        private static string KeyFile(string name) =>
            Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ec2-tests-" + Guid.NewGuid().ToString("N"))).FullName, name + ".pem");

        private static string CreateKey(string name, string file, string overwrite = "false") =>
            Step("create_key_pair", $"KEYPAIRNAME='{name}' FILEPATH='{file}' ISOVERWRITE='{overwrite}'");

        [Fact]
        public void CreateSessionIsUsedByLaterSteps()
        {
            Run(Step("allocate_address", "RESULTVARIABLE='ip'")).Succeeded();
        }

        [Fact]
        public void EndSessionForgetsTheConnection()
        {
            var result = Run(Step("end_session") + Step("allocate_address", "RESULTVARIABLE='ip'"));
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("no session named 's'", result.Output);
        }

        [Fact]
        public void ListImagesDescribesTheImage()
        {
            var result = Run(Step("list_images", "IMAGEID='ami-12c6146b' DATASET='images'")).Succeeded();
            Assert.StartsWith("Windows_Server-2008-R2", Cell(result, "images", "Name"));
            Assert.Equal("public", Cell(result, "images", "Visibility"));
        }

        [Fact]
        public void LaunchInstanceStartsTheCountInTheZoneWithUserData()
        {
            var result = Run(Launch("NUMBERINSTANCE='2' AVAILABILITYZONE='us-east-1b' USERDATA='echo hi' KEYPAIRNAME='any'")).Succeeded();
            Assert.Equal(new[] { "us-east-1b", "us-east-1b" }, Column(result, "launched", "Placement"));
            Assert.Equal("any", Cell(result, "launched", "KeyName", 1));
        }

        [Fact]
        public void LaunchWithNoZonePreferenceLetsTheServicePick()
        {
            var result = Run(Launch("AVAILABILITYZONE='no preference'")).Succeeded();
            Assert.StartsWith("us-east-1", Cell(result, "launched", "Placement"));
        }

        [Fact]
        public void StopInstanceStopsIt()
        {
            var result = Run(Launch() + Step("stop_instance", "INSTANCEID='%launched.InstanceID%' ISFORCE='true' DATASET='stopped'")).Succeeded();
            Assert.Equal("stopping", Cell(result, "stopped", "CurrentState"));
            Assert.Equal(Cell(result, "launched", "InstanceID"), Cell(result, "stopped", "InstanceID"));
        }

        [Fact]
        public void StartInstanceStartsAStoppedOne()
        {
            var result = Run(Launch() + Step("stop_instance", "INSTANCEID='%launched.InstanceID%'")
                + Step("start_instance", "INSTANCEID='%launched.InstanceID%' DATASET='started'")).Succeeded();
            Assert.Equal("stopped", Cell(result, "started", "PreviousState"));
            Assert.Equal("pending", Cell(result, "started", "CurrentState"));
        }

        [Fact]
        public void TerminateInstanceEndsIt()
        {
            var result = Run(Launch() + Step("terminate_instance", "INSTANCEID='%launched.InstanceID%' DATASET='ended'")).Succeeded();
            Assert.Equal("shutting-down", Cell(result, "ended", "CurrentState"));
        }

        [Fact]
        public void RebootInstanceReachesTheInstance()
        {
            Run(Launch() + Step("reboot_instance", "INSTANCEID='%launched.InstanceID%'")).Succeeded();
            Fails(Run(Step("reboot_instance", "INSTANCEID='i-0123456789abcdef0'")), "AmazonEC2InvalidInstanceIDNotFound", "'i-0123456789abcdef0'");
        }

        [Fact]
        public void StartingAnUnknownInstanceNamesIt()
        {
            Fails(Run(Step("start_instance", "INSTANCEID='i-0fedcba9876543210'")), "AmazonEC2InvalidInstanceIDNotFound", "The instance 'i-0fedcba9876543210' was not found.");
        }

        [Fact]
        public void ListRunningInstancesShowsTheLaunchedOne()
        {
            var result = Run(Launch() + Step("list_running_instances", "DATASET='running'")).Succeeded();
            Assert.Contains("|running|", Row(result, "running", Cell(result, "launched", "InstanceID")));
        }

        [Fact]
        public void CreateKeyPairWritesThePrivateKey()
        {
            string file = KeyFile("written");
            Run(CreateKey("written", file)).Succeeded();
            Assert.StartsWith("-----BEGIN RSA PRIVATE KEY-----", File.ReadAllText(file));
        }

        [Fact]
        public void CreateKeyPairRefusesAnExistingFileUnlessOverwriting()
        {
            string file = KeyFile("kept");
            File.WriteAllText(file, "old");
            Fails(Run(CreateKey("kept", file)), "FileAlreadyExist", file);
            Assert.Equal("old", File.ReadAllText(file));
            Run(CreateKey("kept", file, "true")).Succeeded();
            Assert.StartsWith("-----BEGIN", File.ReadAllText(file));
        }

        [Fact]
        public void ADuplicateKeyPairIsNamed()
        {
            string file = KeyFile("twice");
            var result = Run(CreateKey("twice", file) + CreateKey("twice", file, "true"));
            Fails(result, "AmazonEC2InvalidKeyPairDuplicate", "The key pair 'twice' already exists.");
        }

        [Fact]
        public void ListKeyPairsNamesThem()
        {
            string file = KeyFile("listed");
            var result = Run(CreateKey("listed", file) + Step("list_key_pairs", "DATASET='keys'")).Succeeded();
            Assert.Contains("listed", Column(result, "keys", "KeyPairName"));
        }

        [Fact]
        public void DeleteKeyPairRemovesIt()
        {
            string file = KeyFile("deleted");
            var listed = Run(Step("list_key_pairs", "DATASET='keys'")).Succeeded();
            string others = string.Concat(listed.Runner.Datasets["keys"].Rows.Select(r => Step("delete_key_pair", $"KEYPAIRNAME='{r[0]}'")));
            var result = Run(others + CreateKey("deleted", file) + Step("delete_key_pair", "KEYPAIRNAME='deleted'") + Step("list_key_pairs", "DATASET='keys'")).Succeeded();
            Assert.Empty(result.Runner.Datasets["keys"].Rows);
        }

        private static string Group(string name) => Step("create_security_group", $"GROUPNAME='{name}' GROUPDESCRIPTION='about {name}'");

        private static string Rule(string activity, string group) =>
            Step(activity, $"SECURITYGROUP='{group}' CIDRIPPERMISSION='true' CIDRIP='10.0.0.0/8' FROMPORT='22' TOPORT='23' IPPROTOCOLTYPE='tcp'");

        private static string Groups(string name) => Step("list_security_groups", $"GROUPNAME='{name}' DATASET='groups'");

        [Fact]
        public void CreateSecurityGroupKeepsItsDescription()
        {
            Run(Group("created")).Succeeded();
            var groups = Run(Groups("created")).Succeeded();
            Assert.Equal("about created", Cell(groups, "groups", "GroupDescription"));
        }

        [Fact]
        public void AuthorizeSecurityGroupAddsCidrAndGroupRules()
        {
            var result = Run(Group("opened") + Group("source") + Rule("authorize_security_group", "opened")
                + Step("authorize_security_group", "SECURITYGROUP='opened' SOURCESECURITYGROUP='source' SOURCEOWNERID='123456789012'") + Groups("opened")).Succeeded();
            string rules = Cell(result, "groups", "IPPermission");
            Assert.Contains("tcp 22-23 10.0.0.0/8", rules);
            Assert.Contains("-1 - 123456789012/sg-", rules);
        }

        [Fact]
        public void RevokeSecurityGroupRemovesTheRule()
        {
            var result = Run(Group("closed") + Rule("authorize_security_group", "closed") + Rule("revoke_security_group", "closed") + Groups("closed")).Succeeded();
            Assert.Equal("", Cell(result, "groups", "IPPermission"));
        }

        [Fact]
        public void ListSecurityGroupsShowsAllWithoutAName()
        {
            var result = Run(Group("everyone") + Step("list_security_groups", "DATASET='groups'")).Succeeded();
            Assert.Contains("|about everyone||123456789012", Row(result, "groups", "everyone"));
        }

        [Fact]
        public void DeleteSecurityGroupRemovesIt()
        {
            var result = Run(Group("dropped") + Step("delete_security_group", "GROUPNAME='dropped'") + Groups("dropped"));
            Fails(result, "AmazonEC2InvalidGroupNotFound", "The security group 'dropped' was not found.");
        }

        [Fact]
        public void CreateVolumeGivesAnAvailableVolume()
        {
            var result = Run(Volume()).Succeeded();
            Assert.Equal(new[] { "", "us-east-1a", "5", "available" }, new[] { "Attachment", "AvailabilityZone", "Size", "Status" }.Select(c => Cell(result, "volume", c)));
        }

        [Fact]
        public void AttachVolumeLinksItToTheInstance()
        {
            var result = Run(Launch() + Volume() + Step("attach_volume", "VOLUMEID='%volume.VolumeID%' INSTANCEID='%launched.InstanceID%' DEVICE='/dev/sdf'")
                + Step("list_volumes", "DATASET='volumes'")).Succeeded();
            Assert.StartsWith(Cell(result, "launched", "InstanceID") + " /dev/sdf attached|", Row(result, "volumes", Cell(result, "volume", "VolumeID")));
        }

        [Fact]
        public void DetachVolumeFreesIt()
        {
            var attached = Run(Launch() + Volume() + Step("attach_volume", "VOLUMEID='%volume.VolumeID%' INSTANCEID='%launched.InstanceID%' DEVICE='/dev/sdg'")).Succeeded();
            string volume = Cell(attached, "volume", "VolumeID");
            var result = Run(Step("detach_volume", $"VOLUMEID='{volume}' INSTANCEID='{Cell(attached, "launched", "InstanceID")}'")
                + Step("list_volumes", $"VOLUMEID='{volume}' DATASET='volumes'")).Succeeded();
            Assert.Equal("available", Cell(result, "volumes", "Status"));
        }

        [Fact]
        public void ListVolumesKeepsTheIdFilter()
        {
            string volume = Cell(Run(Volume()).Succeeded(), "volume", "VolumeID");
            var result = Run(Step("list_volumes", $"VOLUMEID='{volume}' DATASET='volumes'")).Succeeded();
            Assert.Equal(new[] { volume }, Column(result, "volumes", "VolumeId"));
        }

        [Fact]
        public void DeleteVolumeRemovesIt()
        {
            var result = Run(Volume() + Step("delete_volume", "VOLUMEID='%volume.VolumeID%'") + Step("delete_volume", "VOLUMEID='%volume.VolumeID%'"));
            Fails(result, "AmazonEC2InvalidVolumeNotFound", $"The volume '{Cell(result, "volume", "VolumeID")}' was not found.");
        }

        [Fact]
        public void AnUnknownVolumeIsNamedWhereTheStepKeepsVolumeIds()
        {
            Fails(Run(Step("create_snapshot", "VOLUMEID='vol-0123456789abcdef0'")), "AmazonEC2InvalidVolumeNotFound", "The volume 'vol-0123456789abcdef0' was not found.");
        }

        [Fact]
        public void CreateSnapshotCopiesTheVolume()
        {
            var result = Run(Snapshot).Succeeded();
            Assert.Equal(Cell(result, "volume", "VolumeID"), Cell(result, "snapshot", "VolumeID"));
            Assert.Equal("nightly", Cell(result, "snapshot", "Description"));
            Assert.Equal("5", Cell(result, "snapshot", "VolumeSize"));
        }

        [Fact]
        public void ListSnapShotsKeepsTheIdFilter()
        {
            string snapshot = Cell(Run(Snapshot).Succeeded(), "snapshot", "SnapshotID");
            var result = Run(Step("list_snap_shots", $"SNAPSHOTID='{snapshot}' DATASET='snapshots'")).Succeeded();
            Assert.Equal(new[] { "nightly" }, Column(result, "snapshots", "Description"));
        }

        [Fact]
        public void DeleteSnapshotRemovesIt()
        {
            var result = Run(Snapshot + Step("delete_snapshot", "SNAPSHOTID='%snapshot.SnapshotID%'") + Step("delete_snapshot", "SNAPSHOTID='%snapshot.SnapshotID%'"));
            Fails(result, "AmazonEC2InvalidSnapShotNotFound", Cell(result, "snapshot", "SnapshotID"));
        }

        private static readonly string Allocate = Step("allocate_address", "RESULTVARIABLE='ip'");

        private static readonly string Associate = Launch() + Allocate + Step("associate_address", "PUBLICIP='%ip%' INSTANCEID='%launched.InstanceID%'");

        private static readonly string Addresses = Step("list_addresses", "DATASET='addresses'");

        [Fact]
        public void AllocateAddressSetsTheVariable()
        {
            var result = Run(Allocate).Succeeded();
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", result.Runner.Variables["ip"]);
        }

        [Fact]
        public void AllocateAddressWithoutAVariableRuns()
        {
            var result = Run(Step("allocate_address") + Addresses).Succeeded();
            Assert.NotEmpty(result.Runner.Datasets["addresses"].Rows);
        }

        [Fact]
        public void AssociateAddressLinksItToTheInstance()
        {
            var result = Run(Associate + Addresses).Succeeded();
            Assert.Equal(Cell(result, "launched", "InstanceID") + "|" + result.Runner.Variables["ip"], Row(result, "addresses", result.Runner.Variables["ip"]));
        }

        [Fact]
        public void DisassociateAddressKeepsTheAddress()
        {
            var result = Run(Associate + Step("disassociate_address", "PUBLICIP='%ip%'") + Addresses).Succeeded();
            Assert.Equal("|" + result.Runner.Variables["ip"], Row(result, "addresses", result.Runner.Variables["ip"]));
        }

        [Fact]
        public void ListAddressesKeepsTheAddressFilter()
        {
            string ip = Run(Allocate).Succeeded().Runner.Variables["ip"];
            var result = Run(Step("list_addresses", $"PUBLICIP='{ip}' DATASET='addresses'")).Succeeded();
            Assert.Equal(new[] { ip }, Column(result, "addresses", "PublicIP"));
        }

        [Fact]
        public void ReleaseAddressGivesItUp()
        {
            var result = Run(Allocate + Step("release_address", "PUBLICIP='%ip%'") + Addresses).Succeeded();
            Assert.DoesNotContain(result.Runner.Variables["ip"], Column(result, "addresses", "PublicIP"));
        }

        [Fact]
        public void AnUnknownAddressIsNamed()
        {
            var result = Run(Step("release_address", "PUBLICIP='198.51.100.7'"));
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("[AmazonEC2InvalidAddressNotFound] The address '198.51.100.7' was not found.", result.Output);
        }
    }
}

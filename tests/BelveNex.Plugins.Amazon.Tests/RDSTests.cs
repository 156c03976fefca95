using System.Linq;
using Xunit;

namespace BelveNex.Plugins.Amazon.Tests
{
    [Collection("emulator")]
    public class RDSTests
    {
        private readonly Emulator emulator;

        public RDSTests(Emulator emulator)
        {
            this.emulator = emulator;
        }

        private TaskResult Run(string steps) => emulator.Run("AMRDS", steps);

        private static string Step(string activity, string settings) => $"<AMRDS ACTIVITY='{activity}' SESSION='s' {settings}/>";

        private static string Instance(string id, string settings = "") => Step("create_instance",
            $"INSTANCEIDENTIFIER='{id}' INSTANCETYPE='db.t2.micro' ENGINE='' MASTERUSERNAME='admin' MASTERPASSWORD='secret123' {settings}");

        private static string Group(string name) => Step("create_security_group", $"GROUPNAME='{name}' GROUPDESCRIPTION='For tests'");

        private static string Cidr(string activity, string group) => Step(activity, $"GROUPNAME='{group}' CIDRIP='true' CIDRIPNAME='10.0.0.0/16'");

        private static string Groups(string name) => Step("list_security_groups", $"GROUPNAME='{name}' DATASET='groups'");

        private static object[] Row(TaskResult result, string dataset) => result.Runner.Datasets[dataset].Rows.Single();

        private static object Cell(TaskResult result, string dataset, string column) =>
            Row(result, dataset)[result.Runner.Datasets[dataset].Columns.ToList().IndexOf(column)];

        private static void Fails(TaskResult result, string code, string message)
        {
            Assert.Equal(1, result.ExitCode);
            Assert.Contains($"[{code}] {message}", result.Output);
        }

        [Fact]
        public void CreateSessionIsUsedByLaterSteps()
        {
            Run(Step("list_instances", "DATASET='all'")).Succeeded();
        }

        [Fact]
        public void EndSessionForgetsTheConnection()
        {
            var result = Run(Step("end_session", "") + Step("list_instances", "DATASET='all'"));
            Assert.Equal(1, result.ExitCode);
            Assert.Contains("no session named 's'", result.Output);
        }

        [Fact]
        public void CreateInstanceSendsTheSettingsAndDefaultsTheEngine()
        {
            var result = Run(Group("create-group") + "<AMVARIABLE NAME='id' VALUE='created-db'/>"
                + Instance("%id%", "SIZE='15' SECURITYGROUP='create-group' BACKUPPERIOD='4' DATABASENAME='shop' DATASET='db'")).Succeeded();
            Assert.Equal("created-db", Cell(result, "db", "DBInstanceIdentifier"));
            Assert.Equal("mysql", Cell(result, "db", "Engine"));
            Assert.Equal(15, Cell(result, "db", "AllocatedStorage"));
            Assert.Equal(4, Cell(result, "db", "BackupRetentionPeriod"));
            Assert.Equal("create-group", Cell(result, "db", "DBSecurityGroup"));
            Assert.Equal("shop", Cell(result, "db", "DBName"));
        }

        [Fact]
        public void ListInstancesKeepsTheIdentifier()
        {
            var result = Run(Instance("listed-db") + Instance("other-db")
                + Step("list_instances", "INSTANCEIDENTIFIER='listed-db' RECORDS='20' DATASET='found'")).Succeeded();
            Assert.Equal("listed-db", Cell(result, "found", "DBInstanceIdentifier"));
        }

        [Fact]
        public void ModifyInstanceChangesOnlyWhatIsFilledIn()
        {
            var result = Run(Instance("modified-db", "SIZE='10'")
                + Step("modify_instance", "INSTANCEIDENTIFIER='modified-db' SIZE='30' BACKUPWINDOW='02:00-02:30' ISAPPLY='true'")
                + Step("list_instances", "INSTANCEIDENTIFIER='modified-db' DATASET='after'")).Succeeded();
            Assert.Equal(30, Cell(result, "after", "AllocatedStorage"));
            Assert.Equal("02:00-02:30", Cell(result, "after", "PreferredBackupWindow"));
            Assert.Equal("db.t2.micro", Cell(result, "after", "DBInstanceClass"));
        }

        [Fact]
        public void RebootInstanceReturnsTheInstance()
        {
            var result = Run(Instance("rebooted-db") + Step("reboot_instance", "INSTANCEIDENTIFIER='rebooted-db' DATASET='rebooted'")).Succeeded();
            Assert.Equal("rebooted-db", Cell(result, "rebooted", "DBInstanceIdentifier"));
            Assert.Equal("available", Cell(result, "rebooted", "DBInstanceStatus"));
        }

        [Fact]
        public void DeleteInstanceTakesTheFinalSnapshotOnlyWhenNotSkipped()
        {
            var result = Run(Instance("kept-db") + Instance("skipped-db")
                + Step("delete_instance", "INSTANCEIDENTIFIER='kept-db' FINALSNAPSHOT='kept-final' DATASET='deleted'")
                + Step("delete_instance", "INSTANCEIDENTIFIER='skipped-db' ISSKIPFINALSNAPSHOT='true' FINALSNAPSHOT='skipped-final'")
                + Step("list_snap_shots", "SNAPSHOTIDENTIFIER='kept-final' DATASET='final'")).Succeeded();
            Assert.Equal("deleting", Cell(result, "deleted", "DBInstanceStatus"));
            Assert.Equal("kept-db", Cell(result, "final", "DBInstanceIdentifier"));
            Fails(Run(Step("list_snap_shots", "SNAPSHOTIDENTIFIER='skipped-final' DATASET='none'")),
                "DBSnapshotNotFound", "The DB snapshot 'skipped-final' was not found.");
        }

        [Fact]
        public void DeleteInstanceNamesAFinalSnapshotThatExists()
        {
            var result = Run(Instance("twice-db") + Step("create_snap_shot", "INSTANCEIDENTIFIER='twice-db' SNAPSHOTIDENTIFIER='twice-snap'")
                + Step("delete_instance", "INSTANCEIDENTIFIER='twice-db' FINALSNAPSHOT='twice-snap'"));
            Fails(result, "DBSnapshotAlreadyExists", "The DB snapshot 'twice-snap' already exists.");
        }

        [Fact]
        public void CreateSnapShotReturnsTheSnapshot()
        {
            var result = Run(Instance("snapped-db", "SIZE='12'")
                + Step("create_snap_shot", "INSTANCEIDENTIFIER='snapped-db' SNAPSHOTIDENTIFIER='snapped-one' DATASET='snap'")).Succeeded();
            Assert.Equal("snapped-one", Cell(result, "snap", "DBSnapshotIdentifier"));
            Assert.Equal(12, Cell(result, "snap", "AllocatedStorage"));
            Assert.Equal("available", Cell(result, "snap", "Status"));
        }

        [Fact]
        public void ListSnapShotsKeepsTheInstance()
        {
            var result = Run(Instance("listed-snap-db") + Step("create_snap_shot", "INSTANCEIDENTIFIER='listed-snap-db' SNAPSHOTIDENTIFIER='listed-snap'")
                + Step("list_snap_shots", "INSTANCEIDENTIFIER='listed-snap-db' DATASET='snaps'")).Succeeded();
            var ids = result.Runner.Datasets["snaps"].Rows.Select(r => r[3]).ToList();
            Assert.Contains("listed-snap", ids);
            Assert.All(result.Runner.Datasets["snaps"].Rows, r => Assert.Equal("listed-snap-db", r[2]));
        }

        [Fact]
        public void DeleteSnapShotRemovesIt()
        {
            var result = Run(Instance("unsnapped-db") + Step("create_snap_shot", "INSTANCEIDENTIFIER='unsnapped-db' SNAPSHOTIDENTIFIER='gone-snap'")
                + Step("delete_snap_shot", "SNAPSHOTIDENTIFIER='gone-snap' DATASET='deleted'")
                + Step("list_snap_shots", "SNAPSHOTIDENTIFIER='gone-snap' DATASET='none'"));
            Assert.Equal("gone-snap", Cell(result, "deleted", "DBSnapshotIdentifier"));
            Fails(result, "DBSnapshotNotFound", "The DB snapshot 'gone-snap' was not found.");
        }

        [Fact]
        public void CreateSecurityGroupReturnsTheGroup()
        {
            var result = Run(Step("create_security_group", "GROUPNAME='made-group' GROUPDESCRIPTION='Made here' DATASET='made'")).Succeeded();
            Assert.Equal(new object[] { "Made here", "made-group" }, Row(result, "made").Take(2));
        }

        [Fact]
        public void AuthorizeSecurityGroupAddsACidrOrAnEc2Group()
        {
            var result = Run(Group("open-group") + Cidr("authorize_security_group", "open-group")
                + Step("authorize_security_group", "GROUPNAME='open-group' CIDRIP='false' EC2SECURITYNAME='web' OWNERID='123456789012' DATASET='opened'")
                + Groups("open-group")).Succeeded();
            Assert.Equal("web", Cell(result, "opened", "EC2SecurityGroup"));
            Assert.Equal("10.0.0.0/16", Cell(result, "groups", "IPRange"));
        }

        [Fact]
        public void RevokeSecurityGroupRemovesTheRule()
        {
            var result = Run(Group("closed-group") + Cidr("authorize_security_group", "closed-group") + Cidr("revoke_security_group", "closed-group")
                + Groups("closed-group")).Succeeded();
            Assert.Equal("", Cell(result, "groups", "IPRange"));
        }

        [Fact]
        public void ListSecurityGroupsGivesEveryGroup()
        {
            var result = Run(Group("first-group") + Group("second-group") + Step("list_security_groups", "DATASET='all'")).Succeeded();
            var names = result.Runner.Datasets["all"].Rows.Select(r => r[1]).ToList();
            Assert.Contains("first-group", names);
            Assert.Contains("second-group", names);
        }

        [Fact]
        public void DeleteSecurityGroupRemovesIt()
        {
            var result = Run(Group("dropped-group") + Step("delete_security_group", "GROUPNAME='dropped-group'") + Groups("dropped-group"));
            Fails(result, "DBSecurityGroupNotFound", "The DB security group 'dropped-group' was not found.");
        }

        [Fact]
        public void InstanceErrorsNameTheInstance()
        {
            Fails(Run(Step("reboot_instance", "INSTANCEIDENTIFIER='missing-db'")), "DBInstanceNotFound", "The DB instance 'missing-db' was not found.");
            Fails(Run(Instance("twin-db") + Instance("twin-db")), "DBInstanceAlreadyExists", "The DB instance 'twin-db' already exists.");
        }

        [Fact]
        public void AnUnknownSecurityGroupIsNamed()
        {
            Fails(Run(Cidr("authorize_security_group", "no-such-group")), "DBSecurityGroupNotFound", "The DB security group 'no-such-group' was not found.");
        }

        [Fact]
        public void RevokingARuleThatIsNotThereGivesItsOwnMessage()
        {
            Fails(Run(Group("bare-group") + Cidr("revoke_security_group", "bare-group")),
                "DBSecurityGroupIngressNotFound", "The access rule was not found in DB security group 'bare-group'.");
        }

        [Fact]
        public void ASecurityGroupNameInUseGivesItsOwnMessage()
        {
            Fails(Run(Group("twin-group") + Group("twin-group")), "DBSecurityGroupAlreadyExists", "The DB security group 'twin-group' already exists.");
        }

        [Fact]
        public void ARuleTheGroupHoldsGivesItsOwnMessage()
        {
            Fails(Run(Group("held-group") + Cidr("authorize_security_group", "held-group") + Cidr("authorize_security_group", "held-group")),
                "DBSecurityGroupIngressAlreadyExists", "The access rule already exists in DB security group 'held-group'.");
        }
    }
}

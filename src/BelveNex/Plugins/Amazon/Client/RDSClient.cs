using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Amazon.RDS;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Constructs.RDS;

namespace BelveNex.Plugins.Amazon.Client
{
    /// <summary>
    /// Runs the RDS steps' calls over the Query API; empty parameters are left out. A service error is
    /// rethrown with its code set to the name of the AmazonError member that stands for it.
    /// </summary>
    public class RDSClient
    {
        private static readonly Dictionary<string, AmazonError> ErrorCodes = new Dictionary<string, AmazonError>(StringComparer.OrdinalIgnoreCase)
        {
            { "AuthorizationAlreadyExists", AmazonError.DBSecurityGroupIngressAlreadyExists },
            { "AuthorizationNotFound", AmazonError.DBSecurityGroupIngressNotFound }
        };

        private AmazonRDSClient client;

        public void ConnectToAmazon(RDSConfigConstruct config)
        {
            client = new AmazonRDSClient(config.AccessKeyID, config.SecretAccessKeyID, AmazonConnection.ConfigureQuery(new AmazonRDSConfig(), config));
        }

        public List<RDSSecurityGroupConstruct> AuthorizeDBSecurityGroup(string groupName, string cidrip, string ec2Group, string ec2OwnerID) =>
            Groups(Call("AuthorizeDBSecurityGroupIngress", Ingress(groupName, cidrip, ec2Group, ec2OwnerID)));

        public List<RDSSecurityGroupConstruct> RevokeDBSecurityGroup(string groupName, string cidrip, string ec2Group, string ec2OwnerID) =>
            Groups(Call("RevokeDBSecurityGroupIngress", Ingress(groupName, cidrip, ec2Group, ec2OwnerID)));

        public List<RDSSecurityGroupConstruct> CreateDBSecurityGroup(string name, string description) =>
            Groups(Call("CreateDBSecurityGroup", ("DBSecurityGroupName", name), ("DBSecurityGroupDescription", description)));

        public void DeleteDBSecurityGroup(string name) => Call("DeleteDBSecurityGroup", ("DBSecurityGroupName", name));

        public List<RDSSecurityGroupConstruct> ListDBSecurityGroups(string groupName, string marker, int maxRecords) =>
            Groups(Call("DescribeDBSecurityGroups", ("DBSecurityGroupName", groupName), ("Marker", marker), ("MaxRecords", Number(maxRecords))));

        public List<RDSDBInstanceConstruct> CreateDBInstance(RDSDBInstanceConstruct instance, string masterPassword) =>
            Instances(Call("CreateDBInstance", Settings(instance, masterPassword).Concat(new[]
            {
                ("Engine", instance.Engine?.ToLowerInvariant()),
                ("MasterUsername", instance.MasterUsername),
                ("AvailabilityZone", instance.AvailabilityZone),
                ("Port", Number(instance.EndPointPort)),
                ("DBName", instance.DBName)
            }).ToArray()));

        public List<RDSDBInstanceConstruct> ModifyDBInstance(RDSDBInstanceConstruct instance, string masterPassword, bool apply) =>
            Instances(Call("ModifyDBInstance", Settings(instance, masterPassword).Concat(new[] { ("ApplyImmediately", Bool(apply)) }).ToArray()));

        /// <summary>Deletes an instance; the final snapshot is named only when it is not skipped.</summary>
        public List<RDSDBInstanceConstruct> DeleteDBInstance(string instanceID, bool skipFinalSnapshot, string finalSnapshotID) =>
            Instances(Call("DeleteDBInstance", ("DBInstanceIdentifier", instanceID), ("SkipFinalSnapshot", Bool(skipFinalSnapshot)),
                ("FinalDBSnapshotIdentifier", skipFinalSnapshot ? null : finalSnapshotID)));

        public List<RDSDBInstanceConstruct> RebootDBInstance(string instanceID) =>
            Instances(Call("RebootDBInstance", ("DBInstanceIdentifier", instanceID)));

        public List<RDSDBInstanceConstruct> ListDBInstances(string instanceID, string marker, int maxRecords) =>
            Instances(Call("DescribeDBInstances", ("DBInstanceIdentifier", instanceID), ("Marker", marker), ("MaxRecords", Number(maxRecords))));

        public List<RDSDBSnapshotConstruct> CreateDBSnapshot(string snapshotID, string instanceID) =>
            Snapshots(Call("CreateDBSnapshot", ("DBSnapshotIdentifier", snapshotID), ("DBInstanceIdentifier", instanceID)));

        public List<RDSDBSnapshotConstruct> DeleteDBSnapshot(string snapshotID) =>
            Snapshots(Call("DeleteDBSnapshot", ("DBSnapshotIdentifier", snapshotID)));

        public List<RDSDBSnapshotConstruct> ListDBSnapshots(string snapshotID, string instanceID, string marker, int maxRecords) =>
            Snapshots(Call("DescribeDBSnapshots", ("DBSnapshotIdentifier", snapshotID), ("DBInstanceIdentifier", instanceID),
                ("Marker", marker), ("MaxRecords", Number(maxRecords))));

        private static (string, string)[] Ingress(string groupName, string cidrip, string ec2Group, string ec2OwnerID) => new[]
        {
            ("DBSecurityGroupName", groupName), ("CIDRIP", cidrip), ("EC2SecurityGroupName", ec2Group), ("EC2SecurityGroupOwnerId", ec2OwnerID)
        };

        /// <summary>The settings create and modify both send; the security groups are a comma-separated list.</summary>
        private static IEnumerable<(string, string)> Settings(RDSDBInstanceConstruct instance, string masterPassword)
        {
            yield return ("DBInstanceIdentifier", instance.DBInstanceIdentifier);
            yield return ("DBInstanceClass", instance.DBInstanceClass);
            yield return ("AllocatedStorage", Number(instance.AllocatedStorage));
            yield return ("MasterUserPassword", masterPassword);
            yield return ("DBParameterGroupName", instance.DBParameterGroup);
            yield return ("BackupRetentionPeriod", instance.BackupRetentionPeriod?.ToString());
            yield return ("PreferredBackupWindow", instance.PreferredBackupWindow);
            yield return ("PreferredMaintenanceWindow", instance.PreferredMaintenanceWindow);
            int n = 0;
            foreach (string group in (instance.DBSecurityGroup ?? "").Split(',').Select(g => g.Trim()).Where(g => g.Length > 0))
                yield return ("DBSecurityGroups.DBSecurityGroupName." + ++n, group);
        }

        private static string Number(int value) => value > 0 ? value.ToString() : null;

        private static string Bool(bool value) => value ? "true" : "false";

        private static List<RDSDBInstanceConstruct> Instances(XElement reply) =>
            reply.Descendants("DBInstance").Select(e => new RDSDBInstanceConstruct
            {
                AllocatedStorage = Int(e, "AllocatedStorage"),
                AvailabilityZone = Text(e, "AvailabilityZone"),
                BackupRetentionPeriod = Int(e, "BackupRetentionPeriod"),
                DBInstanceClass = Text(e, "DBInstanceClass"),
                DBInstanceIdentifier = Text(e, "DBInstanceIdentifier"),
                DBInstanceStatus = Text(e, "DBInstanceStatus"),
                DBName = Text(e, "DBName"),
                DBParameterGroup = Join(e, "DBParameterGroups", "DBParameterGroupName"),
                DBSecurityGroup = Join(e, "DBSecurityGroups", "DBSecurityGroupName"),
                EndPointAddress = Text(e.Element("Endpoint"), "Address"),
                EndPointPort = Int(e.Element("Endpoint"), "Port"),
                Engine = Text(e, "Engine"),
                InstanceCreateTime = Text(e, "InstanceCreateTime"),
                LatestRestorableTime = Text(e, "LatestRestorableTime"),
                MasterUsername = Text(e, "MasterUsername"),
                PreferredBackupWindow = Text(e, "PreferredBackupWindow"),
                PreferredMaintenanceWindow = Text(e, "PreferredMaintenanceWindow")
            }).ToList();

        private static List<RDSDBSnapshotConstruct> Snapshots(XElement reply) =>
            reply.Descendants("DBSnapshot").Select(e => new RDSDBSnapshotConstruct
            {
                AllocatedStorage = Int(e, "AllocatedStorage"),
                AvailabilityZone = Text(e, "AvailabilityZone"),
                DBInstanceIdentifier = Text(e, "DBInstanceIdentifier"),
                DBSnapshotIdentifier = Text(e, "DBSnapshotIdentifier"),
                Engine = Text(e, "Engine"),
                InstanceCreateTime = Text(e, "InstanceCreateTime"),
                MasterUsername = Text(e, "MasterUsername"),
                Port = Int(e, "Port"),
                SnapshotCreateTime = Text(e, "SnapshotCreateTime"),
                Status = Text(e, "Status")
            }).ToList();

        private static List<RDSSecurityGroupConstruct> Groups(XElement reply) =>
            reply.Descendants("DBSecurityGroup").Select(e => new RDSSecurityGroupConstruct
            {
                DBSecurityGroupDescription = Text(e, "DBSecurityGroupDescription"),
                DBSecurityGroupName = Text(e, "DBSecurityGroupName"),
                EC2SecurityGroup = Join(e, "EC2SecurityGroups", "EC2SecurityGroupName"),
                IPRange = Join(e, "IPRanges", "CIDRIP"),
                OwnerId = Text(e, "OwnerId")
            }).ToList();

        private static string Text(XElement parent, string name) => (string)parent?.Element(name);

        private static int Int(XElement parent, string name) => int.TryParse(Text(parent, name), out int value) ? value : 0;

        private static string Join(XElement parent, string list, string name) =>
            string.Join(", ", parent.Elements(list).Descendants(name).Select(v => v.Value));

        private XElement Call(string action, params (string Name, string Value)[] parameters)
            => AmazonConnection.Call(() => client.Invoke(action, parameters.Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Name, p => p.Value)), ErrorCodes);
    }
}

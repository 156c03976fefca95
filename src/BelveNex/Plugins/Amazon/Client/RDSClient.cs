/*
 * Turns the RDS steps' arguments into Query API parameter dictionaries, sends them through Call
 * and reads the XML reply back into lists of constructs. Each public method builds its own
 * dictionary; instance creation and modification share CreateInstanceParameters. Call then drops
 * null or empty values and runs the request through AmazonConnection.Call with the ErrorCodes map,
 * and a Parse method walks the reply for the matching elements. ConnectToAmazon must run first,
 * because every call goes through the client field it sets. Counts of zero or less and absent
 * options are left out rather than sent.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Keys match case-insensitively, so a reply code that differs only in case still maps;
        /// codes not listed here find no entry.
        /// </summary>
        private static readonly Dictionary<string, AmazonError> ErrorCodes = new Dictionary<string, AmazonError>(StringComparer.OrdinalIgnoreCase)
        {
            { "AuthorizationAlreadyExists", AmazonError.DBSecurityGroupIngressAlreadyExists },
            { "AuthorizationNotFound", AmazonError.DBSecurityGroupIngressNotFound }
        };

        /// <summary>
        /// Null until ConnectToAmazon runs. Call reads it only inside its deferred lambda, so any
        /// operation called before connecting fails on a null reference when that lambda runs.
        /// </summary>
        private AmazonRDSClient client;

        public void ConnectToAmazon(RDSConfigConstruct config)
        {
            // The Query configuration is built from the same construct that supplies the key pair;
            // calling this again replaces the client for every later call.
            client = new AmazonRDSClient(config.AccessKeyID, config.SecretAccessKeyID, AmazonConnection.ConfigureQuery(new AmazonRDSConfig(), config));
        }

        /// <summary>
        /// Authorize and revoke send the same four ingress parameters. An EC2 group and a CIDR
        /// range can both be passed, and Call drops whichever are null or empty.
        /// </summary>
        public List<RDSSecurityGroupConstruct> AuthorizeDBSecurityGroup(string groupName, string cidrip, string ec2Group, string ec2OwnerID)
        {
            return ParseSecurityGroups(Call("AuthorizeDBSecurityGroupIngress", CreateIngressParameters(groupName, cidrip, ec2Group, ec2OwnerID)));
        }

        public List<RDSSecurityGroupConstruct> RevokeDBSecurityGroup(string groupName, string cidrip, string ec2Group, string ec2OwnerID)
        {
            return ParseSecurityGroups(Call("RevokeDBSecurityGroupIngress", CreateIngressParameters(groupName, cidrip, ec2Group, ec2OwnerID)));
        }

        public List<RDSSecurityGroupConstruct> CreateDBSecurityGroup(string name, string description)
        {
            return ParseSecurityGroups(Call("CreateDBSecurityGroup", new Dictionary<string, string>
            {
                { "DBSecurityGroupName", name },
                { "DBSecurityGroupDescription", description }
            }));
        }

        public void DeleteDBSecurityGroup(string name)
        {
            // The reply is not parsed, so only a service error raised through Call tells the
            // caller anything.
            Call("DeleteDBSecurityGroup", new Dictionary<string, string> { { "DBSecurityGroupName", name } });
        }

        public List<RDSSecurityGroupConstruct> ListDBSecurityGroups(string groupName, string marker, int maxRecords)
        {
            // FormatNumber turns a maxRecords of zero or less into null, and Call leaves it out,
            // as it does a null or empty marker. For example, maxRecords 20 sends MaxRecords=20
            // and maxRecords 0 sends nothing.
            return ParseSecurityGroups(Call("DescribeDBSecurityGroups", new Dictionary<string, string>
            {
                { "DBSecurityGroupName", groupName },
                { "Marker", marker },
                { "MaxRecords", FormatNumber(maxRecords) }
            }));
        }

        public List<RDSDBInstanceConstruct> CreateDBInstance(RDSDBInstanceConstruct instance, string masterPassword)
        {
            // Starts from the settings shared with ModifyDBInstance, then adds the ones that only
            // creation sends.
            Dictionary<string, string> parameters = CreateInstanceParameters(instance, masterPassword);
            // The engine is sent in lower case, so "MySQL" goes as "mysql"; a null engine stays
            // null and is dropped.
            parameters.Add("Engine", instance.Engine != null ? instance.Engine.ToLowerInvariant() : null);
            parameters.Add("MasterUsername", instance.MasterUsername);
            parameters.Add("AvailabilityZone", instance.AvailabilityZone);
            // A port of zero or less becomes null and is omitted.
            parameters.Add("Port", FormatNumber(instance.EndPointPort));
            parameters.Add("DBName", instance.DBName);
            return ParseInstances(Call("CreateDBInstance", parameters));
        }

        public List<RDSDBInstanceConstruct> ModifyDBInstance(RDSDBInstanceConstruct instance, string masterPassword, bool apply)
        {
            Dictionary<string, string> parameters = CreateInstanceParameters(instance, masterPassword);
            // FormatBool never returns an empty string, so ApplyImmediately is sent as "false" too
            // instead of being dropped.
            parameters.Add("ApplyImmediately", FormatBool(apply));
            return ParseInstances(Call("ModifyDBInstance", parameters));
        }

        /// <summary>
        /// Deletes an instance; the final snapshot is named only when it is not skipped.
        /// </summary>
        public List<RDSDBInstanceConstruct> DeleteDBInstance(string instanceID, bool skipFinalSnapshot, string finalSnapshotID)
        {
            // SkipFinalSnapshot goes out in both cases; when it is true, the null snapshot
            // identifier is what Call removes.
            return ParseInstances(Call("DeleteDBInstance", new Dictionary<string, string>
            {
                { "DBInstanceIdentifier", instanceID },
                { "SkipFinalSnapshot", FormatBool(skipFinalSnapshot) },
                { "FinalDBSnapshotIdentifier", skipFinalSnapshot ? null : finalSnapshotID }
            }));
        }

        public List<RDSDBInstanceConstruct> RebootDBInstance(string instanceID)
        {
            return ParseInstances(Call("RebootDBInstance", new Dictionary<string, string> { { "DBInstanceIdentifier", instanceID } }));
        }

        public List<RDSDBInstanceConstruct> ListDBInstances(string instanceID, string marker, int maxRecords)
        {
            return ParseInstances(Call("DescribeDBInstances", new Dictionary<string, string>
            {
                { "DBInstanceIdentifier", instanceID },
                { "Marker", marker },
                { "MaxRecords", FormatNumber(maxRecords) }
            }));
        }

        public List<RDSDBSnapshotConstruct> CreateDBSnapshot(string snapshotID, string instanceID)
        {
            return ParseSnapshots(Call("CreateDBSnapshot", new Dictionary<string, string>
            {
                { "DBSnapshotIdentifier", snapshotID },
                { "DBInstanceIdentifier", instanceID }
            }));
        }

        public List<RDSDBSnapshotConstruct> DeleteDBSnapshot(string snapshotID)
        {
            return ParseSnapshots(Call("DeleteDBSnapshot", new Dictionary<string, string> { { "DBSnapshotIdentifier", snapshotID } }));
        }

        public List<RDSDBSnapshotConstruct> ListDBSnapshots(string snapshotID, string instanceID, string marker, int maxRecords)
        {
            return ParseSnapshots(Call("DescribeDBSnapshots", new Dictionary<string, string>
            {
                { "DBSnapshotIdentifier", snapshotID },
                { "DBInstanceIdentifier", instanceID },
                { "Marker", marker },
                { "MaxRecords", FormatNumber(maxRecords) }
            }));
        }

        /// <summary>
        /// The ingress keys are built in one place so that authorize and revoke stay identical.
        /// Null entries are kept here and removed only in Call.
        /// </summary>
        private static Dictionary<string, string> CreateIngressParameters(string groupName, string cidrip, string ec2Group, string ec2OwnerID)
        {
            return new Dictionary<string, string>
            {
                { "DBSecurityGroupName", groupName },
                { "CIDRIP", cidrip },
                { "EC2SecurityGroupName", ec2Group },
                { "EC2SecurityGroupOwnerId", ec2OwnerID }
            };
        }

        /// <summary>
        /// The settings create and modify both send; the security groups are a comma-separated list.
        /// </summary>
        private static Dictionary<string, string> CreateInstanceParameters(RDSDBInstanceConstruct instance, string masterPassword)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("DBInstanceIdentifier", instance.DBInstanceIdentifier);
            parameters.Add("DBInstanceClass", instance.DBInstanceClass);
            parameters.Add("AllocatedStorage", FormatNumber(instance.AllocatedStorage));
            parameters.Add("MasterUserPassword", masterPassword);
            parameters.Add("DBParameterGroupName", instance.DBParameterGroup);
            // BackupRetentionPeriod is nullable: null omits it, while 0 becomes "0". That string
            // is not empty and so is sent, unlike the zero that FormatNumber turns into null
            // elsewhere.
            parameters.Add("BackupRetentionPeriod", instance.BackupRetentionPeriod.HasValue ? instance.BackupRetentionPeriod.Value.ToString() : null);
            parameters.Add("PreferredBackupWindow", instance.PreferredBackupWindow);
            parameters.Add("PreferredMaintenanceWindow", instance.PreferredMaintenanceWindow);
            int n = 0;
            // A null group list is treated as empty, and splitting it yields one empty piece that
            // the length test skips.
            string groups = instance.DBSecurityGroup != null ? instance.DBSecurityGroup : string.Empty;
            foreach (string group in groups.Split(','))
            {
                string groupName = group.Trim();
                if (groupName.Length > 0)
                {
                    // The pre-increment numbers the kept groups from 1 with no gaps. For example,
                    // "web, ,db" sends DBSecurityGroupName.1=web and DBSecurityGroupName.2=db, and
                    // the blank piece takes no number. A repeated name is sent twice under two
                    // numbers.
                    parameters.Add("DBSecurityGroups.DBSecurityGroupName." + ++n, groupName);
                }
            }
            return parameters;
        }

        private static string FormatNumber(int value)
        {
            // Zero or negative values come back as null so that Call omits them, which means an
            // explicit 0 cannot be sent through this helper.
            return value > 0 ? value.ToString() : null;
        }

        private static string FormatBool(bool value)
        {
            return value ? "true" : "false";
        }

        private static List<RDSDBInstanceConstruct> ParseInstances(XElement reply)
        {
            var instances = new List<RDSDBInstanceConstruct>();
            // Descendants finds DBInstance elements at any depth under the reply, so the list
            // holds one construct per instance in the reply, or none.
            foreach (XElement e in reply.Descendants("DBInstance"))
            {
                instances.Add(new RDSDBInstanceConstruct
                {
                    AllocatedStorage = ParseInt(e, "AllocatedStorage"),
                    AvailabilityZone = GetElementText(e, "AvailabilityZone"),
                    BackupRetentionPeriod = ParseInt(e, "BackupRetentionPeriod"),
                    DBInstanceClass = GetElementText(e, "DBInstanceClass"),
                    DBInstanceIdentifier = GetElementText(e, "DBInstanceIdentifier"),
                    DBInstanceStatus = GetElementText(e, "DBInstanceStatus"),
                    DBName = GetElementText(e, "DBName"),
                    DBParameterGroup = JoinListValues(e, "DBParameterGroups", "DBParameterGroupName"),
                    DBSecurityGroup = JoinListValues(e, "DBSecurityGroups", "DBSecurityGroupName"),
                    EndPointAddress = GetElementText(e.Element("Endpoint"), "Address"),
                    EndPointPort = ParseInt(e.Element("Endpoint"), "Port"),
                    Engine = GetElementText(e, "Engine"),
                    InstanceCreateTime = GetElementText(e, "InstanceCreateTime"),
                    LatestRestorableTime = GetElementText(e, "LatestRestorableTime"),
                    MasterUsername = GetElementText(e, "MasterUsername"),
                    PreferredBackupWindow = GetElementText(e, "PreferredBackupWindow"),
                    PreferredMaintenanceWindow = GetElementText(e, "PreferredMaintenanceWindow")
                });
            }
            return instances;
        }

        private static List<RDSDBSnapshotConstruct> ParseSnapshots(XElement reply)
        {
            var snapshots = new List<RDSDBSnapshotConstruct>();
            foreach (XElement e in reply.Descendants("DBSnapshot"))
            {
                snapshots.Add(new RDSDBSnapshotConstruct
                {
                    AllocatedStorage = ParseInt(e, "AllocatedStorage"),
                    AvailabilityZone = GetElementText(e, "AvailabilityZone"),
                    DBInstanceIdentifier = GetElementText(e, "DBInstanceIdentifier"),
                    DBSnapshotIdentifier = GetElementText(e, "DBSnapshotIdentifier"),
                    Engine = GetElementText(e, "Engine"),
                    InstanceCreateTime = GetElementText(e, "InstanceCreateTime"),
                    MasterUsername = GetElementText(e, "MasterUsername"),
                    Port = ParseInt(e, "Port"),
                    SnapshotCreateTime = GetElementText(e, "SnapshotCreateTime"),
                    Status = GetElementText(e, "Status")
                });
            }
            return snapshots;
        }

        private static List<RDSSecurityGroupConstruct> ParseSecurityGroups(XElement reply)
        {
            var groups = new List<RDSSecurityGroupConstruct>();
            // Each DBSecurityGroup element in the reply is mapped, with EC2 group names and IP
            // ranges flattened into comma-separated strings.
            foreach (XElement e in reply.Descendants("DBSecurityGroup"))
            {
                groups.Add(new RDSSecurityGroupConstruct
                {
                    DBSecurityGroupDescription = GetElementText(e, "DBSecurityGroupDescription"),
                    DBSecurityGroupName = GetElementText(e, "DBSecurityGroupName"),
                    EC2SecurityGroup = JoinListValues(e, "EC2SecurityGroups", "EC2SecurityGroupName"),
                    IPRange = JoinListValues(e, "IPRanges", "CIDRIP"),
                    OwnerId = GetElementText(e, "OwnerId")
                });
            }
            return groups;
        }

        private static string GetElementText(XElement parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            // The explicit string conversion gives null for a missing child and "" for an empty
            // one.
            return (string)parent.Element(name);
        }

        private static int ParseInt(XElement parent, string name)
        {
            int value;
            // Missing, empty or non-numeric text all give 0, so a reply that leaves a number out
            // reads the same as an explicit 0.
            return int.TryParse(GetElementText(parent, name), out value) ? value : 0;
        }

        private static string JoinListValues(XElement parent, string list, string name)
        {
            var values = new List<string>();
            // Only direct children named list are searched, then any depth below each of them.
            // With no such children the result is an empty string, not null.
            foreach (XElement listElement in parent.Elements(list))
            {
                foreach (XElement value in listElement.Descendants(name))
                {
                    values.Add(value.Value);
                }
            }
            return string.Join(", ", values);
        }

        private XElement Call(string action, Dictionary<string, string> parameters)
        {
            // A fresh dictionary takes only the non-empty values. The caller's dictionary stays
            // unchanged, and any parameter set to null or "" is never sent.
            var sentParameters = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                if (!string.IsNullOrEmpty(parameter.Value))
                {
                    sentParameters.Add(parameter.Key, parameter.Value);
                }
            }
            // The invocation is wrapped in a lambda so that AmazonConnection.Call runs it with the
            // ErrorCodes map; the client field is read only when the lambda runs.
            return AmazonConnection.Call(() => client.Invoke(action, sentParameters), ErrorCodes);
        }
    }
}

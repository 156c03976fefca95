/*
 * Sends a security-group rule request through EC2Client.AuthorizeSecurityGroup, taking every input
 * from an AuthorizeSecurityGroupBinder. ExecuteStep connects an EC2Client with the configuration
 * from GetEC2Client, fills an EC2AuthorizeSecurityGroupConstruct, and makes the call inside
 * ThreadExecution.Execute. The binder's CIDRIPPermission flag chooses between two rule shapes: a
 * CIDR range with ports and protocol, or a source group name with its owner id. Fields of the
 * branch not taken keep their empty-string or 0 defaults. Progress is set to 30 before connecting
 * and to RESULTCREATED once the call or its error handling finishes.
 */
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.EC2;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(AuthorizeSecurityGroupActivity))]
    public class AuthorizeSecurityGroupRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (AuthorizeSecurityGroupBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            // ruleType feeds only the log message below. It starts as "CIDR IP" and is changed to
            // "user/group pair" when no CIDR range was taken.
            var ruleType = "CIDR IP";
            var cidrIP = string.Empty;
            decimal fromPort = default(decimal);
            decimal toPort = default(decimal);
            var ipProtocol = string.Empty;
            var sourceSecurityGroupName = string.Empty;
            var sourceSecurityGroupOwnerId = string.Empty;
            // Exactly one branch runs, so the request carries either the CIDR fields or the
            // source-group fields and never both.
            if (binder.CIDRIPPermission)
            {
                cidrIP = binder.RCIDRIP;
                // The raw FromPort text is checked before the parsed RFromPort is read, so an
                // empty entry is never parsed.
                if (!string.IsNullOrEmpty(binder.FromPort))
                {
                    fromPort = binder.RFromPort;
                }
                if (!string.IsNullOrEmpty(binder.ToPort))
                {
                    toPort = binder.RToPort;
                }
                ipProtocol = binder.IPProtocolType.ToString();
            }
            else
            {
                sourceSecurityGroupName = binder.RSourceSecurityGroup;
                sourceSecurityGroupOwnerId = binder.RSourceOwnerID;
            }
            // Example: with CIDRIPPermission false, cidrIP stays string.Empty and the log reports
            // a user/group pair. An empty RCIDRIP in the CIDR branch gives the same result.
            if (cidrIP == string.Empty)
            {
                ruleType = "user/group pair";
            }

            var groupName = binder.RSecurityGroup;
            var userId = binder.RUserID;

            Log(R.ActivityRunningEC2AuthorizeSecurityGroup, groupName, ruleType);

            var request = new EC2AuthorizeSecurityGroupConstruct();
            request.GroupName = groupName;
            request.UserId = userId;
            request.CidrIp = cidrIP;
            request.FromPort = fromPort;
            request.ToPort = toPort;
            request.IpProtocol = ipProtocol;
            request.SourceSecurityGroupName = sourceSecurityGroupName;
            request.SourceSecurityGroupOwnerId = sourceSecurityGroupOwnerId;
            try
            {
                ThreadExecution.Execute(() =>
                {
                    client.AuthorizeSecurityGroup(request);
                }, this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown unchanged, because the general catch below would otherwise
                // hand it to GetEC2Error.
                throw;
            }
            catch (Exception error)
            {
                // Only the group name and CIDR range go into ErrorArgs for GetEC2Error. If
                // GetEC2Error returns instead of throwing, execution continues and Progress still
                // reaches RESULTCREATED.
                ErrorArgs para = new ErrorArgs();
                para.SecurityGroupName = groupName;
                para.CidrIP = cidrIP;
                GetEC2Error(error, para);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

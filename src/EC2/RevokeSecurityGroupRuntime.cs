/*
 * Sends a rule-removal request through EC2Client.RevokeSecurityGroup, taking every input from a
 * RevokeSecurityGroupBinder. The request uses the same EC2AuthorizeSecurityGroupConstruct type
 * that AuthorizeSecurityGroupRuntime fills, set field for field in the same way. CIDRIPPermission
 * chooses between a CIDR range with ports and protocol, or a source group name with its owner id;
 * the other branch's fields keep their empty-string or 0 defaults. The call runs inside
 * ThreadExecution.Execute, and non-abort failures go to GetEC2Error.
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
    [ActivityRuntime(Executes = typeof(RevokeSecurityGroupActivity))]
    public class RevokeSecurityGroupRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (RevokeSecurityGroupBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            // ruleType is used only in the log message. It keeps "CIDR IP" unless no CIDR range
            // ends up set.
            var ruleType = "CIDR IP";
            var cidrIP = string.Empty;
            decimal fromPort = default(decimal);
            decimal toPort = default(decimal);
            var ipProtocol = string.Empty;
            var sourceSecurityGroupName = string.Empty;
            var sourceSecurityGroupOwnerId = string.Empty;
            // Only one branch fills its fields, so the request never carries both a CIDR range and
            // a source group.
            if (binder.CIDRIPPermission)
            {
                cidrIP = binder.RCIDRIP;
                // The text is checked before the parsed value is read, so a blank port leaves 0.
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
            // Example: with CIDRIPPermission false, cidrIP remains string.Empty and the log says
            // "user/group pair". An empty RCIDRIP in the CIDR branch gives the same result.
            if (cidrIP == string.Empty)
            {
                ruleType = "user/group pair";
            }

            var groupName = binder.RSecurityGroup;
            var userId = binder.RUserID;

            Log(R.ActivityRunningEC2RevokeSecurityGroup, groupName, ruleType);

            // The request object is filled exactly as in the authorize runtime, so a change to its
            // fields should be mirrored in both places.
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
                    client.RevokeSecurityGroup(request);
                }, this);
            }
            catch (AmAbortException)
            {
                // The abort is rethrown before the general catch can pass it to GetEC2Error.
                throw;
            }
            catch (Exception error)
            {
                // ErrorArgs carries only the group name and CIDR range. If GetEC2Error returns,
                // the step still ends at RESULTCREATED.
                ErrorArgs para = new ErrorArgs();
                para.SecurityGroupName = groupName;
                para.CidrIP = cidrIP;
                GetEC2Error(error, para);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Maps each EC2 step to its settings by closing the generic Activity over one binder type, with no
 * code of its own. The types share names such as CreateSessionActivity with the other services'
 * activity files and are told apart only by the EC2 namespace, so moving them into a shared
 * namespace would clash. Both session steps take CreateSessionBinder.
 */
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Activities.EC2
{
    public class CreateSessionActivity : Activity<CreateSessionBinder> { }
    public class EndSessionActivity : Activity<CreateSessionBinder> { }
    public class ListImagesActivity : Activity<ListImagesBinder> { }
    public class LaunchInstanceActivity : Activity<LaunchInstanceBinder> { }
    public class StartInstanceActivity : Activity<StartInstanceBinder> { }
    public class StopInstanceActivity : Activity<StopInstanceBinder> { }
    public class RebootInstanceActivity : Activity<RebootInstanceBinder> { }
    public class TerminateInstanceActivity : Activity<TerminateInstanceBinder> { }
    public class ListRunningInstancesActivity : Activity<ListRunningInstancesBinder> { }
    /// <summary>
    /// The key-pair create step binds CreateKeyBinder, whose key-name property is spelled
    /// KeypairName, as in DeleteKeyPairBinder.
    /// </summary>
    public class CreateKeyPairActivity : Activity<CreateKeyBinder> { }
    public class ListKeyPairsActivity : Activity<ListKeyPairsBinder> { }
    public class DeleteKeyPairActivity : Activity<DeleteKeyPairBinder> { }
    public class CreateSecurityGroupActivity : Activity<CreateSecurityGroupBinder> { }
    /// <summary>
    /// Authorize and revoke bind two empty subclasses of EC2SecurityGroupRuleBinder, so both steps
    /// carry the same rule fields yet stay separate types.
    /// </summary>
    public class AuthorizeSecurityGroupActivity : Activity<AuthorizeSecurityGroupBinder> { }
    public class RevokeSecurityGroupActivity : Activity<RevokeSecurityGroupBinder> { }
    public class ListSecurityGroupsActivity : Activity<ListSecurityGroupsBinder> { }
    public class DeleteSecurityGroupActivity : Activity<DeleteSecurityGroupBinder> { }
    public class CreateVolumeActivity : Activity<CreateVolumeBinder> { }
    public class AttachVolumeActivity : Activity<AttachVolumeBinder> { }
    public class DetachVolumeActivity : Activity<DetachVolumeBinder> { }
    public class ListVolumesActivity : Activity<ListVolumesBinder> { }
    public class DeleteVolumeActivity : Activity<DeleteVolumeBinder> { }
    /// <summary>
    /// The snapshot steps bind the EC2 types CreateSnapShotBinder and DeleteSnapShotBinder, spelled
    /// with a capital S, and not the RDS types of the same names.
    /// </summary>
    public class CreateSnapshotActivity : Activity<CreateSnapShotBinder> { }
    public class ListSnapShotsActivity : Activity<ListSnapShotsBinder> { }
    public class DeleteSnapshotActivity : Activity<DeleteSnapShotBinder> { }
    public class AllocateAddressActivity : Activity<AllocateAddressBinder> { }
    public class AssociateAddressActivity : Activity<AssociateAddressBinder> { }
    public class DisassociateAddressActivity : Activity<DisassociateAddressBinder> { }
    public class ListAddressesActivity : Activity<ListAddressBinder> { }
    public class ReleaseAddressActivity : Activity<ReleaseAddressBinder> { }
}

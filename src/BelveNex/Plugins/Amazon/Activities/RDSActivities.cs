/*
 * Ties each RDS step to its binder type through the generic Activity and adds no members. The
 * namespace keeps these names apart from the same-named activities of the other services, and both
 * session steps take CreateSessionBinder.
 */
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.RDS;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Activities.RDS
{
    public class CreateSessionActivity : Activity<CreateSessionBinder> { }
    public class EndSessionActivity : Activity<CreateSessionBinder> { }
    public class CreateInstanceActivity : Activity<CreateInstanceBinder> { }
    public class ListInstancesActivity : Activity<ListInstancesBinder> { }
    public class ModifyInstanceActivity : Activity<ModifyInstanceBinder> { }
    public class RebootInstanceActivity : Activity<RebootInstanceBinder> { }
    public class DeleteInstanceActivity : Activity<DeleteInstanceBinder> { }
    public class CreateSnapShotActivity : Activity<CreateSnapShotBinder> { }
    /// <summary>
    /// The list steps bind ListSnapShotBinder and ListSecurityGroupBinder, both singular, which
    /// derive from the RDS ListBinder and so carry its dataset and paging fields.
    /// </summary>
    public class ListSnapShotsActivity : Activity<ListSnapShotBinder> { }
    public class DeleteSnapShotActivity : Activity<DeleteSnapShotBinder> { }
    public class CreateSecurityGroupActivity : Activity<CreateSecurityGroupBinder> { }
    public class AuthorizeSecurityGroupActivity : Activity<AuthorizeSecurityGroupBinder> { }
    public class RevokeSecurityGroupActivity : Activity<RevokeSecurityGroupBinder> { }
    public class ListSecurityGroupsActivity : Activity<ListSecurityGroupBinder> { }
    public class DeleteSecurityGroupActivity : Activity<DeleteSecurityGroupBinder> { }
}

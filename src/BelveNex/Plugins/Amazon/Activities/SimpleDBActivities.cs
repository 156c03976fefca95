/*
 * Ties each SimpleDB step to its binder type through the generic Activity and adds nothing; both
 * session steps bind CreateSessionBinder.
 */
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.SimpleDB;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Activities.SimpleDB
{
    public class CreateSessionActivity : Activity<CreateSessionBinder> { }
    public class EndSessionActivity : Activity<CreateSessionBinder> { }
    /// <summary>
    /// The domain-create step binds CreateDomainsBinder, plural, and the metadata step binds
    /// GetDomainMetadataBinder, with a lower-case d.
    /// </summary>
    public class CreateDomainActivity : Activity<CreateDomainsBinder> { }
    public class ListDomainsActivity : Activity<ListDomainsBinder> { }
    public class PutAttributesActivity : Activity<PutAttributesBinder> { }
    public class GetAttributesActivity : Activity<GetAttributesBinder> { }
    public class DeleteAttributesActivity : Activity<DeleteAttributesBinder> { }
    public class GetDomainMetaDataActivity : Activity<GetDomainMetadataBinder> { }
    public class QueryActivity : Activity<QueryBinder> { }
    public class DeleteDomainActivity : Activity<DeleteDomainBinder> { }
}

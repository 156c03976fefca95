/*
 * Ties each SES step to its binder type by closing the generic Activity over it, with empty
 * bodies; the create-session and end-session steps both bind CreateSessionBinder.
 */
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.SES;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Activities.SES
{
    public class CreateSessionActivity : Activity<CreateSessionBinder> { }
    public class EndSessionActivity : Activity<CreateSessionBinder> { }
    public class VerifyIdentityActivity : Activity<VerifyIdentityBinder> { }
    public class ListIdentitiesActivity : Activity<ListIdentitiesBinder> { }
    public class SendEmailActivity : Activity<SendEmailBinder> { }
    public class SendEmailStatisticsActivity : Activity<SendEmailStatisticsBinder> { }
    public class DeleteIdentityActivity : Activity<DeleteIdentityBinder> { }
}

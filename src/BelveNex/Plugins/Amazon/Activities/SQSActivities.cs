/*
 * Ties each SQS step to the binder holding its settings by closing the generic Activity over it.
 * The bodies are empty, and both session steps bind CreateSessionBinder.
 */
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.SQS;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Activities.SQS
{
    public class CreateSessionActivity : Activity<CreateSessionBinder> { }
    public class EndSessionActivity : Activity<CreateSessionBinder> { }
    public class AddPermissionActivity : Activity<AddPermissionBinder> { }
    /// <summary>
    /// Binder names do not always follow the step names: visibility changes bind
    /// ChangeMessageBinder, and the queue-attribute and list steps bind the singular
    /// GetQueueAttributeBinder, ListQueueBinder and SetQueueAttributeBinder.
    /// </summary>
    public class ChangeMessageVisibilityActivity : Activity<ChangeMessageBinder> { }
    public class CreateQueueActivity : Activity<CreateQueueBinder> { }
    public class DeleteMessageActivity : Activity<DeleteMessageBinder> { }
    public class DeleteQueueActivity : Activity<DeleteQueueBinder> { }
    public class GetQueueAttributesActivity : Activity<GetQueueAttributeBinder> { }
    public class ListQueuesActivity : Activity<ListQueueBinder> { }
    public class ReceiveMessageActivity : Activity<ReceiveMessageBinder> { }
    public class RemovePermissionActivity : Activity<RemovePermissionBinder> { }
    public class SendMessageActivity : Activity<SendMessageBinder> { }
    public class SetQueueAttributesActivity : Activity<SetQueueAttributeBinder> { }
}

/*
 * Declares one activity type per DynamoDB step, each closing the generic Activity over the binder
 * class that holds that step's settings. The class bodies are empty, so all behaviour comes from
 * Activity and the binder, and the end-session step binds the same CreateSessionBinder as the
 * create-session step.
 */
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.DynamoDB;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Activities.DynamoDB
{
    public class CreateSessionActivity : Activity<CreateSessionBinder> { }
    public class EndSessionActivity : Activity<CreateSessionBinder> { }
    public class CreateTableActivity : Activity<CreateTableBinder> { }
    public class DescribeTableActivity : Activity<DescribeTableBinder> { }
    public class ListTablesActivity : Activity<ListTablesBinder> { }
    public class UpdateTableActivity : Activity<UpdateTableBinder> { }
    public class CreateItemActivity : Activity<CreateItemBinder> { }
    public class GetItemActivity : Activity<GetItemBinder> { }
    public class QueryActivity : Activity<QueryBinder> { }
    public class ScanActivity : Activity<ScanBinder> { }
    public class DeleteItemActivity : Activity<DeleteItemBinder> { }
    public class DeleteTableActivity : Activity<DeleteTableBinder> { }
}

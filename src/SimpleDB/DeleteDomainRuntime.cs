/*
 * Deletes the SimpleDB domain named by the binder. Settings come from GetSimpleDBClient, and the
 * client is created and connected inside the try block, so connection errors are mapped too. The
 * DeleteDomain call runs through ThreadExecution.Execute. GetSDBError turns any non-abort failure
 * into an ActivityException, so RESULTCREATED is reached only on success.
 */
using System;
using BelveNex.Plugins;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Activities.SimpleDB;
using BelveNex.Plugins.Amazon.Binders.SimpleDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.SimpleDB;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Resources.Plugins;
using BelveNex.Resources.Plugins.Amazon;
using Attribute = BelveNex.Plugins.Amazon.Constructs.Attribute;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SimpleDB
{
    [ActivityRuntime(Executes = typeof(DeleteDomainActivity))]
    public class DeleteDomainRuntime : SimpleDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteDomainBinder b = (DeleteDomainBinder)args.Binder;
            String domainName = b.RDomainName;
            SimpleDBConfigConstruct conn = GetSimpleDBClient(b);
            Log(R.ActivityRunningSimpleDBDeleteDomain, domainName);
            Progress = 30;
            try
            {
                SimpleDBClient sdbClient = new SimpleDBClient();
                sdbClient.ConnectToAmazon(conn);
                ThreadExecution.Execute(
                    delegate { sdbClient.DeleteDomain(domainName); },
                    this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs er = new ErrorArgs();
                // Setting DomainName lets an E8008 error report which domain was not found.
                er.DomainName = domainName;
                GetSDBError(ex, er);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

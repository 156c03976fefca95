/*
 * Creates a SimpleDB domain named by the binder, using the settings from GetSimpleDBClient, which
 * are either a stored session or a fresh configuration. The client is created, connected and used
 * inside the try block, so connection failures also go to GetSDBError. Because GetSDBError always
 * throws, the final progress value is set only after the domain call has returned.
 */
using System;

using BelveNex.Plugins;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.SimpleDB;
using BelveNex.Plugins.Amazon.Binders.SimpleDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.SimpleDB;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins;
using BelveNex.Resources.Plugins.Amazon;

using Attribute = BelveNex.Plugins.Amazon.Constructs.Attribute;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SimpleDB
{
    [ActivityRuntime(Executes = typeof(CreateDomainActivity))]
    public class CreateDomainRuntime : SimpleDBRunTime
    {

        protected override void ExecuteStep(ExecuteArgs args)
        {
            CreateDomainsBinder b = (CreateDomainsBinder)args.Binder;
            String domainName = b.RDomainName;
            SimpleDBConfigConstruct conn = GetSimpleDBClient(b);
            Log(R.ActivityRunningSimpleDBCreateDomain, domainName);
            Progress = 30;

            try
            {
                SimpleDBClient sdbClient = new SimpleDBClient();
                sdbClient.ConnectToAmazon(conn);
                ThreadExecution.Execute(
                    delegate { sdbClient.CreateDomain(domainName); },
                    this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The domain name lets GetSDBError name the missing domain when the service
                // reports E8008.
                ErrorArgs er = new ErrorArgs();
                er.DomainName = domainName;
                GetSDBError(ex, er);
            }
           
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

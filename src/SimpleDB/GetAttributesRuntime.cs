/*
 * Reads the attributes of one SimpleDB item into a dataset. The attribute names to fetch, the
 * item, the domain and the consistent-read flag come from the binder. GetAttributes runs through
 * ThreadExecution.Execute, and its result replaces the empty list. Each returned attribute becomes
 * one row of a two-column Name/Value dataset stored under the binder's dataset name.
 */
using System;
using System.Collections.Generic;
using BelveNex.Plugins;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders.SimpleDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.SimpleDB;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins;
using BelveNex.Resources.Plugins.Amazon;
using Attribute = BelveNex.Plugins.Amazon.Constructs.Attribute;
using BelveNex.Plugins.Amazon.Activities.SimpleDB;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SimpleDB
{
    [ActivityRuntime(Executes = typeof(GetAttributesActivity))]
    public class GetAttributesRuntime : SimpleDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            GetAttributesBinder b = (GetAttributesBinder)args.Binder;
            SimpleDBConfigConstruct conn = GetSimpleDBClient(b);
            Progress = 30;
            SimpleDBClient sdbClient = new SimpleDBClient();
            sdbClient.ConnectToAmazon(conn);
            String dataset = b.RDataset;
            String itemName = b.RItemName;
            String domainName = b.RDomainName;
            // Passed to the client unchanged as one string.
            String attributes = b.Attributes;
            Log(R.ActivityRunningSimpleDBGetAttributes, attributes, itemName, domainName, dataset);
            // Starts empty and is reassigned inside the delegate. Because GetSDBError always
            // throws, the dataset below is built only after a successful call.
            List<Attribute> itemAttributes = new List<Attribute>();
            bool consistentRead = b.IsRead;
            try
            {
                ThreadExecution.Execute(
                    delegate { itemAttributes = sdbClient.GetAttributes(domainName, itemName, attributes, consistentRead); },
                    this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs er = new ErrorArgs();
                er.DomainName = domainName;
                GetSDBError(ex, er);
            }
            // For example, an item holding color=red and size=L gives two rows, (color, red) and
            // (size, L).
            DataSet ds = new DataSet("Name", "Value");
            foreach (Attribute attribute in itemAttributes)
                ds.Rows.Add(ds.CreateRow(attribute.Name, attribute.Value));
            CreateDataset(dataset, ds);
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

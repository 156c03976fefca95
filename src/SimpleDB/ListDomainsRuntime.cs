/*
 * Lists SimpleDB domains one page at a time. The page size comes from the binder's MaxNo converted
 * to decimal, and the starting token comes from NextToken. ListDomains returns the names and fills
 * returnNextToken by reference. Every name becomes a row of the dataset. GetSDBError always
 * throws, so neither the variable nor the dataset is written after a failed call.
 */
using System;
using System.Collections.Generic;

using BelveNex.Plugins;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.SimpleDB;
using BelveNex.Plugins.Amazon.Binders.SimpleDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.SimpleDB;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;

using BelveNex.Resources.Plugins;
using BelveNex.Resources.Plugins.Amazon;

using Attribute = BelveNex.Plugins.Amazon.Constructs.Attribute;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SimpleDB
{
    /// <summary>
    /// Lists domains into a one-column dataset and stores the next-page token, empty on the last
    /// page, in the result variable.
    /// </summary>
    [ActivityRuntime(Executes = typeof(ListDomainsActivity))]
    public class ListDomainsRuntime : SimpleDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ListDomainsBinder b = (ListDomainsBinder)args.Binder;
            SimpleDBConfigConstruct conn = GetSimpleDBClient(b);
            Progress = 30;
            SimpleDBClient sdbClient = new SimpleDBClient();
            sdbClient.ConnectToAmazon(conn);
            Log(R.ActivityRunningListDomains, b.RDataset);
            decimal maxDomainsValue = Decimal.Zero;
            // Starts empty; if ListDomains leaves it untouched, the empty string is what gets
            // stored.
            String returnNextToken = String.Empty;
            // If MaxNo cannot be converted, Convert.ToDecimal throws here, before the try block,
            // so that error is not mapped by GetSDBError.
            maxDomainsValue = Convert.ToDecimal(b.MaxNo);
            String nextToken = b.NextToken;
            String result = b.ResultVariable;
            List<String> domains = new List<String>();
            try
            {
                ThreadExecution.Execute(
                    delegate
                        {
                            domains = sdbClient.ListDomains(maxDomainsValue, nextToken, ref returnNextToken);
                        },
                    this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs er = new ErrorArgs();
                GetSDBError(ex, er);
            }

            // The last page stores an empty token; nothing is stored when no result variable is set.
            if (!String.IsNullOrEmpty(result))
            {
                UpdateVariable(result, returnNextToken);
            }

            String dataset = b.RDataset;
            DataSet ds = new DataSet("DomainName");
            // Two returned names give two rows; an empty page gives a dataset with the DomainName
            // column and no rows.
            foreach (String domain in domains)
                ds.Rows.Add(ds.CreateRow(domain));

            CreateDataset(dataset, ds);
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

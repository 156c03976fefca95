/*
 * Runs a SimpleDB query and stores one page of matching items. The query text, start token and
 * consistent-read flag come from the binder. QueryData returns the items and fills
 * returnNextToken, which the delegate writes to the result variable. Each item becomes a row
 * holding its name and attributes in an ItemName/Attributes dataset. On failure the domain is
 * pulled out of the query text for the error message, and GetSDBError always throws.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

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

using AttributeConstruct = BelveNex.Plugins.Amazon.Constructs.Attribute;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SimpleDB
{
    [ActivityRuntime(Executes = typeof(QueryActivity))]
    public class QueryRuntime : SimpleDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            QueryBinder b = (QueryBinder)args.Binder;
            SimpleDBConfigConstruct conn = GetSimpleDBClient(b);
            Progress = 30;
            SimpleDBClient sdbClient = new SimpleDBClient();
            sdbClient.ConnectToAmazon(conn);
            String query = b.RQuery;
            String returnNextToken = String.Empty;
            String nextToken = b.NextToken;
            String resultVariable = b.ResultVariable;
            Log(R.ActivityRunningSimpleDBQuery, query);
            bool consistentRead = b.IsRead;
            List<SimpleDBItemConstruct> awsAttrs = new List<SimpleDBItemConstruct>();
            try
            {
                ThreadExecution.Execute(
                    delegate
                        {
                            awsAttrs = sdbClient.QueryData(query, nextToken, consistentRead, ref returnNextToken);
                            // The token is stored inside the delegate, right after the call, so it
                            // is saved only when the query succeeds; the last page stores "".
                            if (!String.IsNullOrEmpty(resultVariable))
                            {
                                    UpdateVariable(resultVariable, returnNextToken);
                            }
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
                // The query is kept so an E8009 error can quote the expression the service
                // rejected.
                er.Query = query;
                // Takes the first run of characters that are neither whitespace nor backticks
                // after the word "from", case-insensitively. For "select * from `books` where
                // price > '10'" the group is books. With no match, the group value is an empty
                // string.
                er.DomainName = Regex.Match(query, @"\bfrom\s+`?([^`\s]+)", RegexOptions.IgnoreCase).Groups[1].Value;
                GetSDBError(ex, er);
            }
            // The dataset is created even when nothing matches; it then has no rows.
            if (awsAttrs != null)
            {
                String dataset = b.RDataset;
                DataSet ds = new DataSet("ItemName", "Attributes");
                foreach (SimpleDBItemConstruct sdItem in awsAttrs)
                    ds.Rows.Add(ds.CreateRow(sdItem.ItemName, sdItem.Attributes));

                CreateDataset(dataset, ds);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

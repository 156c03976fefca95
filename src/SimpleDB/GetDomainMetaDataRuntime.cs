/*
 * Reads the metadata of one SimpleDB domain and publishes it as a one-row dataset under the name
 * the binder gives. Connection settings come from GetSimpleDBClient on the SimpleDBRunTime base,
 * and the read runs inside ThreadExecution. Failures other than an abort go to GetSDBError with
 * the domain name attached. The seven metadata values then become seven named columns.
 */
using BelveNex.Plugins.Amazon.Activities.SimpleDB;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders.SimpleDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.SimpleDB;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using BelveNex.Resources.Plugins.Amazon;
using Amazon.SimpleDB;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SimpleDB
{
    [ActivityRuntime(Executes = typeof(GetDomainMetaDataActivity))]
    public class GetDomainMetaDataRuntime : SimpleDBRunTime
    {
        #region Protected / Public Methods
        protected override void ExecuteStep(ExecuteArgs args)
        {
            GetDomainMetadataBinder binder = (GetDomainMetadataBinder)args.Binder;

            // Settings are resolved through the base class before any client exists, and the
            // connection is made with them just below.
            SimpleDBConfigConstruct sdbSession = GetSimpleDBClient(binder);
            Progress = 30;

            SimpleDBClient sdbClient = new SimpleDBClient();
            sdbClient.ConnectToAmazon(sdbSession);

            string domainName = binder.RDomainName;
            string dataset = binder.RDataset;

            Log(R.ActivityRunningSimpleDBGetDomainMetaData, domainName, dataset);

            // This start value is replaced by the client's result when the read completes. The row
            // built below reads whatever object metaData holds at that point.
            SimpleDBMetadataConstruct metaData = new SimpleDBMetadataConstruct();
            try
            {
                ThreadExecution.Execute(
                () =>
                {
                    metaData = sdbClient.DomainMetadata(domainName);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs arg = new ErrorArgs();
                // Only DomainName is set on the error arguments, since it is the one name this
                // call works with.
                arg.DomainName = domainName;
                GetSDBError(ex, arg);
            }
            // Column names come from METADATAENUM member names, and their order must match the
            // value order in the row added next. For example, the first column,
            // AttributeNameCount, takes metaData.AttributeNameCount, and so on through Timestamp.
            // Reordering one list without the other puts values under the wrong headings.
            DataSet result = new DataSet(new string[] { METADATAENUM.AttributeNameCount.ToString(),
                                                METADATAENUM.AttributeNamesSizeBytes.ToString(),
                                                METADATAENUM.AttributeValueCount.ToString(),
                                                METADATAENUM.AttributeValuesSizeBytes.ToString(),
                                                METADATAENUM.ItemCount.ToString(),
                                                METADATAENUM.ItemNamesSizeBytes.ToString(),
                                                METADATAENUM.Timestamp.ToString()});

            result.Rows.Add(result.CreateRow(new object[] { metaData.AttributeNameCount,
                                                metaData.AttributeNamesSizeBytes,
                                                metaData.AttributeValueCount,
                                                metaData.AttributeValuesSizeBytes,
                                                metaData.ItemCount,
                                                metaData.ItemNamesSizeBytes,
                                                metaData.Timestamp}));
            // The finished single-row table is handed to CreateDataset under the binder's RDataset
            // name.
            CreateDataset(dataset, result);
            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion
    }
}

/*
 * Writes attributes to one SimpleDB item, optionally guarded by a condition. Names and values from
 * the binder are expanded, and a condition attribute is added only when both its name and value
 * are given. PutAttributes then runs through ThreadExecution.Execute. GetSDBError turns any
 * non-abort failure into an ActivityException, so the result progress is set only on success.
 */
using System;
using System.Collections.Generic;
using BelveNex.Plugins;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Binders.SimpleDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.SimpleDB;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Resources.Plugins;
using BelveNex.Resources.Plugins.Amazon;
using Attribute = BelveNex.Plugins.Amazon.Constructs.Attribute;
using BelveNex.Plugins.Amazon.Activities.SimpleDB;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SimpleDB
{
    [ActivityRuntime(Executes = typeof(PutAttributesActivity))]
    public class PutAttributesRuntime : SimpleDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            PutAttributesBinder b = (PutAttributesBinder)args.Binder;
            SimpleDBConfigConstruct conn = GetSimpleDBClient(b);
            Progress = 30;
            SimpleDBClient sdbClient = new SimpleDBClient();
            // Connecting happens before the try block, so a connection failure is not mapped by
            // GetSDBError.
            sdbClient.ConnectToAmazon(conn);
            String itemName = b.RItemName;
            String domainName = b.RDomainName;
            Log(R.ActivityRunningSimpleDBPutAttributes, itemName, domainName);
            List<Attribute> itemAttributes = new List<Attribute>();
            // The expansion is written back into the binder's Attribute objects, which are then
            // added to the list as they are.
            foreach (Attribute attribute in b.ItemAttribute)
            {
                attribute.Name = ExpandBelveNexString(attribute.Name);
                attribute.Value = ExpandBelveNexString(attribute.Value);
                itemAttributes.Add(attribute);
            }

            Attribute condition = null;
            String conAttributeName = b.AttributeName;
            String conAttributeValue = b.AttributeValue;
            Boolean conAttributeExists = b.IsExist;
            // For example, name "version" and value "3" build a condition with that name and
            // value, with Replace taken from IsExist. If either part is null or empty, condition
            // stays null and the write is unconditional.
            if (!String.IsNullOrEmpty(conAttributeName) && !String.IsNullOrEmpty(conAttributeValue))
            {
                condition = new Attribute();
                condition.Name = conAttributeName;
                condition.Value = conAttributeValue;
                condition.Replace = conAttributeExists;
            }

            try
            {
                ThreadExecution.Execute(
                    delegate { sdbClient.PutAttributes(domainName, itemName, itemAttributes, condition); },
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
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

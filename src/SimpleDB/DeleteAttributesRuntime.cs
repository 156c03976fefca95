/*
 * Deletes attributes from one SimpleDB item, optionally only when a condition holds. Attribute
 * names and values from the binder are expanded, and a condition attribute is built when both its
 * name and value are set. DeleteAttributes is then called through ThreadExecution.Execute. Errors
 * other than aborts are mapped by GetSDBError, which always throws.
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
    [ActivityRuntime(Executes = typeof(DeleteAttributesActivity))]
    public class DeleteAttributesRuntime : SimpleDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            DeleteAttributesBinder b = (DeleteAttributesBinder)args.Binder;
            SimpleDBConfigConstruct conn = GetSimpleDBClient(b);
            Progress = 30;
            SimpleDBClient sdbClient = new SimpleDBClient();
            // Connecting happens before the try block, so a connection failure bypasses
            // GetSDBError.
            sdbClient.ConnectToAmazon(conn);
            String itemName = b.RItemName;
            String domainName = b.RDomainName;
            Log(R.ActivityRunningSimpleDBDeleteAttributes, itemName, domainName);
            List<Attribute> itemAttributes = new List<Attribute>();
            // Each binder Attribute is overwritten in place with its expanded name and value, so
            // the objects in the list are the binder's own.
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
            // Both parts must be non-empty to form a condition. For example, name "status" with an
            // empty value leaves condition null and makes the delete unconditional. The IsExist
            // flag travels in the Replace field of the condition attribute.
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
                    delegate { sdbClient.DeleteAttributes(domainName, itemName, itemAttributes, condition); },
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

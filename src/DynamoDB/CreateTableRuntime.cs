/*
 * Creates a DynamoDB table from binder settings. The name, hash and range key names, key type
 * codes and read and write capacity are copied into a CreateTableConstruct. That construct is
 * passed to DynamoDBClient.CreateTable after connecting, and the start message is logged once
 * progress is at 30.
 */
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.DynamoDB;
using BelveNex.Plugins.Amazon.Binders.DynamoDB;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.DynamoDB;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.DynamoDB
{
    [ActivityRuntime(Executes = typeof(CreateTableActivity))]
    public class CreateTableRuntime : DynamoDBRunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            CreateTableBinder binder = (CreateTableBinder)args.Binder;
            CreateTableConstruct data = new CreateTableConstruct();
            data.Name = binder.RName;
            data.HashAttributeName = binder.RHash;
            // Key types become DynamoDB type codes: KeyAttributeType.String gives "S" and any
            // other value gives "N", so a numeric hash key is sent as "N".
            if (binder.HashType == KeyAttributeType.String)
                data.HashAttributeType = "S";
            else
                data.HashAttributeType = "N";

            data.RangeAttributeName = binder.Range;
            if (binder.RangeType == KeyAttributeType.String)
                data.RangeAttributeType = "S";
            else
                data.RangeAttributeType = "N";

            data.ReadCapacity = binder.Read;
            data.WriteCapacity = binder.Write;

            DynamoDBClient client = new DynamoDBClient();
            client.ConnectToAmazon(GetDynamoDBClient(binder));
            Progress = 30;
            Log(R.ActivityRunningDynamoDBCreateTable, binder.RName);

            try
            {
                ThreadExecution.Execute(delegate
                {
                    client.CreateTable(data);
                }, this);
            }
            catch (AmAbortException)
            {
                // An abort is rethrown as is, so it is not handled as a DynamoDB error.
                throw;
            }
            catch (Exception exc)
            {
                // Other failures build an empty ErrorArgs and go to GetDynamoDBError; if that
                // returns, progress still ends at RESULTCREATED.
                ErrorArgs error = new ErrorArgs();

                GetDynamoDBError(exc, error);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

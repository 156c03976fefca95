/*
 * Deletes an RDS database security group by name as one runtime step. The binder gives the name,
 * and an RDSClient connected with config from GetRDSClient runs DeleteDBSecurityGroup inside
 * ThreadExecution.Execute; nothing is returned or stored as a dataset.
 */
using System;

using BelveNex.Plugins.Amazon.Binders.RDS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.RDS;
using BelveNex.Plugins.Amazon.Runtime.Activities;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using R = BelveNex.Resources.Plugins.Amazon.R;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.RDS
{
	[ActivityRuntime(Executes = typeof(Amazon.Activities.RDS.DeleteSecurityGroupActivity))]
	public class DeleteSecurityGroupRuntime : RDSRunTime
	{
		protected override void ExecuteStep(ExecuteArgs args)
		{
			DeleteSecurityGroupBinder binder = (DeleteSecurityGroupBinder)args.Binder;
			RDSConfigConstruct config = GetRDSClient(binder);
			Progress = 30;
			
			RDSClient client = new RDSClient();
			client.ConnectToAmazon(config);
			string groupName = binder.RGroupName;
			Log(R.ActivityRunningRDSDeleteSecurityGroup, groupName);
			
			try
			{
				ThreadExecution.Execute(delegate
					{
						client.DeleteDBSecurityGroup(groupName);
					}
					,this);
			}
			catch (AmAbortException)
			{
				// Aborts are rethrown so the general catch below never reports them as RDS errors.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				// Only the group name is recorded for the error.
				error.DBSecurityGroup = groupName;
				// GetRDSError always throws, so the final progress value is set only after the delete succeeds.
				GetRDSError(ex, error);
			}
			Progress = ProgressValue.RESULTCREATED;
		}
	}
}

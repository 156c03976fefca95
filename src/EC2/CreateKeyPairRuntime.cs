/*
 * Creates an EC2 key pair named in a CreateKeyBinder and has EC2Client.CreateKeyPair save it to
 * the binder's file path. Before any remote call, an existing file at that path stops the run with
 * an ActivityException unless IsOverwrite is set. After that the flow matches the other EC2
 * runtimes: connect, log, run the call inside ThreadExecution.Execute, and route non-abort
 * failures to GetEC2Error.
 */
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.EC2;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.EC2;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using System;
using System.IO;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    [ActivityRuntime(Executes = typeof(CreateKeyPairActivity))]
    public class CreateKeyPairRuntime : EC2RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (CreateKeyBinder)args.Binder;
            var config = GetEC2Client(binder);

            Progress = 30;

            var client = new EC2Client();
            client.ConnectToAmazon(config);

            var keyPairName = binder.RKeypairName;
            var filePath = binder.RFilePath;
            // The file check runs before the key pair is created, so a refused overwrite leaves
            // nothing created remotely.
            if (!binder.IsOverwrite)
            {
                if (File.Exists(filePath))
                    throw new ActivityException(AmazonError.FileAlreadyExist, R.ErrorFileAlreadyExist, filePath);
            }
            Log(R.ActivityRunningEC2CreateKeyPair, keyPairName, filePath);

            try
            {
                ThreadExecution.Execute(() =>
                {
                    client.CreateKeyPair(keyPairName, filePath);
                }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception error)
            {
                // ErrorArgs receives only the key pair name; the file path is not passed to
                // GetEC2Error.
                ErrorArgs para = new ErrorArgs();
                para.KeyPairName = keyPairName;
                GetEC2Error(error, para);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
    }
}

/*
 * Sets the versioning state of one S3 bucket, with optional MFA delete settings. The setup matches
 * the bucket location runtime: config from the base class, expanded custom headers on a new
 * client, then connect. It then calls SetBucketVersioning through ThreadExecution.Execute. Aborts
 * pass through, and other failures go to GetS3Error with the bucket name.
 */
using System;
using BelveNex.Plugins;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.S3;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Utilities.v11;
using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Amazon.Runtime.Activities.S3;
using BelveNex.Resources.Plugins.Amazon;
using System.Collections.Specialized;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.S3
{
    [ActivityRuntime(Executes = typeof(SetBucketVersioningActivity))]
    public class SetBucketVersioningRuntime : S3RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            SetBucketVersioningBinder binder = (SetBucketVersioningBinder)args.Binder;
            S3ConfigConstruct config = GetS3Client(binder);
            this.Progress = 30;

            S3Client client = new S3Client();
            client.Headers = new NameValueCollection();
            foreach (Header header in binder.ItemAttribute)
            {
                client.Headers.Add(this.ExpandBelveNexString(header.Name), this.ExpandBelveNexString(header.Value));
            }
            client.ConnectToAmazon(config);
            string bucketName = binder.RBucketName;
            // The name of the binder's Versions enum value is passed as the status text and is
            // also shown in the log message.
            string versioningStatus = binder.Versions.ToString();
            string mfaCodes = binder.RMFACode;
            // MFADeleteCode.False leaves this empty. Any other member gives its name in lower
            // case, so the client receives either an empty string or the lowercased enum name.
            string enableMFAdelete = string.Empty;
            if (binder.MFC != MFADeleteCode.False)
            {
                enableMFAdelete = binder.MFC.ToString().ToLower();
            }
            Log(R.ActivityRunningS3SetBucketVersioning, versioningStatus, bucketName);

            try
            {
                ThreadExecution.Execute(new ThreadExecution.Function(
                    () =>
                    {
                        // The call returns nothing, so this step produces no output beyond its
                        // progress value.
                        client.SetBucketVersioning(bucketName, versioningStatus, mfaCodes, enableMFAdelete);
                    }), this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs errArg = new ErrorArgs();
                errArg.BucketName = bucketName;
                this.GetS3Error(ex, errArg);
            }
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }
}

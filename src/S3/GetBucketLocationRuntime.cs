/*
 * Looks up the location of one S3 bucket and stores it in a named workflow variable. It resolves
 * the S3 config through the base class and attaches user-defined request headers to a fresh
 * client. It then connects and runs GetBucketLocation through ThreadExecution.Execute. Abort
 * exceptions pass through, and other failures go to GetS3Error with the bucket name.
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
    [ActivityRuntime(Executes = typeof(GetBucketLocationActivity))]
    public class GetBucketLocationRuntime : S3RunTime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            GetBucketLocationBinder binder = (GetBucketLocationBinder)args.Binder;
            S3ConfigConstruct config = this.GetS3Client(binder);
            this.Progress = 30;

            S3Client client = new S3Client();
            // Each run gets a new header collection. Every header name and value is expanded
            // through ExpandBelveNexString before it is added, and all headers are in place before
            // ConnectToAmazon is called.
            client.Headers = new NameValueCollection();
            foreach (Header header in binder.ItemAttribute)
            {
                client.Headers.Add(this.ExpandBelveNexString(header.Name), this.ExpandBelveNexString(header.Value));
            }
            client.ConnectToAmazon(config);
            string bucketName = binder.RBucketName;
            string resultVariable = binder.RResulatVariable;

            this.Log(R.ActivityRunningS3GetBucketLocation, bucketName, resultVariable);

            // Starts empty, so if the call does not assign a location, the variable update below
            // is skipped.
            string location = string.Empty;
            try
            {
                ThreadExecution.Execute(new ThreadExecution.Function(
                    () =>
                    {
                        location = client.GetBucketLocation(bucketName);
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
            this.Progress = 60;
            // An empty location or a missing result variable name leaves the variable untouched.
            if (location != string.Empty && !string.IsNullOrEmpty(resultVariable))
            {
                this.UpdateVariable(resultVariable, location);
            }
            this.Progress = ProgressValue.RESULTCREATED;
        }
    }
}

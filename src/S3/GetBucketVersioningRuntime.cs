#region USING REGIONS

using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.S3;
using BelveNex.Plugins.Runtime;
using System;
using System.Diagnostics;
using AmazonResources = BelveNex.Resources.Plugins.Amazon.R;

#endregion USING REGIONS

namespace BelveNex.Plugins.Amazon.Runtime.Activities.S3
{
    /// <summary>
    /// This is a S3 Bucket Versioning for Runtime:
    /// 1) Activity - Defines the properties the activity will have (ie SayHello.Name is an activity property)
    /// 2) Binder - This is the XAML screen that is shown during the configuration of the activity
    /// 3) Construct - Represents all of the properties the activity has
    /// 3) Runtime - This is the code that will get executed at runtime
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetBucketVersioningActivity))]
    public class GetBucketVersioningRuntime : S3RunTime
    {
        #region Methods..

        /// <summary>
        /// Executed when runtime starts this activity.
        /// </summary>
        /// <param name="args">Arguments used to configure this activity</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // Reads the bucket's versioning state into a variable.
            GetBucketVersioningBinder binder = (GetBucketVersioningBinder)args.Binder;
            //CreateS3 Client
            S3ConfigConstruct s3Config = GetS3Client(binder);
            Progress = 30;

            Client.S3Client s3Client = new Client.S3Client();
            s3Client.Headers = new System.Collections.Specialized.NameValueCollection();
            foreach (Header header in binder.ItemAttribute)
            {
                s3Client.Headers.Add(ExpandBelveNexString(header.Name), ExpandBelveNexString(header.Value));
            }
            s3Client.ConnectToAmazon(s3Config);

            string bucketName = binder.RBucketName;
            string resultVariable = binder.RResulatVariable;

            Log(AmazonResources.ActivityRunningS3GetBucketVersioning, bucketName, resultVariable);
            string versioningStatus = string.Empty;
            try
            {
                ThreadExecution.Execute(() => { versioningStatus = s3Client.GetBucketVersioning(bucketName); }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs args1 = new ErrorArgs();
                args1.BucketName = bucketName;
                GetS3Error(ex, args1);
            }
            Progress = 60;
            if (!string.IsNullOrEmpty(versioningStatus) && !string.IsNullOrEmpty(resultVariable))
            {
                UpdateVariable(resultVariable, versioningStatus);
            }
            Progress = ProgressValue.RESULTCREATED;
        }

        #endregion Methods..
    }
}

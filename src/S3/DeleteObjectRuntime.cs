#region USING REGIONS

using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.S3;
using BelveNex.Plugins.Runtime;
using System;
using System.Collections.Generic;
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Libraries.AWS.S3.Filter;
using AmazonResources = BelveNex.Resources.Plugins.Amazon.R;

#endregion USING REGIONS

namespace BelveNex.Plugins.Amazon.Runtime.Activities.S3
{
    /// <summary>
    /// This is a Data Activity:
    /// 1) Activity - Defines the properties the activity will have (ie SayHello.Name is an activity property)
    /// 2) Binder - This is the XAML screen that is shown during the configuration of the activity
    /// 3) Construct - Represents all of the properties the activity has
    /// 3) Runtime - This is the code that will get executed at runtime
    /// </summary>
    [ActivityRuntime(Executes = typeof(DeleteObjectActivity))]
    public class DeleteObjectRuntime : S3RunTime
    {
        #region Methods..

        /// <summary>
        /// Executed when runtime starts this activity.
        /// </summary>
        /// <param name="args">Arguments used to configure this activity</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // Deletes every key that matches the filter. The same version ID and MFA code are sent
            // with each delete.
            DeleteObjectBinder binder = (DeleteObjectBinder)args.Binder;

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
            string keyName = binder.RKeyName;
            string versionID = binder.VersionID;
            string mfaCodes = binder.MFACode;

            Log(AmazonResources.ActivityRunningS3DeleteObject, keyName, bucketName);
            S3Filter s3Filter = new S3Filter();
            s3Filter.BucketName = bucketName;
            s3Filter.KeyNameMask = keyName;
            s3Filter.MatchCase = binder.MatchCase;
            s3Filter.ExcludeMask = binder.ExcludeMask;
            s3Filter.RegularExpression = binder.ExcludeRegularExpression;
            // As in the copy step, the older-than and newer-than dates each limit the keys.
            if (binder.HasIfOlderThan)
            {
                s3Filter.IsOlder = true;
                s3Filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
            }
            if (binder.HasIfNewerThan)
            {
                s3Filter.IsNewer = true;
                s3Filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
            }
            List<string> keyNames = null;
            //Loop through all the keys
            try
            {
                keyNames = s3Client.GetObjectsFilter(s3Filter);
                // No matching keys is not an error here. The step simply deletes nothing.
                if (keyNames.Count > 0)
                {
                    foreach (string key in keyNames)
                    {
                        // Each delete runs through ThreadExecution. If one delete fails, the loop
                        // stops and the keys after it are left in place.
                        ThreadExecution.Execute(() => { s3Client.DeleteObject(bucketName, key, versionID, mfaCodes); }, this);
                    }
                }
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorArgs args1 = new ErrorArgs();
                args1.BucketName = bucketName;
                args1.S3KeyName = keyName;
                GetS3Error(ex, args1);
            }
            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion Methods..
    }
}

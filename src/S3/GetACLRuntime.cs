#region USING REGIONS

using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.S3;
using BelveNex.Plugins.Runtime;
using System;
using System.Collections.Generic;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Types;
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
    [ActivityRuntime(Executes = typeof(GetAclActivity))]
    public class GetAclRuntime : S3RunTime
    {
        #region Methods..

        /// <summary>
        /// Executed when runtime starts this activity.
        /// </summary>
        /// <param name="args">Arguments used to configure this activity</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // Reads the permission grants of a bucket, or of a key when one is given, into a
            // dataset with one row per grant.
            GetACLBinder binder = (GetACLBinder)args.Binder;
            //CreateS3 Client
            S3ConfigConstruct s3Config = GetS3Client(binder);
            Progress = 30;

            //s3 Client
            Client.S3Client s3Client = new Client.S3Client();
            s3Client.Headers = new System.Collections.Specialized.NameValueCollection();
            foreach (Header header in binder.ItemAttribute)
            {
                s3Client.Headers.Add(ExpandBelveNexString(header.Name), ExpandBelveNexString(header.Value));
            }
            s3Client.ConnectToAmazon(s3Config);

            string bucketName = binder.RBucketName;
            string resultDataset = binder.RDataset;
            // keyName and versionID are passed through as entered and may be empty.
            string keyName = binder.KeyName;
            string versionID = binder.VersionID;
            Log(AmazonResources.ActivityRunningS3GetAcl, resultDataset);

            List<S3ACLConstruct> acls = null;
            try
            {
                ThreadExecution.Execute(() => { acls = s3Client.GetACL(bucketName, keyName, versionID); }, this);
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

            //Create Dataset
            if (!string.IsNullOrEmpty(resultDataset))
            {
                DataSet datasetResult = new DataSet("User", "Permission");
                if (acls != null && acls.Count > 0)
                {
                    foreach (S3ACLConstruct acl in acls)
                        datasetResult.Rows.Add(datasetResult.CreateRow(acl.User, acl.Permission));
                }
                CreateDataset(resultDataset, datasetResult);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion  Methods..
    }
}

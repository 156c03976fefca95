#region USING REGIONS

using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.S3;
using BelveNex.Plugins.Runtime;
using System;
using System.Collections.Generic;
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Amazon.Client;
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
    [ActivityRuntime(Executes = typeof(SetAclActivity))]
    public class SetAclRuntime : S3RunTime
    {
        #region Methods..

        /// <summary>
        /// Executed when runtime starts this activity.
        /// </summary>
        /// <param name="args">Arguments used to configure this activity</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // Applies either a canned ACL or an owner together with an explicit grant list, as
            // chosen by IscannedACL.
            SetACLBinder binder = (SetACLBinder)args.Binder;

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
            string keyName = binder.KeyName;
            string versionID = binder.VersionID;
            string acl = string.Empty;
            string ownerID = string.Empty;
            string displayName = string.Empty;

            Log(AmazonResources.ActivityRunningS3SetACL);
            // Only one branch's fields get values. The others stay empty strings in the request.
            if (binder.IscannedACL)
            {
                acl = binder.ACLOptions.ToString();
            }
            else
            {
                ownerID = binder.ROwnerID;
                displayName = binder.RDisplayName;
            }
            List<S3ACLConstruct> listS3ACLs = new List<S3ACLConstruct>();
            //Loop through the acl properties
            foreach (S3ACLConstruct grant in binder.ACLListAttribute)
            {
                S3ACLConstruct s3ACLConstruct = new S3ACLConstruct();
                s3ACLConstruct.User = ExpandBelveNexString(grant.User);
                s3ACLConstruct.FullControl = grant.FullControl;
                s3ACLConstruct.Read = grant.Read;
                s3ACLConstruct.Write = grant.Write;
                s3ACLConstruct.Read_ACP = grant.Read_ACP;
                s3ACLConstruct.Write_ACP = grant.Write_ACP;
                listS3ACLs.Add(s3ACLConstruct);
            }
            try
            {
                // The request is built inside the executed action, so it is only created when the
                // step actually runs.
                ThreadExecution.Execute(() =>
                {
                    S3SetACLRequestConstruct request = new S3SetACLRequestConstruct();
                    request.BucketName = bucketName;
                    request.Key = keyName;
                    request.VersionId = versionID;
                    request.CannedACL = acl;
                    request.OwnerID = ownerID;
                    request.DisplayName = displayName;
                    request.ACL = listS3ACLs;
                    s3Client.SetACL(request);
                }, this);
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
        #endregion  Methods..
    }
}

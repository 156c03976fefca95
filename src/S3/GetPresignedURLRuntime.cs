#region USING REGIONS

using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.S3;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using System;
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Amazon.Client;
using System.Collections.Specialized;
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
    [ActivityRuntime(Executes = typeof(GetPresignedUrlActivity))]
    public class GetPresignedUrlRuntime : S3RunTime
    {
        #region Methods..

        /// <summary>
        /// Executed when runtime starts this activity.
        /// </summary>
        /// <param name="args">Arguments used to configure this activity</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // Builds a signed link for one key and stores it in a variable. The link is made with
            // the chosen protocol and HTTP method.
            GetPresignedURLBinder binder = (GetPresignedURLBinder)args.Binder;

            //CreateS3 Client
            S3ConfigConstruct s3Config = GetS3Client(binder);
            Client.S3Client s3Client = new Client.S3Client();
            s3Client.Headers = new NameValueCollection();
            foreach (Header header in binder.ItemAttribute)
            {
                s3Client.Headers.Add(ExpandBelveNexString(header.Name), ExpandBelveNexString(header.Value));
            }
            s3Client.ConnectToAmazon(s3Config);

            string bucketName = binder.RBucketName;
            string keyName = binder.RKeyName;
            string protocol = binder.ProtocolOptions.ToString();
            string httpVerb = binder.HTTPOptions.ToString();
            // An empty expiry expression is passed as an empty string. How that is handled is left
            // to GetPreSignedUrl.
            string expires = string.Empty;
            if (!string.IsNullOrEmpty(binder.Expression))
            {
                expires = binder.Expression;
            }
            string resultVariable = binder.RResulatVariable;
            Log(AmazonResources.ActivityRunningS3GetPreSignedURL, keyName, bucketName, resultVariable);

            Progress = 60;

            string url = string.Empty;
            try
            {
                // url keeps its empty value if the call throws and GetS3Error does not rethrow.
                ThreadExecution.Execute(() => { url = s3Client.GetPreSignedUrl(bucketName, keyName, protocol, httpVerb, expires); }, this);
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

            //Set the value back to variable
            if (url != string.Empty && !string.IsNullOrEmpty(resultVariable))
            {
                UpdateVariable(resultVariable, url);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion Methods..
    }
}

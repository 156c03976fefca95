#region USING REGIONS

using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.S3;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using System.Collections.Generic;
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
    [ActivityRuntime(Executes = typeof(ListObjectsActivity))]
    public class ListObjectsRuntime : S3RunTime
    {
        #region Methods..

        /// <summary>
        /// Executed when runtime starts this activity.
        /// </summary>
        /// <param name="args">Arguments used to configure this activity</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // Lists one page of objects. The continuation marker is written to a variable so that
            // a later run can fetch the next page.
            ListObjectsBinder binder = (ListObjectsBinder)args.Binder;

            S3ConfigConstruct s3Config = GetS3Client(binder);
            Progress = 30;

            Client.S3Client s3Client = new Client.S3Client();
            
            
            s3Client.Headers = new NameValueCollection();
            foreach (Header header in binder.ItemAttribute)
            {
                s3Client.Headers.Add(ExpandBelveNexString(header.Name), ExpandBelveNexString(header.Value));
            }

            s3Client.ConnectToAmazon(s3Config);
            string bucketName = binder.RBucketName;
            string resultDatasetName = binder.RDataset;
            string prefix = binder.Prefix;
            string delimiter = binder.Delimiter;
            string marker = binder.Marker;
            string resultVariable = binder.ResulatVariable;

            // MaxKeys stays 0 when no value is entered. The client receives 0 in that case.
            int maxKey = 0;
            if (!string.IsNullOrEmpty(binder.MaxKey))
            {
                maxKey = binder.RMaxKey;
            }

            Log(AmazonResources.ActivityRunningS3ListObjects, bucketName, resultDatasetName);
            S3ListRequestConstruct request = new S3ListRequestConstruct();
            request.BucketName = bucketName;
            request.Prefix = prefix;
            request.KeyMarker = marker;
            request.MaxKeys = maxKey;
            request.Delimiter = delimiter;

            // The client sets this through its ref parameter. It stays empty when there is no
            // further page.
            string nextMarkerValue = string.Empty;
            List<S3ObjectItemConstruct> s3Objects = null;
            try
            {
                ThreadExecution.Execute(() => { s3Objects = s3Client.ListObjects(request, ref nextMarkerValue); }, this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                ErrorArgs args1 = new ErrorArgs();
                args1.BucketName = bucketName;
                GetS3Error(ex, args1);
            }

            // Create result dataset
            if (!string.IsNullOrEmpty(resultDatasetName))
            {
                // The dataset is created even when the listing failed or returned nothing. It then
                // has columns and no rows.
                DataSet datasetResult = new DataSet("KeyName", "LastModified", "ETag", "Size", "Owner", "StorageClass");
                if (s3Objects != null && s3Objects.Count > 0)
                {
                    foreach (S3ObjectItemConstruct s3ObjectItem in s3Objects)
                        datasetResult.Rows.Add(datasetResult.CreateRow(s3ObjectItem.KeyName, s3ObjectItem.LastModified, s3ObjectItem.ETag, s3ObjectItem.Size, s3ObjectItem.Owner, s3ObjectItem.StorageClass));
                }
                CreateDataset(resultDatasetName, datasetResult);
            }


            // Create result variable - next marker value
            if (!string.IsNullOrEmpty(resultVariable))
            {
                UpdateVariable(resultVariable, nextMarkerValue);
            }
            Progress = ProgressValue.RESULTCREATED;
        }

        #endregion Methods..
    }
}

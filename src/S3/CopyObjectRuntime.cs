/*
 * Copies S3 objects whose keys pass a filter from one bucket to another, renaming each copy
 * through a destination key mask. ExecuteStep builds a client with the configured headers and
 * metadata, asks it for the matching keys, then sends one copy request per key through
 * ThreadExecution.Execute. GenerateKeyNameForCopy turns each source key and the mask into the new
 * key, passing wildcard masks to ResolveFileName. After the loop, an optional result dataset is
 * filled from the reply of the last copy.
 */
#region USING REGIONS

using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.S3;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Types;
using System;
using System.Collections.Generic;
using System.Text;
using BelveNex.Plugins.Amazon.Binders.S3;
using System.Security.Policy;
using System.IO;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Libraries.AWS.S3.Filter;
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
    [ActivityRuntime(Executes = typeof(CopyObjectActivity))]
    public class CopyObjectRuntime : S3RunTime
    {
        #region Methods..

        /// <summary>
        /// Executed when runtime starts this activity.
        /// </summary>
        /// <param name="args">Arguments used to configure this activity</param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            Binders.S3.CopyObjectBinder binder = (Binders.S3.CopyObjectBinder)args.Binder;

            // Creates the s3 client
            S3ConfigConstruct s3Config = GetS3Client(binder);
            Client.S3Client s3Client = new Client.S3Client();
            // Header and metadata names and values are expanded as workflow strings, and both
            // collections are filled before ConnectToAmazon is called.
            s3Client.Headers = new NameValueCollection();
            s3Client.Metadata = new NameValueCollection();
            foreach (Header header in binder.ItemAttribute)
            {
                s3Client.Headers.Add(ExpandBelveNexString(header.Name), ExpandBelveNexString(header.Value));
            }
            foreach (MetaData metadata in binder.MetaDataAttribute)
            {
                s3Client.Metadata.Add(ExpandBelveNexString(metadata.Name), ExpandBelveNexString(metadata.Value));
            }
            s3Client.ConnectToAmazon(s3Config);

            string bucketName = binder.RBucketName;
            string keyName = binder.RKeyName;
            string destKey = binder.DestinationKey;
            string destBucket = binder.RDestinationBucket;
            string aclOption = binder.ACLOptions.ToString();
            string sourceVersionID = binder.SourceVersionID;
            string resultDatasetName = binder.Dataset;

            int timeout = 20;
            // RTimeout is read only when the Timeout text is non-empty; otherwise the default of
            // 20 stands.
            if (!String.IsNullOrEmpty(binder.Timeout))
            {
                timeout = binder.RTimeout;
            }
            // Multiplies by 60,000, so the default 20 is sent as 1,200,000, which is 20 minutes if
            // the request reads the value as milliseconds.
            timeout = timeout * 60000;
            string metaDataOption = binder.MetaDataOptions.ToString();

            Log(AmazonResources.ActivityRunningS3CopyObject, keyName, bucketName, destBucket);
            Progress = 60;

            S3Filter s3Filter = new S3Filter();
            s3Filter.BucketName = bucketName;
            s3Filter.KeyNameMask = keyName;
            s3Filter.MatchCase = binder.MatchCase;
            s3Filter.ExcludeMask = binder.ExcludeMask;
            s3Filter.RegularExpression = binder.ExcludeRegularExpression;
            // The older-than and newer-than dates each limit the keys; both may be set.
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

            Log(AmazonResources.ActivityRunningS3GetObject, keyName, bucketName);
            // Only the keys returned here are copied; the filter applies the key mask, case
            // setting, exclude mask and any date limits.
            List<string> listKeyNames = s3Client.GetObjectsFilter(s3Filter);
            int totalKeyNameItems = listKeyNames.Count;
            Log(AmazonResources.ActivityRunningS3TotalObjectsToCopy, totalKeyNameItems.ToString());
            // Declared outside the loop so the lambda can assign it; each copy overwrites it, so
            // after the loop it holds the reply for the last key copied.
            S3ObjectItemConstruct s3ObjectItem = null;
            try
            {
                // An empty match is thrown inside the try, so it reaches the same catch clauses as
                // a failed copy.
                if (totalKeyNameItems == 0)
                    throw new ActivityException(AmazonError.RuntimeError, AmazonResources.ErrorNoFilesToCopy);
                foreach (string sKeyName in listKeyNames)
                {
                    // Each source key gets its own destination key, e.g. key "data.csv" with mask
                    // "*_old.csv" becomes "data_old.csv".
                    string NewKeyName = GenerateKeyNameForCopy(sKeyName, destKey);
                    Log(AmazonResources.ActivityRunningS3CopyObject, sKeyName, bucketName, destBucket);
                    S3CopyObjectRequestConstruct request = new S3CopyObjectRequestConstruct();
                    request.SourceBucket = bucketName;
                    request.SourceKey = sKeyName;
                    request.DestinationBucket = destBucket;
                    request.DestinationKey = NewKeyName;
                    request.Directive = metaDataOption;
                    request.CannedACL = aclOption;
                    request.SourceVersionId = sourceVersionID;
                    request.Timeout = timeout;
                    // If an exception escapes Execute, it ends the loop, so keys after the failing
                    // one are not copied.
                    ThreadExecution.Execute(() => { s3ObjectItem = s3Client.CopyObject(request); }, this);
                }
            }
            catch (AmAbortException)
            {
                // AmAbortException is rethrown as is, bypassing GetS3Error below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is handed to GetS3Error with the source and destination bucket
                // names.
                ErrorArgs args1 = new ErrorArgs();
                args1.BucketName = bucketName;
                args1.DestBucketName = destBucket;
                GetS3Error(ex, args1);
            }

            // Handle Dataset result (if result dataset is specified)
            if (!String.IsNullOrEmpty(resultDatasetName))
            {
                // Only one row is written, even when several keys were copied: it pairs the
                // configured key and destination mask with the values of the last reply.
                DataSet datasetResult = new DataSet("BucketName", "KeyName", "DestinationBucketName", "DestinationKeytName", "LastModified", "ETag", "SourceVersionID", "VersionID", "AmazonId2", "Headers", "Metadata");
                // When no copy set a reply, the dataset is still created, with no rows.
                if (s3ObjectItem!= null)
                    datasetResult.Rows.Add(datasetResult.CreateRow(bucketName, keyName, destBucket, destKey, s3ObjectItem.LastModified, s3ObjectItem.ETag, s3ObjectItem.SourceVersionId, s3ObjectItem.VersionId, s3ObjectItem.AmazonId2, s3ObjectItem.Headers, s3ObjectItem.Metadata));
                CreateDataset(resultDatasetName, datasetResult);
            }

            Progress = ProgressValue.RESULTCREATED;
        }
        #endregion  Methods..

        // Getting destination keyname with 'destkeyMask' and 'keyName'

        public static string ResolveFileName(string regExpr, string fileName)
        {
            // Builds a base name from a wildcard mask and a file name: literals come from the
            // mask, '?' copies one name character and '*' copies a run of the name.
            StringBuilder newName = new StringBuilder();

            try
            {
                // Folder and extension are removed from both values; the caller adds the extension
                // back.
                regExpr = Path.GetFileNameWithoutExtension(regExpr);
                fileName = Path.GetFileNameWithoutExtension(fileName);

                // Stays true until the first '*' is handled; after that a '?' adds nothing and a
                // later '*' appends the whole name again.
                bool isDelMask = true;
                // Insert position for literals and '?' characters; it moves past text appended for
                // a '*' only when the mask does not end with '*'.
                int patternCount = 0;
                for (int source = 0; source < regExpr.Length; source++)
                {
                    if (regExpr[source] == '?')
                    {
                        if (isDelMask && source < fileName.Length)
                        {
                            // A '?' copies the name character at the same index, e.g. mask "??x"
                            // with name "abcd" gives "abx"; a '?' past the end of the name adds
                            // nothing.
                            newName.Insert(patternCount, fileName[source].ToString());
                            patternCount++;
                        }
                    }
                    else if (regExpr[source] == '*')
                    {
                        if (isDelMask && source < fileName.Length)
                        {
                            if (!regExpr.EndsWith("*"))
                            {
                                // A '*' followed by more mask text copies the tail of the name,
                                // e.g. mask "*_old" with "data": Substring(0, 4) gives "data",
                                // patternCount becomes 4 and "_old" is inserted after it, giving
                                // "data_old".
                                newName.Append(fileName.Substring(patternCount, fileName.Length - source));
                                patternCount = patternCount + (fileName.Length - source);
                                isDelMask = false;
                            }
                            else
                            {
                                // A mask ending in '*' appends the whole name, e.g. "new_*" with
                                // "report1" gives "new_report1".
                                newName.Append(fileName);
                                isDelMask = false;
                            }
                        }
                        else
                        {
                            // Reached after an earlier '*' or when the '*' lies beyond the name's
                            // length; the whole name is appended.
                            newName.Append(fileName);
                            isDelMask = false;
                        }
                    }
                    else
                    {
                        newName.Insert(patternCount, regExpr[source].ToString());
                        patternCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the original message.
                throw new Exception(ex.Message);
            }

            return newName.ToString();
        }
        // GetNewKeyname
        public static string GenerateKeyNameForCopy(string keyName, string destkeyMask)
        {
            // A null or empty mask, "*" or "*.*" leaves the source key unchanged.
            if (String.IsNullOrEmpty(destkeyMask))
                return keyName;
            else if (destkeyMask != string.Empty && !destkeyMask.Equals("*.*") && !destkeyMask.Equals("*"))
            {
                //Check if mask contains wildcards or if is regular file name
                if (destkeyMask.Contains("*") || destkeyMask.Contains("?"))
                {
                    string newName = string.Empty;
                    // Path drops any folder part of the mask, and ResolveFileName drops the key's,
                    // so a key built from a wildcard mask carries no folder.
                    string maskName = Path.GetFileNameWithoutExtension(destkeyMask);
                    string maskExt = Path.GetExtension(destkeyMask);
                    // A mask name of "*" or an extension of ".*" takes the key's own part, e.g.
                    // mask "*.bak" with key "a.txt" gives "a.bak".
                    if (maskName.Equals("*"))
                        maskName = Path.GetFileNameWithoutExtension(keyName);
                    if (maskExt.Equals(".*"))
                        maskExt = Path.GetExtension(keyName);
                    if (!maskName.Contains("*") && !maskName.Contains("?") && !maskExt.Contains("*") && !maskExt.Contains("?"))
                    {
                        newName = maskName + maskExt;
                    }
                    else
                    {
                        // Wildcards remain, so ResolveFileName builds the name and the mask's
                        // extension, or the key's when it was ".*", is appended, e.g. "??x.*" with
                        // "abcd.txt" gives "abx.txt".
                        string fileName = ResolveFileName(destkeyMask, keyName);
                        newName = fileName + maskExt;
                    }

                    return newName;
                }
                else
                {
                    // A mask without wildcards is used verbatim, so every matched key is copied to
                    // that same destination key.
                    return destkeyMask;
                }
            }
            else return keyName;
        }
    }
}

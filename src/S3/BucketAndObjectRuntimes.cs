/*
 * Carries out five S3 activities (list buckets, create bucket, delete bucket, put object and get
 * object), each as an S3RunTime subclass whose ExecuteStep override receives the activity's
 * binder. Every step casts the binder, reads the connection settings through GetS3Client, fills a
 * new S3Client with headers whose names and values pass through ExpandBelveNexString, connects,
 * and then makes its S3 call, mostly inside ThreadExecution.Execute. AmAbortException is rethrown
 * as is, while other exceptions go to GetS3Error along with an ErrorArgs naming the bucket or key.
 * Progress moves from 30 to an intermediate value (list and put only) and then to RESULTCREATED.
 * When a dataset name is bound, results are written through CreateDataset. Put and get share
 * wildcard rules that map local file names to keys and keys back to local file names.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.v11.Filter;
using BelveNex.Libraries.AWS.S3.Filter;
using BelveNex.Plugins;
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Amazon.Activities.S3;
using BelveNex.Plugins.Amazon.Constructs.S3;
using ACU = BelveNex.Plugins.Amazon.Actions;
using AUTU = BelveNex.Utilities.v11;
using RA = BelveNex.Plugins.Amazon.Runtime.Activities.S3;
using R = BelveNex.Resources.Plugins.Amazon.R;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.S3
{

	/// <summary>
	/// Lists the buckets returned by GetBuckets and, when a dataset name is bound, writes one row
	/// per bucket holding its name and creation date.
	/// </summary>
	[ActivityRuntime(Executes = typeof(ListBucketsActivity))]
	public class ListBucketsRuntime : S3RunTime
	{
		#region Private Methods
		protected override void ExecuteStep(ExecuteArgs args)
		{
			#region Variable Binding
			ListBucketsBinder binder = (ListBucketsBinder)args.Binder;
			S3ConfigConstruct s3Config = GetS3Client(binder);
			#endregion
			Progress = 30;

			#region Variables
			S3Client client = new S3Client();
			// NameValueCollection.Add keeps repeated header names under one entry with their
			// values joined, so a header bound twice is not lost.
			client.Headers = new NameValueCollection();
            client.Metadata = new NameValueCollection();
            foreach (Header head in binder.ItemAttribute)
			{
				client.Headers.Add(ExpandBelveNexString(head.Name), ExpandBelveNexString(head.Value));
			}
			client.ConnectToAmazon(s3Config);
			#endregion

			#region ListBucket

			string dataset = binder.RDataset;
			Log(R.ActivityRunningS3GetBuckets, dataset);
			// The value stays null if GetBuckets throws and GetS3Error returns without throwing;
			// the dataset below is then created with columns but no rows.
			List<BucketConstruct> buckets = null;

			Progress = 50;
			try
			{
				// The lambda assigns the captured local, so the result is visible here after
				// Execute returns.
				ThreadExecution.Execute(() => { buckets = client.GetBuckets(); }, this);
			}
			catch (AmAbortException)
			{
				// The abort exception is caught before the general handler and rethrown, so
				// stopping the task is not reported as an S3 error.
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				GetS3Error(ex, error);
			}
			#endregion

			#region Create DataSet

			// A bound dataset is always created, even with zero buckets, so later steps can rely
			// on it existing.
			if (!string.IsNullOrEmpty(dataset))
			{
				DataSet ds = new DataSet(new string[] { "BucketName", "CreationDate" });
				if (buckets != null && buckets.Count > 0)
				{
					foreach (BucketConstruct bucket in buckets)
						ds.Rows.Add(ds.CreateRow(new object[] { bucket.BucketName, bucket.CreationDate }));
				}
				CreateDataset(dataset, ds);
			}
			#endregion
			Progress = ProgressValue.RESULTCREATED;
		}
		#endregion Private Methods
	}

	/// <summary>
	/// Creates one bucket, passing the region enum's name as the region string.
	/// </summary>
	[ActivityRuntime(Executes = typeof(CreateBucketActivity))]
	public class CreateBucketRuntime : S3RunTime
	{
		#region Private Methods
		protected override void ExecuteStep(ExecuteArgs args)
		{
			#region Variable Binding
			CreateBucketBinder binder = (CreateBucketBinder)args.Binder;
			S3ConfigConstruct s3Config = GetS3Client(binder);
			#endregion
			Progress = 30;

			#region Variables
			S3Client client = new S3Client();
			client.Headers = new NameValueCollection();
			foreach (Header head in binder.ItemAttribute)
			{
				client.Headers.Add(ExpandBelveNexString(head.Name), ExpandBelveNexString(head.Value));
			}
			client.ConnectToAmazon(s3Config);
			#endregion

			#region Create Bucket

			string bucketName = binder.RBucketName;
			S3Regions region = binder.Regions;
			Log(R.ActivityRunningS3CreateBucket, bucketName, region.ToString());

			try
			{
				ThreadExecution.Execute(() => { client.CreateBucket(bucketName, region.ToString()); }, this);
			}
			catch (AmAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				// The bucket name is placed on ErrorArgs so GetS3Error can report which bucket
				// failed.
				error.BucketName = bucketName;
				GetS3Error(ex, error);
			}
			#endregion
			Progress = ProgressValue.RESULTCREATED;
		}
		#endregion Private Methods
	}

	/// <summary>
	/// Deletes the bucket named by the binder. The same error path is used as for creation.
	/// </summary>
	[ActivityRuntime(Executes = typeof(DeleteBucketActivity))]
	public class DeleteBucketRuntime : S3RunTime
	{
		#region Private Methods
		protected override void ExecuteStep(ExecuteArgs args)
		{
			#region Variable Binding
			DeleteBucketBinder binder = (DeleteBucketBinder)args.Binder;
			S3ConfigConstruct s3Config = GetS3Client(binder);
			#endregion
			Progress = 30;

			#region Variables
			S3Client client = new S3Client();
			client.Headers = new NameValueCollection();
			foreach (Header head in binder.ItemAttribute)
			{
				client.Headers.Add(ExpandBelveNexString(head.Name), ExpandBelveNexString(head.Value));
			}
			client.ConnectToAmazon(s3Config);
			#endregion

			#region Delete Bucket

			string bucketName = binder.RBucketName;
			Log(R.ActivityRunningS3DeleteBucket, bucketName);

			try
			{
				ThreadExecution.Execute(() => { client.DeleteBucket(bucketName); }, this);
			}
			catch (AmAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				error.BucketName = bucketName;
				GetS3Error(ex, error);
			}
			#endregion
			Progress = ProgressValue.RESULTCREATED;
		}
		#endregion Private Methods
	}

	/// <summary>
	/// Uploads to a bucket either every local file chosen by the binder's filter or a single string
	/// body. Each file gets a key built from the bound key mask.
	/// </summary>
	[ActivityRuntime(Executes = typeof(PutObjectActivity))]
	public class PutObjectRuntime : S3RunTime
	{
		#region Private Methods
		protected override void ExecuteStep(ExecuteArgs args)
		{
			#region Variable Binding
			PutObjectBinder binder = (PutObjectBinder)args.Binder;
			S3ConfigConstruct s3Config = GetS3Client(binder);
			#endregion
			Progress = 30;

			#region Variables
			NameValueCollection headerCollection = new NameValueCollection();
			NameValueCollection metaCollection = new NameValueCollection();
			S3Client client = new S3Client();
			foreach (Header head in binder.ItemAttribute)
			{
				headerCollection.Add(ExpandBelveNexString(head.Name), ExpandBelveNexString(head.Value));
			}

			foreach (MetaData md in binder.MetaDataAttribute)
			{
				metaCollection.Add(ExpandBelveNexString(md.Name), ExpandBelveNexString(md.Value));
			}

			// The collections are assigned only when they are non-empty, so with no bound headers
			// or metadata the client keeps whatever it started with.
			if (headerCollection.Count > 0) client.Headers = headerCollection;
			if (metaCollection.Count > 0) client.Metadata = metaCollection;

			client.ConnectToAmazon(s3Config);

			string bucketName = binder.RBucketName;
			string keyName = binder.RKeyName;
			string filePath = string.Empty;
			string contentBody = string.Empty;
			string contentType = binder.ContentType;
			string mD5Digest = binder.MD5Digest;
			bool isGenerateMD5 = binder.IsGenerateMD5;
			// The timeout is bound in minutes and converted to milliseconds: the default 20 gives
			// 1,200,000 and a bound 5 gives 300,000. The int product only holds values up to
			// 35,791 minutes.
			int timeout = 20;
			// RTimeout is read only when the raw Timeout text is non-empty; otherwise the default
			// of 20 is used.
			if (!string.IsNullOrEmpty(binder.Timeout))
			{
				timeout = binder.RTimeout;
			}
			timeout = timeout * 60000;
			// The ACL, storage class and encryption options are sent as their enum names.
			string cannedACL = binder.ACLOptions.ToString();
			string awsStorageClass = binder.AWSStorageClass.ToString();
			string serverSideEncryption = binder.AWSServerSideEncryption.ToString();
			string dataset = binder.Dataset;
			#endregion

			S3ObjectItemConstruct objItem = null;
			// A single request object is shared by every file, and each iteration reassigns all of
			// its fields before PutObject.
			S3ObjectRequestConstruct request = new S3ObjectRequestConstruct();

			if (binder.IsFile)
			{
				filePath = binder.RFiles;
				#region Get Filelist
				List<string> fileList = GetFileList(filePath, binder);

				// The activity fails before any upload when the filter matches no file.
				if (fileList.Count == 0)
				{
					throw new ActivityException(ACU.AmazonError.ErrorNoFilesToPut, R.ErrorNoFilesToPut);
				}
				#endregion
				foreach (string srcFile in fileList)
				{
					// Checking for an abort between files lets a long batch stop before the next
					// upload starts.
					if (IsTaskAborting) throw new AmAbortException();
					Progress = 45;
					#region Generate key name
					// For example, the key mask "*.txt" with the file "C:\data\report.csv" gives
					// "report.txt".
					string newKeyName = GenerateKeyNameForPut(srcFile, keyName);
					#endregion

					Log(R.ActivityRunningS3PutObject, "file(s)", srcFile, bucketName, newKeyName);
					request.BucketName = bucketName;
					request.Key = newKeyName;
					request.FilePath = srcFile;
					// In file mode the content body stays empty, so the content comes from
					// FilePath.
					request.ContentBody = contentBody;
					request.ContentType = contentType;
					request.GenerateMD5Digest = isGenerateMD5;
					request.MD5Digest = mD5Digest;
					request.Timeout = timeout;
					request.CannedACL = cannedACL;
					request.AWSStorageClass = awsStorageClass;
					request.AWSServerSideEncryption = serverSideEncryption;
					try
					{
						ThreadExecution.Execute(() =>
						{
							// objItem is overwritten on each file, so the output dataset describes
							// only the last successful upload.
							objItem = client.PutObject(request);
						}, this);
					}
					catch (AmAbortException)
					{
						throw;
					}
					catch (Exception ex)
					{
						ErrorArgs error = new ErrorArgs();
						error.BucketName = bucketName;
						// If GetS3Error returns instead of throwing, the loop carries on with the
						// next file.
						GetS3Error(ex, error);
					}
				}
			}
			else
			{
				// In data mode the bound text is the object body and FilePath stays empty.
				contentBody = binder.RData;
				Log(R.ActivityRunningS3PutObject, "data", contentBody, bucketName, keyName);
				request.BucketName = bucketName;
				request.Key = keyName;
				request.FilePath = filePath;
				request.ContentBody = contentBody;
				request.ContentType = contentType;
				request.GenerateMD5Digest = isGenerateMD5;
				request.MD5Digest = mD5Digest;
				request.Timeout = timeout;
				request.CannedACL = cannedACL;
				request.AWSStorageClass = awsStorageClass;
				request.AWSServerSideEncryption = serverSideEncryption;
				try
				{
					ThreadExecution.Execute(() =>
					{
						objItem = client.PutObject(request);
					}, this);
				}
				catch (AmAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					ErrorArgs error = new ErrorArgs();
					error.BucketName = bucketName;
					GetS3Error(ex, error);
				}
			}

			#region Create Output Dataset

			if (!string.IsNullOrEmpty(dataset))
			{
				DataSet ds = new DataSet(new string[] { "BucketName", "KeyName", "Size", "ETag", "Owner", "LastModified", "StorageClass", "VersionID", "AmazonId2", "Headers", "Metadata", "ContentType", "SourceVersionID" });
				if (objItem != null)
				{
					// The KeyName column holds the bound key text. In file mode that is the mask,
					// not the generated key.
					ds.Rows.Add(ds.CreateRow(new object[] { bucketName, keyName, objItem.Size, objItem.ETag, objItem.Owner, objItem.LastModified, objItem.StorageClass, objItem.VersionId, objItem.AmazonId2, objItem.Headers, objItem.Metadata, objItem.ContentType, objItem.SourceVersionId }));
				}
				CreateDataset(dataset, ds);
			}
			#endregion
			Progress = ProgressValue.RESULTCREATED;
		}

		/// <summary>
		/// Works on the name parts without extensions. A literal pattern character is copied as is,
		/// a '?' copies the file name character at the same position, and the first '*' brings in
		/// the file name. For example, "log_*" with "app.txt" gives "log_app", and "a*b" with
		/// "xyz12" gives "a" + "yz12" + "b" = "ayz12b".
		/// </summary>
		public static string ResolveFileName(string regExpr, string fileName)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			try
			{
				regExpr = System.IO.Path.GetFileNameWithoutExtension(regExpr);
				fileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
				bool regExprContainWild = true;
				int index = 0;
				for (int i = 0; i < regExpr.Length; i++)
				{
					if (regExpr[i] == '?')
					{
						// A '?' past the end of the file name, or one after a '*' has been
						// handled, adds nothing.
						if (regExprContainWild && i < fileName.Length)
						{
							sb.Insert(index, fileName[i].ToString());
							index++;
						}
					}
					else if (regExpr[i] == '*')
					{
						// A '*' that is not last inserts the file name from the current output
						// position, keeping as many characters as follow the star's index; a
						// trailing '*' appends the whole file name.
						if (regExprContainWild && i < fileName.Length && !regExpr.EndsWith("*"))
						{
							sb.Append(fileName.Substring(index, fileName.Length - i));
							index += fileName.Length - i;
							regExprContainWild = false;
						}
						else
						{
							sb.Append(fileName);
							regExprContainWild = false;
						}
					}
					else
					{
						sb.Insert(index, regExpr[i].ToString());
						index++;
					}
				}
			}
			catch (Exception ex)
			{
				// The caller receives a plain Exception carrying only the original message.
				throw new Exception(ex.Message);
			}
			return sb.ToString();
		}
		#endregion

		#region Public  Methods
		/// <summary>
		/// Builds an upload key from a local file path and the bound key mask. An empty mask, "*"
		/// or "*.*" gives the file's own name: "C:\data\report.csv" becomes "report.csv". A mask
		/// with no wildcard is used exactly as given.
		/// </summary>
		public string GenerateKeyNameForPut(string fileName, string keyName)
		{
			if (keyName != string.Empty && !keyName.Equals("*.*") && !keyName.Equals("*"))
			{
				if (keyName.Contains("*") || keyName.Contains("?"))
				{

					//get the filename without extension and extension seperately   
					string resultFileName = string.Empty;
					string keyFileName = System.IO.Path.GetFileNameWithoutExtension(keyName);
					string keyFileExtension = System.IO.Path.GetExtension(keyName);
					// A bare "*" name or ".*" extension is replaced by the matching part of the
					// file. For example, "*.txt" becomes "report" + ".txt".
					if (keyFileName.Equals("*")) keyFileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
					if (keyFileExtension.Equals(".*")) keyFileExtension = System.IO.Path.GetExtension(fileName);
					// Once both parts are free of wildcards they are joined directly; otherwise
					// ResolveFileName fills the name part. For example, "backup_*.txt" with
					// "report.csv" gives "backup_report.txt".
					if (!keyFileName.Contains("*") && !keyFileName.Contains("?") && !keyFileExtension.Contains("*") && !keyFileExtension.Contains("?"))
					{
						resultFileName = keyFileName + keyFileExtension;
					}
					else
					{
						string shortFileName = ResolveFileName(keyFileName, fileName);
						resultFileName = shortFileName + keyFileExtension;
					}
					return resultFileName;
				}
				else
					return keyName;
			}
			else
			{
				return System.IO.Path.GetFileName(fileName);
			}
		}
		/// <summary>
		/// Retuns the file list given a list of mask
		/// </summary>
		/// <param name="inputPath"></param>
		/// <param name="binder"></param>
		/// <returns></returns>
		public List<string> GetFileList(string inputPath, PutObjectBinder binder)
		{
			// Turns the binder's mask, case, subfolder, exclusion, date and attribute settings
			// into a FilterConstruct, and FileFilter then enumerates the matching paths.
			List<string> fileList = new List<string>();
			try
			{
				FilterConstruct filterConstruct = new FilterConstruct();

				//create filter
				filterConstruct.Source = inputPath;
				filterConstruct.MatchCase = binder.MatchCase;
				filterConstruct.SubFolder = binder.IncludeSubFolders;

				filterConstruct.ExcludeMask = binder.ExcludeMask;
				filterConstruct.RegularExpression = binder.ExcludeRegularExpression;

				filterConstruct.IsOlder = binder.HasIfOlderThan;
				if (filterConstruct.IsOlder)
				{
					// Convert.ToDateTime parses the expression with the current culture and throws
					// FormatException on text it cannot read.
					filterConstruct.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
				}

				filterConstruct.IsNewer = binder.HasIfNewerThan;
				if (filterConstruct.IsNewer)
				{
					filterConstruct.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);
				}

				// The attribute flags are copied, as int casts of the binder's values, only when
				// an attribute filter text is present.
				if (!string.IsNullOrEmpty(binder.AttributesBinder.AttributeFilter))
				{
					filterConstruct.Readonly = (int)binder.AttributesBinder.ReadOnly;
					filterConstruct.Archive = (int)binder.AttributesBinder.Archive;
					filterConstruct.System = (int)binder.AttributesBinder.System;
					filterConstruct.Hidden = (int)binder.AttributesBinder.Hidden;
					filterConstruct.Compressed = (int)binder.AttributesBinder.Compression;
					filterConstruct.Encrypted = (int)binder.AttributesBinder.Encryption;
				}

				//get the filelist
				FileFilter fileFilter = new FileFilter();
				fileFilter.StopExecution = false;
				fileList = fileFilter.GetFileList(filterConstruct);
			}
			catch
			{
				throw;
			}
			return fileList;
		}
		#endregion
	}
	/// <summary>
	/// Either downloads every object whose key matches the mask into local files, or reads one
	/// object into a variable. When a dataset is bound it records one row per object.
	/// </summary>
	[ActivityRuntime(Executes = typeof(GetObjectActivity))]
	public class GetObjectRuntime : S3RunTime
	{
		#region Private Methods
		protected override void ExecuteStep(ExecuteArgs args)
		{
			#region Variable Binding
			GetObjectBinder binder = (GetObjectBinder)args.Binder;
			S3ConfigConstruct s3Config = GetS3Client(binder);
			#endregion
			Progress = 30;

			#region Variables
			S3Client client = new S3Client();
			client.Headers = new NameValueCollection();
			foreach (Header head in binder.ItemAttribute)
			{
				// Unlike the other runtimes, an empty header name stops the activity here, before
				// any connection.
				if (string.IsNullOrEmpty(head.Name))
				{
					throw new ActivityException(ACU.AmazonError.EmptyHeader, R.EmptyHeader);
				}
				client.Headers.Add(ExpandBelveNexString(head.Name), ExpandBelveNexString(head.Value));
			}
			client.ConnectToAmazon(s3Config);

			string bucketName = binder.RBucketName;
			string keyName = binder.RKeyName;

			Log(R.ActivityRunningS3GetObject, keyName, bucketName);

			string versionID = binder.VersionID;
			string dataset = binder.Dataset;
			string outputFileName = string.Empty;
			string objectVariable = string.Empty;

			// Only one of the two targets is set, and later code checks for an empty
			// outputFileName to choose the variable mode.
			if (binder.IsStoreFile) outputFileName = binder.StoreFile;
			else objectVariable = binder.ResultVariable;

			S3Filter filter = new S3Filter();
			filter.BucketName = bucketName;
			filter.KeyNameMask = keyName;
			filter.MatchCase = binder.MatchCase;
			filter.ExcludeMask = binder.ExcludeMask;
			filter.RegularExpression = binder.ExcludeRegularExpression;
			if (binder.HasIfOlderThan)
			{
				filter.IsOlder = true;
				filter.OlderDateTime = Convert.ToDateTime(binder.IfOlderThan.DateTimeExpression);
			}
			if (binder.HasIfNewerThan)
			{
				filter.IsNewer = true;
				filter.NewerDateTime = Convert.ToDateTime(binder.IfNewerThan.DateTimeExpression);

			}
			// The listing runs before the try block and in both modes. In variable mode only its
			// count is logged, and the read uses keyName directly.
			List<string> filterList = client.GetObjectsFilter(filter);
			int resultCount = filterList.Count;
			Log(R.ActivityRunningS3TotalFilesToGet, resultCount.ToString());

			string etag = string.Empty;
			DataSet ds = new DataSet(new string[] { "BucketName", "KeyName", "ETag", "Size", "ContentType", "VersionID", "AmazonID2", "Headers", "Metadata" });
			bool bValidateChecksum = binder.ValidateChecksum;
			#endregion

			try
			{
				if (outputFileName != string.Empty)
				{
					// In file mode, no matching key is an error raised inside the try, so it
					// reaches the general handler with the bucket and key attached.
					if (resultCount == 0)
					{
						throw new ActivityException(ACU.AmazonError.PW149, R.ErrorNoFilesToGet);
					}

					bool bCheckError = true;
					for (int nIndex = 0; nIndex < filterList.Count; nIndex++)
					{
						string key = filterList[nIndex];
						string newOutputFileName = GenerateFileNameForGet(key, outputFileName);

						Log(R.ActivityRunningS3GetObjectFile, key, newOutputFileName);

						// Without overwrite, an existing local file is an error. With overwrite
						// and OverwriteIfAtDestination, a missing local file is an error. With
						// overwrite alone the file is written either way.
						if (!binder.OverwriteIfExist)
						{
							if (System.IO.File.Exists(newOutputFileName))
							{
								throw new ActivityException(ACU.AmazonError.FileAlreadyExist, R.ErrorFileAlreadyExist, newOutputFileName);
							}
						}
						else
						{
							if (!System.IO.File.Exists(newOutputFileName))
							{
								if (binder.OverwriteIfAtDestination)
								{
									throw new ActivityException(ACU.AmazonError.FileNotExistAtDestination, R.ErrorFileNotExistAtDestination, newOutputFileName);
								}
							}
						}
						#region Call to get object in File
						S3ObjectItemConstruct s3Object = null;

						ThreadExecution.Execute(() =>
						{
							s3Object = client.GetObjectInFile(bucketName, key, versionID, newOutputFileName);
						}, this);

						#endregion
						// The ETag has its quotes trimmed and is uppercased, then compared with
						// the uppercased MD5 of the downloaded file; "\"abc123\"" becomes
						// "ABC123". The check is skipped when the checksum helper returns an empty
						// string.
						if (bValidateChecksum && bCheckError)
						{
							string mfiletag = string.Empty;
							mfiletag = s3Object.ETag.Trim(new char[] { '"' });
							mfiletag = mfiletag.ToUpper();
							string mChecksumTag = string.Empty;
							mChecksumTag = AUTU.Checksum.FileChecksum.GetFileChecksum(newOutputFileName, AUTU.Checksum.ChecksumTypes.MD5);
							if (mChecksumTag != string.Empty)
							{
								mChecksumTag = mChecksumTag.ToUpper();
								if (!mfiletag.Equals(mChecksumTag))
								{
									throw new ActivityException(ACU.AmazonError.S3ChecksumFailed, R.ErrorS3ChecksumFailed);
								}
							}
						}

						// Rows are added as each object is saved, and the dataset is created after
						// the try block. If GetS3Error returns, rows from earlier downloads are
						// kept.
						if (!string.IsNullOrEmpty(dataset))
						{
							if (s3Object != null)
							{
								ds.Rows.Add(ds.CreateRow(new object[] { bucketName, s3Object.KeyName, s3Object.ETag, s3Object.Size, s3Object.ContentType, s3Object.VersionId, s3Object.AmazonId2, s3Object.Headers, s3Object.Metadata }));
							}
						}
					}
				}
				else
				{
					string stringResult = string.Empty;
					S3ObjectItemConstruct s3Object = null;

					// This read is not wrapped in ThreadExecution. The variable is updated only
					// when the returned content is non-empty.
					s3Object = client.GetObjectInString(bucketName, keyName, versionID, ref stringResult);
					if (stringResult != string.Empty)
					{
						UpdateVariable(objectVariable, stringResult);
					}
					if (!string.IsNullOrEmpty(dataset))
					{
						if (s3Object != null)
						{
							ds.Rows.Add(ds.CreateRow(new object[] { bucketName, s3Object.KeyName, s3Object.ETag, s3Object.Size, s3Object.ContentType, s3Object.VersionId, s3Object.AmazonId2, s3Object.Headers, s3Object.Metadata }));
						}
					}
				}
			}
			catch (AmAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				ErrorArgs error = new ErrorArgs();
				error.BucketName = bucketName;
				error.S3KeyName = keyName;
				GetS3Error(ex, error);
			}
			// The dataset is created whenever a name is bound, even when no row was added.
			if (!string.IsNullOrEmpty(dataset))
			{
				CreateDataset(dataset, ds);
			}
			Progress = ProgressValue.RESULTCREATED;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Resolve the given old file name using the new  regExpr
		/// </summary>
		/// <param name="regExpr"></param>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static string ResolveFileName(string regExpr, string fileName)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			try
			{
				regExpr = System.IO.Path.GetFileNameWithoutExtension(regExpr);
				fileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
				bool regExprContainWild = true;
				int index = 0;
				for (int i = 0; i < regExpr.Length; i++)
				{
					if (regExpr[i] == '?')
					{
						if (regExprContainWild && i < fileName.Length)
						{
							sb.Insert(index, fileName[i].ToString());
							index++;
						}
					}
					else if (regExpr[i] == '*')
					{
						if (regExprContainWild && i < fileName.Length && !regExpr.EndsWith("*"))
						{
							sb.Append(fileName.Substring(index, fileName.Length - i));
							index += fileName.Length - i;
							regExprContainWild = false;
						}
						else
						{
							sb.Append(fileName);
							regExprContainWild = false;
						}
					}
					else
					{
						sb.Insert(index, regExpr[i].ToString());
						index++;
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Maps an S3 key to a local output path from the bound target. For example, "C:\out\*.bak"
		/// with the key "docs/report.txt" gives "C:\out\report.bak". A target without wildcards is
		/// returned unchanged.
		/// </summary>
		public static string GenerateFileNameForGet(string keyName, string fileName)
		{
			//get the path and filename
			string directory = System.IO.Path.GetDirectoryName(fileName);
			string outputFileName = System.IO.Path.GetFileName(fileName);
			if (outputFileName != string.Empty && !outputFileName.Equals("*.*") && !outputFileName.Equals("*"))
			{
				if (outputFileName.Contains("*") || outputFileName.Contains("?"))
				{
					//get the filename without extension and extension seperately   
					string resultFileName = string.Empty;
					string outFileName = System.IO.Path.GetFileNameWithoutExtension(outputFileName);
					string outFileExtension = System.IO.Path.GetExtension(outputFileName);
					if (outFileName.Equals("*")) outFileName = System.IO.Path.GetFileNameWithoutExtension(keyName);
					if (outFileExtension.Equals(".*")) outFileExtension = System.IO.Path.GetExtension(keyName);
					if (!outFileName.Contains("*") && !outFileName.Contains("?") && !outFileExtension.Contains("*") && !outFileExtension.Contains("?"))
					{
						resultFileName = outFileName + outFileExtension;
					}
					else
					{
						// The whole output name, extension included, is passed on, because
						// ResolveFileName strips extensions itself.
						string shortFileName = ResolveFileName(outputFileName, keyName);
						resultFileName = shortFileName + outFileExtension;
					}
					return directory + System.IO.Path.DirectorySeparatorChar + resultFileName;
				}
				else
					return fileName;
			}
			else
			{
				// With "*", "*.*" or an empty name, the key is appended to the directory, so
				// "docs/report.txt" under "C:\out" keeps its key folders.
				string completePath = directory + System.IO.Path.DirectorySeparatorChar + keyName;
				// The trailing separator stops a sibling such as "C:\outside" from passing the
				// prefix test for "C:\out", and GetFullPath resolves any ".." segments in the key
				// first.
				string baseFullPath = System.IO.Path.GetFullPath(directory + System.IO.Path.DirectorySeparatorChar);
				string fullPath = System.IO.Path.GetFullPath(completePath);
				// The prefix test ignores case, and any key that resolves outside the directory,
				// such as "../x.txt", throws instead of returning a path.
				if (!fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
				{
					throw new InvalidOperationException("The object key '" + keyName + "' resolves to a path outside the output folder.");
				}
				return completePath;
			}
		}
		#endregion
	}
}

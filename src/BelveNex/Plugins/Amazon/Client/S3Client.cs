using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Util;
using BelveNex.Libraries.AWS.S3.Filter;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Constructs.S3;

namespace BelveNex.Plugins.Amazon.Client
{
    /// <summary>
    /// Runs the S3 steps' calls, sending the given Headers with every request and the given Metadata
    /// with puts and copies. A service error is rethrown with its code set to the name of the
    /// AmazonError member that stands for it; a local file that is missing is raised as AS7004.
    /// </summary>
    public class S3Client
    {
        private static readonly Dictionary<string, AmazonError> ErrorCodes = new Dictionary<string, AmazonError>(StringComparer.OrdinalIgnoreCase)
        {
            { "BucketAlreadyExists", AmazonError.PW153 },
            { "BucketAlreadyOwnedByYou", AmazonError.PW153 },
            { "InvalidBucketName", AmazonError.PW154 },
            { "NoSuchBucket", AmazonError.PW155 },
            { "BucketNotEmpty", AmazonError.PW156 },
            { "NoSuchKey", AmazonError.PW157 },
            { "AccessDenied", AmazonError.PW158 },
            { "BadDigest", AmazonError.PW8027 }
        };

        private AmazonS3Client client;

        public NameValueCollection Headers { get; set; }
        public NameValueCollection Metadata { get; set; }

        /// <summary>With a service URL, addresses buckets by path and signs for the URL's region, else us-east-1.</summary>
        public void ConnectToAmazon(S3ConfigConstruct config)
        {
            AmazonS3Config s3Config = AmazonConnection.Configure(new AmazonS3Config(), config);
            if (!string.IsNullOrEmpty(config.ServiceURL))
            {
                s3Config.ForcePathStyle = true;
                s3Config.AuthenticationRegion = AWSSDKUtils.DetermineRegion(config.ServiceURL) ?? "us-east-1";
            }
            s3Config.UseHttp = config.CommunicationProtocol == "HTTP";
            client = new AmazonS3Client(AmazonConnection.Credentials(config), s3Config);
            client.BeforeRequestEvent += (sender, e) =>
            {
                if (Headers != null && e is WebServiceRequestEventArgs request)
                {
                    foreach (string name in Headers) request.Headers[name] = Headers[name];
                }
            };
        }

        public List<BucketConstruct> GetBuckets() =>
            (Call(() => client.ListBuckets(new ListBucketsRequest())).Buckets ?? new List<S3Bucket>())
                .Select(b => new BucketConstruct { BucketName = b.BucketName, CreationDate = b.CreationDate }).ToList();

        /// <summary>Creates a bucket in the region an S3Regions name stands for.</summary>
        public void CreateBucket(string bucketName, string region)
        {
            string regionId = Hyphenate(region);
            var request = new PutBucketRequest { BucketName = bucketName, UseClientRegion = false };
            if (regionId != "us-east-1") request.BucketRegionName = regionId;
            Call(() => client.PutBucket(request));
        }

        public void DeleteBucket(string bucketName) => Call(() => client.DeleteBucket(new DeleteBucketRequest { BucketName = bucketName }));

        public S3ObjectItemConstruct PutObject(S3ObjectRequestConstruct item)
        {
            bool isFile = !string.IsNullOrEmpty(item.FilePath);
            if (isFile && !File.Exists(item.FilePath))
            {
                throw new AmazonS3Exception($"The file '{item.FilePath}' does not exist.") { ErrorCode = AmazonError.AS7004.ToString() };
            }
            var request = new PutObjectRequest
            {
                BucketName = item.BucketName,
                Key = item.Key,
                ContentType = Value(item.ContentType),
                CannedACL = S3CannedACL.FindValue(Hyphenate(item.CannedACL)),
                StorageClass = S3StorageClass.FindValue(item.AWSStorageClass),
                Timeout = TimeSpan.FromMilliseconds(item.Timeout)
            };
            if (isFile) request.FilePath = item.FilePath;
            else request.ContentBody = item.ContentBody ?? string.Empty;
            if (item.AWSServerSideEncryption != "None") request.ServerSideEncryptionMethod = ServerSideEncryptionMethod.FindValue(item.AWSServerSideEncryption);
            if (item.GenerateMD5Digest)
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] content = isFile ? File.ReadAllBytes(item.FilePath) : Encoding.UTF8.GetBytes(request.ContentBody);
                    request.MD5Digest = Convert.ToBase64String(md5.ComputeHash(content));
                }
            }
            else request.MD5Digest = Value(item.MD5Digest);
            AddMetadata(request.Metadata);
            PutObjectResponse response = Call(() => client.PutObject(request));
            return new S3ObjectItemConstruct
            {
                KeyName = item.Key,
                Size = isFile ? new FileInfo(item.FilePath).Length : Encoding.UTF8.GetByteCount(request.ContentBody),
                ETag = response.ETag,
                StorageClass = item.AWSStorageClass,
                ContentType = item.ContentType,
                VersionId = response.VersionId,
                AmazonId2 = Id2(response),
                Headers = Join(Headers),
                Metadata = Join(Metadata)
            };
        }

        /// <summary>Lists every page of the filter's bucket and returns the keys the filter selects.</summary>
        public List<string> GetObjectsFilter(S3Filter filter)
        {
            var keys = new List<string>();
            var request = new ListObjectsRequest { BucketName = filter.BucketName };
            ListObjectsResponse response;
            do
            {
                response = Call(() => client.ListObjects(request));
                List<S3Object> objects = response.S3Objects ?? new List<S3Object>();
                keys.AddRange(objects.Where(o => filter.IsMatch(o.Key, o.LastModified ?? DateTime.MinValue)).Select(o => o.Key));
                request.Marker = response.NextMarker ?? objects.LastOrDefault()?.Key;
            }
            while (response.IsTruncated == true);
            return keys;
        }

        public S3ObjectItemConstruct GetObjectInFile(string bucketName, string key, string versionId, string filePath)
        {
            using (GetObjectResponse response = GetObject(bucketName, key, versionId))
            {
                response.WriteResponseStreamToFile(filePath);
                return Item(response, key);
            }
        }

        public S3ObjectItemConstruct GetObjectInString(string bucketName, string key, string versionId, ref string result)
        {
            using (GetObjectResponse response = GetObject(bucketName, key, versionId))
            using (var reader = new StreamReader(response.ResponseStream))
            {
                result = reader.ReadToEnd();
                return Item(response, key);
            }
        }

        public S3ObjectItemConstruct CopyObject(S3CopyObjectRequestConstruct item)
        {
            var request = new CopyObjectRequest
            {
                SourceBucket = item.SourceBucket,
                SourceKey = item.SourceKey,
                SourceVersionId = Value(item.SourceVersionId),
                DestinationBucket = item.DestinationBucket,
                DestinationKey = item.DestinationKey,
                MetadataDirective = (S3MetadataDirective)Enum.Parse(typeof(S3MetadataDirective), item.Directive),
                CannedACL = S3CannedACL.FindValue(Hyphenate(item.CannedACL)),
                Timeout = TimeSpan.FromMilliseconds(item.Timeout)
            };
            AddMetadata(request.Metadata);
            CopyObjectResponse response = Call(() => client.CopyObject(request));
            return new S3ObjectItemConstruct
            {
                KeyName = item.DestinationKey,
                LastModified = response.LastModified == null ? (DateTime?)null : DateTime.Parse(response.LastModified),
                ETag = response.ETag,
                SourceVersionId = response.SourceVersionId,
                VersionId = response.VersionId,
                AmazonId2 = Id2(response),
                Headers = Join(Headers),
                Metadata = Join(Metadata)
            };
        }

        /// <summary>Deletes a key (or one version); mfaCodes is "serial code" for MFA delete.</summary>
        public void DeleteObject(string bucketName, string key, string versionId, string mfaCodes) =>
            Call(() => client.DeleteObject(new DeleteObjectRequest { BucketName = bucketName, Key = key, VersionId = Value(versionId), MfaCodes = Mfa(mfaCodes) }));

        /// <summary>The grants of the bucket, or of the key (and version) when a key is given.</summary>
        public List<S3ACLConstruct> GetACL(string bucketName, string key, string versionId)
        {
            List<S3Grant> grants = string.IsNullOrEmpty(key)
                ? Call(() => client.GetBucketAcl(new GetBucketAclRequest { BucketName = bucketName })).Grants
                : Call(() => client.GetObjectAcl(new GetObjectAclRequest { BucketName = bucketName, Key = key, VersionId = Value(versionId) })).Grants;
            return (grants ?? new List<S3Grant>()).Select(g => new S3ACLConstruct
            {
                User = g.Grantee.CanonicalUser ?? g.Grantee.URI ?? g.Grantee.EmailAddress,
                Permission = g.Permission?.Value
            }).ToList();
        }

        /// <summary>
        /// Sets the canned ACL when one is named, else the listed grants; these go as x-amz-grant-*
        /// headers, which S3 takes in place of an owner and grant list.
        /// </summary>
        public void SetACL(S3SetACLRequestConstruct item)
        {
            S3CannedACL canned = string.IsNullOrEmpty(item.CannedACL) ? null : S3CannedACL.FindValue(Hyphenate(item.CannedACL));
            Func<Func<S3ACLConstruct, bool>, string> grantees = given =>
                canned != null ? null : Value(string.Join(", ", item.ACL.Where(given).Select(a => Grantee(a.User))));
            string fullControl = grantees(a => a.FullControl), read = grantees(a => a.Read), write = grantees(a => a.Write);
            string readACP = grantees(a => a.Read_ACP), writeACP = grantees(a => a.Write_ACP);
            if (string.IsNullOrEmpty(item.Key))
                Call(() => client.PutBucketAcl(new PutBucketAclRequest { BucketName = item.BucketName, ACL = canned, GrantFullControl = fullControl, GrantRead = read, GrantWrite = write, GrantReadACP = readACP, GrantWriteACP = writeACP }));
            else
                Call(() => client.PutObjectAcl(new PutObjectAclRequest { BucketName = item.BucketName, Key = item.Key, VersionId = Value(item.VersionId), ACL = canned, GrantFullControl = fullControl, GrantRead = read, GrantWrite = write, GrantReadACP = readACP, GrantWriteACP = writeACP }));
        }

        /// <summary>The bucket's region; S3 gives none for us-east-1.</summary>
        public string GetBucketLocation(string bucketName)
        {
            string location = Call(() => client.GetBucketLocation(new GetBucketLocationRequest { BucketName = bucketName })).Location?.Value;
            return string.IsNullOrEmpty(location) ? "us-east-1" : location;
        }

        public string GetBucketVersioning(string bucketName) =>
            Call(() => client.GetBucketVersioning(new GetBucketVersioningRequest { BucketName = bucketName })).VersioningConfig?.Status?.Value ?? string.Empty;

        /// <summary>Sets Enabled or Suspended; enableMfaDelete is "", "enabled" or "disabled".</summary>
        public void SetBucketVersioning(string bucketName, string status, string mfaCodes, string enableMfaDelete)
        {
            var config = new S3BucketVersioningConfig { Status = VersionStatus.FindValue(status) };
            if (enableMfaDelete != string.Empty) config.EnableMfaDelete = enableMfaDelete == "enabled";
            Call(() => client.PutBucketVersioning(new PutBucketVersioningRequest { BucketName = bucketName, VersioningConfig = config, MfaCodes = Mfa(mfaCodes) }));
        }

        /// <summary>A signed URL for the key; expires is a date, or empty for one hour from now.</summary>
        public string GetPreSignedUrl(string bucketName, string key, string protocol, string httpVerb, string expires) =>
            client.GetPreSignedURL(new GetPreSignedUrlRequest
            {
                BucketName = bucketName,
                Key = key,
                Protocol = protocol == "HTTP" ? Protocol.HTTP : Protocol.HTTPS,
                Verb = (HttpVerb)Enum.Parse(typeof(HttpVerb), httpVerb),
                Expires = expires == string.Empty ? DateTime.Now.AddHours(1) : Convert.ToDateTime(expires)
            });

        /// <summary>One page of keys; nextMarker is where the next page starts, or empty after the last.</summary>
        public List<S3ObjectItemConstruct> ListObjects(S3ListRequestConstruct item, ref string nextMarker)
        {
            var request = new ListObjectsRequest { BucketName = item.BucketName, Prefix = Value(item.Prefix), Marker = Value(item.KeyMarker), Delimiter = Value(item.Delimiter) };
            if (item.MaxKeys > 0) request.MaxKeys = item.MaxKeys;
            ListObjectsResponse response = Call(() => client.ListObjects(request));
            List<S3Object> objects = response.S3Objects ?? new List<S3Object>();
            nextMarker = response.IsTruncated == true ? response.NextMarker ?? objects.LastOrDefault()?.Key ?? string.Empty : string.Empty;
            return objects.Select(o => Item(o)).ToList();
        }

        /// <summary>One page of versions; the markers are where the next page starts, or empty after the last.</summary>
        public List<S3ObjectItemConstruct> ListVersions(S3ListRequestConstruct item, ref string nextKeyMarker, ref string nextVersionMarker)
        {
            var request = new ListVersionsRequest { BucketName = item.BucketName, Prefix = Value(item.Prefix), KeyMarker = Value(item.KeyMarker), VersionIdMarker = Value(item.VersionIdMarker), Delimiter = Value(item.Delimiter) };
            if (item.MaxKeys > 0) request.MaxKeys = item.MaxKeys;
            ListVersionsResponse response = Call(() => client.ListVersions(request));
            if (response.IsTruncated == true)
            {
                nextKeyMarker = response.NextKeyMarker;
                nextVersionMarker = response.NextVersionIdMarker;
            }
            return (response.Versions ?? new List<S3ObjectVersion>()).Select(v =>
            {
                S3ObjectItemConstruct version = Item(v);
                version.IsDeleteMarker = v.IsDeleteMarker;
                version.IsLatest = v.IsLatest;
                version.VersionId = v.VersionId;
                return version;
            }).ToList();
        }

        private GetObjectResponse GetObject(string bucketName, string key, string versionId) =>
            Call(() => client.GetObject(new GetObjectRequest { BucketName = bucketName, Key = key, VersionId = Value(versionId) }));

        private static S3ObjectItemConstruct Item(S3Object o) => new S3ObjectItemConstruct
        {
            KeyName = o.Key,
            LastModified = o.LastModified,
            ETag = o.ETag,
            Size = o.Size,
            Owner = o.Owner?.DisplayName,
            StorageClass = o.StorageClass?.Value
        };

        private static S3ObjectItemConstruct Item(GetObjectResponse response, string key) => new S3ObjectItemConstruct
        {
            KeyName = key,
            LastModified = response.LastModified,
            ETag = response.ETag,
            Size = response.ContentLength,
            ContentType = response.Headers.ContentType,
            StorageClass = response.StorageClass?.Value,
            VersionId = response.VersionId,
            AmazonId2 = Id2(response),
            Headers = string.Join("; ", response.Headers.Keys.Select(k => k + "=" + response.Headers[k])),
            Metadata = string.Join("; ", response.Metadata.Keys.Select(k => k + "=" + response.Metadata[k]))
        };

        private void AddMetadata(MetadataCollection metadata)
        {
            if (Metadata == null) return;
            foreach (string name in Metadata) metadata.Add(name, Metadata[name]);
        }

        private static string Join(NameValueCollection values) =>
            values == null ? string.Empty : string.Join("; ", values.AllKeys.Select(k => k + "=" + values[k]));

        private static string Id2(AmazonWebServiceResponse response) =>
            response.ResponseMetadata?.Metadata != null && response.ResponseMetadata.Metadata.TryGetValue("x-amz-id-2", out string id) ? id : null;

        /// <summary>An enum name as S3 spells it: PublicRead is public-read, USEast1 is us-east-1.</summary>
        private static string Hyphenate(string name) =>
            Regex.Replace(name, "(?<=[a-z])(?=[A-Z0-9])|(?<=[A-Z])(?=[A-Z][a-z])", "-").ToLowerInvariant();

        private static string Value(string text) => string.IsNullOrEmpty(text) ? null : text;

        private static MfaCodes Mfa(string codes)
        {
            if (string.IsNullOrEmpty(codes)) return null;
            string[] parts = codes.Split(new[] { ' ' }, 2);
            return new MfaCodes { SerialNumber = parts[0], AuthenticationValue = parts.Length > 1 ? parts[1] : string.Empty };
        }

        private static string Grantee(string user) =>
            user.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? $"uri=\"{user}\""
            : user.Contains("@") ? $"emailAddress=\"{user}\""
            : $"id=\"{user}\"";

        private static T Call<T>(Func<T> call) => AmazonConnection.Call(call, ErrorCodes);
    }
}

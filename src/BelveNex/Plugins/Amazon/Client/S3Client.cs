/*
 * Maps the S3 steps' arguments onto AWS SDK request objects, sends each one through Call, and
 * copies the SDK responses into construct objects. ConnectToAmazon builds the client and attaches
 * a BeforeRequestEvent handler that reads the Headers property as each request goes out, so
 * Headers set after connecting still apply. Metadata is copied into puts and copies when their
 * requests are built. Optional strings pass through GetValueOrNull so that empty ones leave SDK
 * fields unset. The listing methods return one page at a time through ref markers, except
 * GetObjectsFilter, which walks every page itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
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
using BelveNex.Resources.Plugins.Amazon;

namespace BelveNex.Plugins.Amazon.Client
{
    /// <summary>
    /// Runs the S3 steps' calls, sending the given Headers with every request and the given Metadata
    /// with puts and copies. A service error is rethrown with its code set to the name of the
    /// AmazonError member that stands for it; a local file that is missing is raised as AS7004.
    /// </summary>
    public class S3Client
    {
        /// <summary>
        /// Two bucket-exists codes share one member, so either reply surfaces as the same error;
        /// matching ignores case.
        /// </summary>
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

        /// <summary>
        /// Set by ConnectToAmazon and read by every operation, so that method must run first.
        /// </summary>
        private AmazonS3Client client;

        /// <summary>
        /// Read by the request handler on every request, and a null value adds nothing. PutObject
        /// and CopyObject also echo it into the constructs they return.
        /// </summary>
        public NameValueCollection Headers { get; set; }
        /// <summary>
        /// Copied into PutObject and CopyObject requests by AddMetadata; a null value adds nothing.
        /// </summary>
        public NameValueCollection Metadata { get; set; }

        /// <summary>
        /// With a service URL, addresses buckets by path and signs for the URL's region, else us-east-1.
        /// </summary>
        public void ConnectToAmazon(S3ConfigConstruct config)
        {
            AmazonS3Config s3Config = AmazonConnection.Configure(new AmazonS3Config(), config);
            if (!string.IsNullOrEmpty(config.ServiceURL))
            {
                s3Config.ForcePathStyle = true;
                string region = AWSSDKUtils.DetermineRegion(config.ServiceURL);
                s3Config.AuthenticationRegion = region != null ? region : "us-east-1";
            }
            // Only the exact string "HTTP" turns plain HTTP on; any other value, including "http",
            // keeps HTTPS.
            s3Config.UseHttp = config.CommunicationProtocol == "HTTP";
            client = new AmazonS3Client(AmazonConnection.Credentials(config), s3Config);
            // The handler closes over this instance, so it sees the Headers value current at each
            // request rather than the one at connect time.
            client.BeforeRequestEvent += (sender, e) =>
            {
                WebServiceRequestEventArgs request = e as WebServiceRequestEventArgs;
                if (Headers != null && request != null)
                {
                    foreach (string name in Headers)
                    {
                        // Assigning by name replaces any header the SDK already set under that
                        // name. A name that holds several values in the NameValueCollection is
                        // sent as their comma-joined string.
                        request.Headers[name] = Headers[name];
                    }
                }
            };
        }

        public List<BucketConstruct> GetBuckets()
        {
            // A null Buckets list yields an empty result rather than an error.
            List<S3Bucket> buckets = Call(() => client.ListBuckets(new ListBucketsRequest())).Buckets;
            var result = new List<BucketConstruct>();
            if (buckets != null)
            {
                foreach (S3Bucket bucket in buckets)
                {
                    result.Add(new BucketConstruct { BucketName = bucket.BucketName, CreationDate = bucket.CreationDate });
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a bucket in the region an S3Regions name stands for.
        /// </summary>
        public void CreateBucket(string bucketName, string region)
        {
            // The S3Regions name becomes the S3 region id; for example, "EUWest1" becomes
            // "eu-west-1" through Hyphenate.
            string regionId = Hyphenate(region);
            // Setting UseClientRegion to false stops the SDK from supplying the client's own
            // region as the bucket location.
            var request = new PutBucketRequest { BucketName = bucketName, UseClientRegion = false };
            // us-east-1 is sent with no region name, since S3 gives the default region no location
            // constraint.
            if (regionId != "us-east-1")
            {
                request.BucketRegionName = regionId;
            }
            Call(() => client.PutBucket(request));
        }

        public void DeleteBucket(string bucketName)
        {
            Call(() => client.DeleteBucket(new DeleteBucketRequest { BucketName = bucketName }));
        }

        public S3ObjectItemConstruct PutObject(S3ObjectRequestConstruct item)
        {
            bool isFile = !string.IsNullOrEmpty(item.FilePath);
            // A named file is checked before anything is sent, so a wrong path fails as AS7004
            // with no request made.
            if (isFile && !File.Exists(item.FilePath))
            {
                throw new AmazonS3Exception(string.Format(R.ErrorS3FileNotExist_f, item.FilePath)) { ErrorCode = AmazonError.AS7004.ToString() };
            }
            var request = new PutObjectRequest
            {
                BucketName = item.BucketName,
                Key = item.Key,
                ContentType = GetValueOrNull(item.ContentType),
                CannedACL = S3CannedACL.FindValue(Hyphenate(item.CannedACL)),
                StorageClass = S3StorageClass.FindValue(item.AWSStorageClass),
                Timeout = TimeSpan.FromMilliseconds(item.Timeout)
            };
            if (isFile)
            {
                request.FilePath = item.FilePath;
            }
            else
            {
                // Without a file the body is sent, with a null body replaced by an empty string so
                // that the MD5 and size steps below have text to work on.
                request.ContentBody = item.ContentBody != null ? item.ContentBody : string.Empty;
            }
            // The literal "None" leaves server-side encryption off; any other value is looked up
            // as an SDK method name.
            if (item.AWSServerSideEncryption != "None")
            {
                request.ServerSideEncryptionMethod = ServerSideEncryptionMethod.FindValue(item.AWSServerSideEncryption);
            }
            if (item.GenerateMD5Digest)
            {
                using (MD5 md5 = MD5.Create())
                {
                    // The digest covers the exact bytes sent: either the whole file read into
                    // memory or the body's UTF-8 bytes. The base64 of the 16-byte hash goes in the
                    // Content-MD5 header.
                    byte[] content = isFile ? File.ReadAllBytes(item.FilePath) : Encoding.UTF8.GetBytes(request.ContentBody);
                    request.MD5Digest = Convert.ToBase64String(md5.ComputeHash(content));
                }
            }
            else
            {
                // A digest supplied by the caller is sent as given, or not at all when empty. A
                // digest that does not match the content comes back as BadDigest, which ErrorCodes
                // maps.
                request.MD5Digest = GetValueOrNull(item.MD5Digest);
            }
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
                AmazonId2 = GetAmazonId2(response),
                Headers = JoinNameValues(Headers),
                Metadata = JoinNameValues(Metadata)
            };
        }

        /// <summary>
        /// Lists every page of the filter's bucket and returns the keys the filter selects.
        /// </summary>
        public List<string> GetObjectsFilter(S3Filter filter)
        {
            var keys = new List<string>();
            // Only the bucket name goes into the request; the filter sees every key and decides
            // itself which ones to keep.
            var request = new ListObjectsRequest { BucketName = filter.BucketName };
            ListObjectsResponse response;
            do
            {
                response = Call(() => client.ListObjects(request));
                List<S3Object> objects = response.S3Objects != null ? response.S3Objects : new List<S3Object>();
                foreach (S3Object o in objects)
                {
                    // An object without a LastModified time is matched as if it had been modified
                    // at DateTime.MinValue.
                    if (filter.IsMatch(o.Key, o.LastModified != null ? o.LastModified.Value : DateTime.MinValue))
                    {
                        keys.Add(o.Key);
                    }
                }
                // When the reply carries no NextMarker, the next page starts after the last key
                // returned on this page.
                if (response.NextMarker != null)
                {
                    request.Marker = response.NextMarker;
                }
                else
                {
                    S3Object last = objects.Count > 0 ? objects[objects.Count - 1] : null;
                    request.Marker = last != null ? last.Key : null;
                }
            }
            while (response.IsTruncated == true);
            return keys;
        }

        public S3ObjectItemConstruct GetObjectInFile(string bucketName, string key, string versionId, string filePath)
        {
            using (GetObjectResponse response = GetObject(bucketName, key, versionId))
            {
                // The body is written to the file inside the using block, before the response is
                // disposed, and the item is built from that same response.
                response.WriteResponseStreamToFile(filePath);
                return CreateObjectItem(response, key);
            }
        }

        public S3ObjectItemConstruct GetObjectInString(string bucketName, string key, string versionId, ref string result)
        {
            using (GetObjectResponse response = GetObject(bucketName, key, versionId))
            using (var reader = new StreamReader(response.ResponseStream))
            {
                // The whole body is read as text; StreamReader decodes UTF-8 by default and
                // honours a byte-order mark.
                result = reader.ReadToEnd();
                return CreateObjectItem(response, key);
            }
        }

        public S3ObjectItemConstruct CopyObject(S3CopyObjectRequestConstruct item)
        {
            var request = new CopyObjectRequest
            {
                SourceBucket = item.SourceBucket,
                SourceKey = item.SourceKey,
                SourceVersionId = GetValueOrNull(item.SourceVersionId),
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
                AmazonId2 = GetAmazonId2(response),
                Headers = JoinNameValues(Headers),
                Metadata = JoinNameValues(Metadata)
            };
        }

        /// <summary>
        /// Deletes a key (or one version); mfaCodes is "serial code" for MFA delete.
        /// </summary>
        public void DeleteObject(string bucketName, string key, string versionId, string mfaCodes)
        {
            // CreateMfaCodes splits "serial code" at the first space. An empty string sends no
            // MFA, and an empty version id is left out.
            Call(() => client.DeleteObject(new DeleteObjectRequest { BucketName = bucketName, Key = key, VersionId = GetValueOrNull(versionId), MfaCodes = CreateMfaCodes(mfaCodes) }));
        }

        /// <summary>
        /// The grants of the bucket, or of the key (and version) when a key is given.
        /// </summary>
        public List<S3ACLConstruct> GetACL(string bucketName, string key, string versionId)
        {
            List<S3Grant> grants = string.IsNullOrEmpty(key)
                ? Call(() => client.GetBucketAcl(new GetBucketAclRequest { BucketName = bucketName })).Grants
                : Call(() => client.GetObjectAcl(new GetObjectAclRequest { BucketName = bucketName, Key = key, VersionId = GetValueOrNull(versionId) })).Grants;
            var acl = new List<S3ACLConstruct>();
            if (grants != null)
            {
                foreach (S3Grant g in grants)
                {
                    acl.Add(new S3ACLConstruct
                    {
                        User = g.Grantee.CanonicalUser != null ? g.Grantee.CanonicalUser : g.Grantee.URI != null ? g.Grantee.URI : g.Grantee.EmailAddress,
                        Permission = g.Permission != null ? g.Permission.Value : null
                    });
                }
            }
            return acl;
        }

        /// <summary>
        /// Sets the canned ACL when one is named, else the listed grants; these go as x-amz-grant-*
        /// headers, which S3 takes in place of an owner and grant list.
        /// </summary>
        public void SetACL(S3SetACLRequestConstruct item)
        {
            // Hyphenate turns the ACL name into S3's spelling. An empty name means no canned ACL,
            // and the listed grants are used instead.
            S3CannedACL canned = string.IsNullOrEmpty(item.CannedACL) ? null : S3CannedACL.FindValue(Hyphenate(item.CannedACL));
            // Builds one permission's header value from the users whose flag the given test
            // selects. With a canned ACL it returns null for every permission, so only the ACL is
            // sent.
            Func<Func<S3ACLConstruct, bool>, string> grantees = given =>
            {
                if (canned != null)
                {
                    return null;
                }
                var users = new List<string>();
                foreach (S3ACLConstruct a in item.ACL)
                {
                    if (given(a))
                    {
                        // A user can appear under several permissions, with one entry for each
                        // flag set.
                        users.Add(FormatGrantee(a.User));
                    }
                }
                return GetValueOrNull(string.Join(", ", users));
            };
            string fullControl = grantees(a => a.FullControl), read = grantees(a => a.Read), write = grantees(a => a.Write);
            string readACP = grantees(a => a.Read_ACP), writeACP = grantees(a => a.Write_ACP);
            // With no key the bucket's ACL is set; with a key, that object's (and version's) ACL
            // is set.
            if (string.IsNullOrEmpty(item.Key))
                Call(() => client.PutBucketAcl(new PutBucketAclRequest { BucketName = item.BucketName, ACL = canned, GrantFullControl = fullControl, GrantRead = read, GrantWrite = write, GrantReadACP = readACP, GrantWriteACP = writeACP }));
            else
                Call(() => client.PutObjectAcl(new PutObjectAclRequest { BucketName = item.BucketName, Key = item.Key, VersionId = GetValueOrNull(item.VersionId), ACL = canned, GrantFullControl = fullControl, GrantRead = read, GrantWrite = write, GrantReadACP = readACP, GrantWriteACP = writeACP }));
        }

        /// <summary>
        /// The bucket's region; S3 gives none for us-east-1.
        /// </summary>
        public string GetBucketLocation(string bucketName)
        {
            S3Region region = Call(() => client.GetBucketLocation(new GetBucketLocationRequest { BucketName = bucketName })).Location;
            string location = region != null ? region.Value : null;
            // A null or empty location is reported as us-east-1, so callers get a region id in
            // every case.
            return string.IsNullOrEmpty(location) ? "us-east-1" : location;
        }

        public string GetBucketVersioning(string bucketName)
        {
            S3BucketVersioningConfig config = Call(() => client.GetBucketVersioning(new GetBucketVersioningRequest { BucketName = bucketName })).VersioningConfig;
            // A bucket that has no versioning status is reported as an empty string.
            if (config != null && config.Status != null && config.Status.Value != null)
            {
                return config.Status.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets Enabled or Suspended; enableMfaDelete is "", "enabled" or "disabled".
        /// </summary>
        public void SetBucketVersioning(string bucketName, string status, string mfaCodes, string enableMfaDelete)
        {
            var config = new S3BucketVersioningConfig { Status = VersionStatus.FindValue(status) };
            // An empty string leaves EnableMfaDelete unset; any value other than "enabled" turns
            // MFA delete off.
            if (enableMfaDelete != string.Empty)
            {
                config.EnableMfaDelete = enableMfaDelete == "enabled";
            }
            Call(() => client.PutBucketVersioning(new PutBucketVersioningRequest { BucketName = bucketName, VersioningConfig = config, MfaCodes = CreateMfaCodes(mfaCodes) }));
        }

        /// <summary>
        /// A signed URL for the key; expires is a date, or empty for one hour from now.
        /// </summary>
        public string GetPreSignedUrl(string bucketName, string key, string protocol, string httpVerb, string expires)
        {
            // The URL is signed locally by the SDK and not wrapped in Call, so errors here are not
            // mapped through ErrorCodes.
            return client.GetPreSignedURL(new GetPreSignedUrlRequest
            {
                BucketName = bucketName,
                Key = key,
                Protocol = protocol == "HTTP" ? Protocol.HTTP : Protocol.HTTPS,
                Verb = (HttpVerb)Enum.Parse(typeof(HttpVerb), httpVerb),
                Expires = expires == string.Empty ? DateTime.Now.AddHours(1) : Convert.ToDateTime(expires)
            });
        }

        /// <summary>
        /// One page of keys; nextMarker is where the next page starts, or empty after the last.
        /// </summary>
        public List<S3ObjectItemConstruct> ListObjects(S3ListRequestConstruct item, ref string nextMarker)
        {
            var request = new ListObjectsRequest { BucketName = item.BucketName, Prefix = GetValueOrNull(item.Prefix), Marker = GetValueOrNull(item.KeyMarker), Delimiter = GetValueOrNull(item.Delimiter) };
            // A MaxKeys of zero or less is not set, so S3 applies its own page size.
            if (item.MaxKeys > 0)
            {
                request.MaxKeys = item.MaxKeys;
            }
            ListObjectsResponse response = Call(() => client.ListObjects(request));
            List<S3Object> objects = response.S3Objects != null ? response.S3Objects : new List<S3Object>();
            // A null IsTruncated counts as the last page, which sets the marker to empty.
            if (response.IsTruncated == true)
            {
                if (response.NextMarker != null)
                {
                    nextMarker = response.NextMarker;
                }
                else
                {
                    // Without a NextMarker, the last key of this page becomes the marker. A
                    // truncated page with no objects, for example one holding only common
                    // prefixes, gives an empty marker.
                    S3Object last = objects.Count > 0 ? objects[objects.Count - 1] : null;
                    nextMarker = last != null && last.Key != null ? last.Key : string.Empty;
                }
            }
            else
            {
                nextMarker = string.Empty;
            }
            // Only objects are mapped; common prefixes returned with a delimiter are not in the
            // result.
            var items = new List<S3ObjectItemConstruct>();
            foreach (S3Object o in objects)
            {
                items.Add(CreateObjectItem(o));
            }
            return items;
        }

        /// <summary>
        /// One page of versions; the markers are where the next page starts, or empty after the last.
        /// </summary>
        public List<S3ObjectItemConstruct> ListVersions(S3ListRequestConstruct item, ref string nextKeyMarker, ref string nextVersionMarker)
        {
            var request = new ListVersionsRequest { BucketName = item.BucketName, Prefix = GetValueOrNull(item.Prefix), KeyMarker = GetValueOrNull(item.KeyMarker), VersionIdMarker = GetValueOrNull(item.VersionIdMarker), Delimiter = GetValueOrNull(item.Delimiter) };
            if (item.MaxKeys > 0)
            {
                request.MaxKeys = item.MaxKeys;
            }
            ListVersionsResponse response = Call(() => client.ListVersions(request));
            // On the last page neither ref marker is written, so each keeps the value the caller
            // passed in.
            if (response.IsTruncated == true)
            {
                nextKeyMarker = response.NextKeyMarker;
                nextVersionMarker = response.NextVersionIdMarker;
            }
            var versions = new List<S3ObjectItemConstruct>();
            if (response.Versions != null)
            {
                foreach (S3ObjectVersion v in response.Versions)
                {
                    // S3ObjectVersion derives from S3Object, so the S3Object overload fills the
                    // shared fields and the version fields are set afterwards.
                    S3ObjectItemConstruct version = CreateObjectItem(v);
                    version.IsDeleteMarker = v.IsDeleteMarker;
                    version.IsLatest = v.IsLatest;
                    version.VersionId = v.VersionId;
                    versions.Add(version);
                }
            }
            return versions;
        }

        private GetObjectResponse GetObject(string bucketName, string key, string versionId)
        {
            // The response holds an open body stream, and both callers dispose of it with using.
            return Call(() => client.GetObject(new GetObjectRequest { BucketName = bucketName, Key = key, VersionId = GetValueOrNull(versionId) }));
        }

        private static S3ObjectItemConstruct CreateObjectItem(S3Object o)
        {
            return new S3ObjectItemConstruct
            {
                KeyName = o.Key,
                LastModified = o.LastModified,
                ETag = o.ETag,
                Size = o.Size,
                Owner = o.Owner != null ? o.Owner.DisplayName : null,
                StorageClass = o.StorageClass != null ? o.StorageClass.Value : null
            };
        }

        private static S3ObjectItemConstruct CreateObjectItem(GetObjectResponse response, string key)
        {
            var headers = new List<string>();
            // Header and metadata pairs are flattened to "name=value" text joined by "; ".
            foreach (string name in response.Headers.Keys)
            {
                headers.Add(name + "=" + response.Headers[name]);
            }
            var metadata = new List<string>();
            foreach (string name in response.Metadata.Keys)
            {
                metadata.Add(name + "=" + response.Metadata[name]);
            }
            return new S3ObjectItemConstruct
            {
                KeyName = key,
                LastModified = response.LastModified,
                ETag = response.ETag,
                Size = response.ContentLength,
                ContentType = response.Headers.ContentType,
                StorageClass = response.StorageClass != null ? response.StorageClass.Value : null,
                VersionId = response.VersionId,
                AmazonId2 = GetAmazonId2(response),
                Headers = string.Join("; ", headers),
                Metadata = string.Join("; ", metadata)
            };
        }

        private void AddMetadata(MetadataCollection metadata)
        {
            if (Metadata == null)
            {
                return;
            }
            foreach (string name in Metadata)
            {
                // Each name is added with the value string from the NameValueCollection indexer,
                // with several values under one name joined by commas.
                metadata.Add(name, Metadata[name]);
            }
        }

        private static string JoinNameValues(NameValueCollection values)
        {
            if (values == null)
            {
                return string.Empty;
            }
            var pairs = new List<string>();
            foreach (string name in values.AllKeys)
            {
                // AllKeys keeps insertion order, so the text lists names as they were added; for
                // example, a=1 and b=2 give "a=1; b=2".
                pairs.Add(name + "=" + values[name]);
            }
            return string.Join("; ", pairs);
        }

        private static string GetAmazonId2(AmazonWebServiceResponse response)
        {
            string id;
            // The x-amz-id-2 request id is taken from the response metadata when it is present;
            // otherwise the result is null.
            if (response.ResponseMetadata != null && response.ResponseMetadata.Metadata != null && response.ResponseMetadata.Metadata.TryGetValue("x-amz-id-2", out id))
            {
                return id;
            }
            return null;
        }

        /// <summary>
        /// An enum name as S3 spells it: PublicRead is public-read, USEast1 is us-east-1.
        /// </summary>
        private static string Hyphenate(string name)
        {
            // The first lookaround splits a lower-case letter from a following capital or digit.
            // The second splits a run of capitals before its last capital when a lower-case letter
            // follows. So "USEast1" becomes "US-East1", then "US-East-1", and is then lower-cased.
            return Regex.Replace(name, "(?<=[a-z])(?=[A-Z0-9])|(?<=[A-Z])(?=[A-Z][a-z])", "-").ToLowerInvariant();
        }

        private static string GetValueOrNull(string text)
        {
            // Empty strings become null so the SDK treats the field as unset instead of sending an
            // empty value.
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static MfaCodes CreateMfaCodes(string codes)
        {
            if (string.IsNullOrEmpty(codes))
            {
                return null;
            }
            // The string is split at most once. "SERIAL 123456" gives a serial and a code, "a b c"
            // keeps "b c" as the code, and a string with no space gives an empty code.
            string[] parts = codes.Split(new[] { ' ' }, 2);
            return new MfaCodes { SerialNumber = parts[0], AuthenticationValue = parts.Length > 1 ? parts[1] : string.Empty };
        }

        private static string FormatGrantee(string user)
        {
            // The prefix test comes first, so a URI containing "@" is still a uri grantee. Any
            // other user with "@" is an e-mail address, and the rest are canonical ids.
            if (user.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return string.Format("uri=\"{0}\"", user);
            }
            if (user.Contains("@"))
            {
                return string.Format("emailAddress=\"{0}\"", user);
            }
            return string.Format("id=\"{0}\"", user);
        }

        private static T Call<T>(Func<T> call)
        {
            // The lambda captures the instance's client, and AmazonConnection.Call runs it with
            // the ErrorCodes map.
            return AmazonConnection.Call(call, ErrorCodes);
        }
    }
}

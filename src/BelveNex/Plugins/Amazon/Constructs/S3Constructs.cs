using System;
using System.Collections.Generic;

namespace BelveNex.Plugins.Amazon.Constructs
{
    /// <summary>
    /// A request header a step sends.
    /// </summary>
    public class Header
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// An item of user metadata a step stores with an object.
    /// </summary>
    public class MetaData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace BelveNex.Plugins.Amazon.Constructs.S3
{
    /// <summary>
    /// The shared connection settings plus the protocol (HTTP or HTTPS) when no service URL is given.
    /// </summary>
    public class S3ConfigConstruct : ConfigConstruct
    {
        public string CommunicationProtocol { get; set; }
    }

    public class BucketConstruct
    {
        public string BucketName { get; set; }
        public DateTime? CreationDate { get; set; }
    }

    /// <summary>
    /// An object or object version as a call returned it; Headers and Metadata read "name=value; ...".
    /// </summary>
    public class S3ObjectItemConstruct
    {
        public string KeyName { get; set; }
        public DateTime? LastModified { get; set; }
        public long? Size { get; set; }
        public string ETag { get; set; }
        public string Owner { get; set; }
        public string StorageClass { get; set; }
        public string ContentType { get; set; }
        public string VersionId { get; set; }
        public string SourceVersionId { get; set; }
        public string AmazonId2 { get; set; }
        public string Headers { get; set; }
        public string Metadata { get; set; }
        public bool? IsDeleteMarker { get; set; }
        public bool? IsLatest { get; set; }
    }

    /// <summary>
    /// A put: a local file (FilePath) or text (ContentBody); ACL, storage class and encryption by
    /// name; Timeout in milliseconds.
    /// </summary>
    public class S3ObjectRequestConstruct
    {
        public string BucketName { get; set; }
        public string Key { get; set; }
        public string FilePath { get; set; }
        public string ContentBody { get; set; }
        public string ContentType { get; set; }
        public string MD5Digest { get; set; }
        public bool GenerateMD5Digest { get; set; }
        public string CannedACL { get; set; }
        public string AWSStorageClass { get; set; }
        public string AWSServerSideEncryption { get; set; }
        public int Timeout { get; set; }
    }

    /// <summary>
    /// One page of a listing; MaxKeys 0 leaves the service's page size.
    /// </summary>
    public class S3ListRequestConstruct
    {
        public string BucketName { get; set; }
        public string Prefix { get; set; }
        public string KeyMarker { get; set; }
        public string VersionIdMarker { get; set; }
        public string Delimiter { get; set; }
        public int MaxKeys { get; set; }
    }

    /// <summary>
    /// A copy; Directive is COPY or REPLACE, Timeout in milliseconds.
    /// </summary>
    public class S3CopyObjectRequestConstruct
    {
        public string SourceBucket { get; set; }
        public string SourceKey { get; set; }
        public string DestinationBucket { get; set; }
        public string DestinationKey { get; set; }
        public string Directive { get; set; }
        public string CannedACL { get; set; }
        public string SourceVersionId { get; set; }
        public int Timeout { get; set; }
    }

    /// <summary>
    /// A grant: the user (canonical id, e-mail address or group URI) and the permissions given.
    /// </summary>
    public class S3ACLConstruct
    {
        public string User { get; set; }
        public string Permission { get; set; }
        public bool FullControl { get; set; }
        public bool Read { get; set; }
        public bool Write { get; set; }
        public bool Read_ACP { get; set; }
        public bool Write_ACP { get; set; }
    }

    /// <summary>
    /// The ACL of a bucket, or of a key when Key is set: the canned ACL when given, else the grants.
    /// </summary>
    public class S3SetACLRequestConstruct
    {
        public string BucketName { get; set; }
        public string Key { get; set; }
        public string VersionId { get; set; }
        public string CannedACL { get; set; }
        public string OwnerID { get; set; }
        public string DisplayName { get; set; }
        public List<S3ACLConstruct> ACL { get; set; }
    }
}

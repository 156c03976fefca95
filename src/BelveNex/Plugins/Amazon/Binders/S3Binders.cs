/*
 * Holds the settings of each S3 step as plain properties for the Activity types that name these
 * binders. A local SessionBinder derives from the shared one and hides its name within this
 * namespace, so every binder here carries the URL protocol and header list. Bucket, key and filter
 * bases build on it, and the filter base adds case, exclude and date options for steps over many
 * keys or files. Enums give fixed choices, each defaulting to its first member, and R-prefixed
 * properties return stored text through Expand, or through ExpandInt for numbers.
 */
using System.Collections.Generic;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.S3;

namespace BelveNex.Plugins.Amazon.Binders.S3
{
    /// <summary>
    /// HTTPS is the zero member, so a new binder's URLProtocol starts as HTTPS.
    /// </summary>
    public enum ProtocolOption { HTTPS, HTTP }

    /// <summary>
    /// Regions a bucket can be created in; each name stands for its region id (USEast1 is us-east-1).
    /// </summary>
    public enum S3Regions { USEast1, USEast2, USWest1, USWest2, EUWest1, EUWest2, EUCentral1, APSouth1, APSoutheast1, APSoutheast2, APNortheast1, SAEast1, CACentral1 }

    /// <summary>
    /// Canned ACLs; each name stands for its S3 name (PublicRead is public-read).
    /// </summary>
    public enum ACLOptions { Private, PublicRead, PublicReadWrite, AuthenticatedRead, BucketOwnerRead, BucketOwnerFullControl }

    /// <summary>
    /// As with every enum here, the first member is zero and so is the starting value: COPY for
    /// copies, STANDARD storage and None encryption for puts, GET for presigned URLs and Enabled
    /// for versioning.
    /// </summary>
    public enum MetaDataOptions { COPY, REPLACE }

    public enum AWSStorageClass { STANDARD, REDUCED_REDUNDANCY, STANDARD_IA, ONEZONE_IA, INTELLIGENT_TIERING, GLACIER }

    public enum AWSServerSideEncryption { None, AES256 }

    public enum HTTPOptions { GET, PUT, HEAD, DELETE }

    public enum Versions { Enabled, Suspended }

    /// <summary>
    /// MFA delete to set with the versioning state; False leaves it as it is.
    /// </summary>
    public enum MFADeleteCode { False, Enabled, Disabled }

    /// <summary>
    /// A file attribute a put's file search asks for: any, set or clear.
    /// </summary>
    public enum AttributeOption { Any, Set, Clear }

    /// <summary>
    /// The connection settings of an S3 step: the shared ones, the protocol and the headers to send.
    /// </summary>
    public class SessionBinder : Binders.SessionBinder
    {
        public ProtocolOption URLProtocol { get; set; }
        /// <summary>
        /// Starts as an empty list, so headers can be added without a null check.
        /// </summary>
        public List<Header> ItemAttribute { get; set; } = new List<Header>();
    }

    public class CreateSessionBinder : SessionBinder { }

    public class BucketBinder : SessionBinder
    {
        public string BucketName { get; set; }
        public string RBucketName { get { return Expand(BucketName); } }
    }

    public class KeyBinder : BucketBinder
    {
        public string KeyName { get; set; }
        public string RKeyName { get { return Expand(KeyName); } }
    }

    /// <summary>
    /// A date a key or file must be older or newer than.
    /// </summary>
    public class DateTimeCondition
    {
        /// <summary>
        /// The date is stored as an expression string, with no parsed form here.
        /// </summary>
        public string DateTimeExpression { get; set; }
    }

    /// <summary>
    /// A step on the keys (or files) that a mask and its filter select.
    /// </summary>
    public class FilterBinder : KeyBinder
    {
        public bool MatchCase { get; set; }
        public string ExcludeMask { get; set; }
        public string ExcludeRegularExpression { get; set; }
        public DateTimeCondition IfOlderThan { get; set; }
        /// <summary>
        /// HasIfOlderThan and HasIfNewerThan are true just when their condition object is not null,
        /// so a step can tell a missing limit by null.
        /// </summary>
        public bool HasIfOlderThan { get { return IfOlderThan != null; } }
        public DateTimeCondition IfNewerThan { get; set; }
        public bool HasIfNewerThan { get { return IfNewerThan != null; } }
    }

    /// <summary>
    /// The file attributes a put's file search asks for, used when AttributeFilter is set.
    /// </summary>
    public class FileAttributeOptions
    {
        /// <summary>
        /// Each of the six attribute settings starts at Any, the zero member.
        /// </summary>
        public string AttributeFilter { get; set; }
        public AttributeOption ReadOnly { get; set; }
        public AttributeOption Archive { get; set; }
        public AttributeOption System { get; set; }
        public AttributeOption Hidden { get; set; }
        public AttributeOption Compression { get; set; }
        public AttributeOption Encryption { get; set; }
    }

    public class ListBucketsBinder : SessionBinder
    {
        public string Dataset { get; set; }
        public string RDataset { get { return Expand(Dataset); } }
    }

    public class CreateBucketBinder : BucketBinder
    {
        public S3Regions Regions { get; set; }
    }

    public class DeleteBucketBinder : BucketBinder { }

    public class PutObjectBinder : FilterBinder
    {
        public List<MetaData> MetaDataAttribute { get; set; } = new List<MetaData>();
        public string ContentType { get; set; }
        public string MD5Digest { get; set; }
        public bool IsGenerateMD5 { get; set; }
        public string Timeout { get; set; }
        /// <summary>
        /// The timeout is text read as an int through ExpandInt.
        /// </summary>
        public int RTimeout { get { return ExpandInt(Timeout); } }
        public ACLOptions ACLOptions { get; set; }
        public AWSStorageClass AWSStorageClass { get; set; }
        public AWSServerSideEncryption AWSServerSideEncryption { get; set; }
        public string Dataset { get; set; }
        /// <summary>
        /// Files and Data both have expanded forms and are stored side by side with the IsFile
        /// flag.
        /// </summary>
        public bool IsFile { get; set; }
        public string Files { get; set; }
        public string RFiles { get { return Expand(Files); } }
        public string Data { get; set; }
        public string RData { get { return Expand(Data); } }
        public bool IncludeSubFolders { get; set; }
        /// <summary>
        /// Created along with the binder, so AttributesBinder is not null unless it is set to null.
        /// </summary>
        public FileAttributeOptions AttributesBinder { get; set; } = new FileAttributeOptions();
    }

    public class GetObjectBinder : FilterBinder
    {
        /// <summary>
        /// Get stores its version id, dataset, StoreFile and result variable as plain text, none
        /// with an expanded form.
        /// </summary>
        public string VersionID { get; set; }
        public string Dataset { get; set; }
        public bool IsStoreFile { get; set; }
        public string StoreFile { get; set; }
        public string ResultVariable { get; set; }
        public bool ValidateChecksum { get; set; }
        public bool OverwriteIfExist { get; set; }
        public bool OverwriteIfAtDestination { get; set; }
    }

    public class CopyObjectBinder : FilterBinder
    {
        public List<MetaData> MetaDataAttribute { get; set; } = new List<MetaData>();
        /// <summary>
        /// Only the destination bucket gets an expanded form; the destination key is stored as
        /// entered.
        /// </summary>
        public string DestinationKey { get; set; }
        public string DestinationBucket { get; set; }
        public string RDestinationBucket { get { return Expand(DestinationBucket); } }
        public ACLOptions ACLOptions { get; set; }
        public string SourceVersionID { get; set; }
        public string Dataset { get; set; }
        public string Timeout { get; set; }
        public int RTimeout { get { return ExpandInt(Timeout); } }
        public MetaDataOptions MetaDataOptions { get; set; }
    }

    public class DeleteObjectBinder : FilterBinder
    {
        public string VersionID { get; set; }
        /// <summary>
        /// The version id and MFA code are only stored, whereas SetBucketVersioningBinder has an
        /// expanded MFA code.
        /// </summary>
        public string MFACode { get; set; }
    }

    public class GetACLBinder : KeyBinder
    {
        public string Dataset { get; set; }
        public string RDataset { get { return Expand(Dataset); } }
        public string VersionID { get; set; }
    }

    public class SetACLBinder : KeyBinder
    {
        public string VersionID { get; set; }
        /// <summary>
        /// The canned choice, an owner with display name and a grant list are all stored together.
        /// Only the owner id and display name have expanded forms, and the grant list starts empty.
        /// </summary>
        public bool IscannedACL { get; set; }
        public ACLOptions ACLOptions { get; set; }
        public string OwnerID { get; set; }
        public string ROwnerID { get { return Expand(OwnerID); } }
        public string DisplayName { get; set; }
        public string RDisplayName { get { return Expand(DisplayName); } }
        public List<S3ACLConstruct> ACLListAttribute { get; set; } = new List<S3ACLConstruct>();
    }

    /// <summary>
    /// A step that reads one thing about a bucket into a variable.
    /// </summary>
    public class BucketVariableBinder : BucketBinder
    {
        /// <summary>
        /// Spelled ResulatVariable, as in the presigned-URL and list-object binders.
        /// </summary>
        public string ResulatVariable { get; set; }
        public string RResulatVariable { get { return Expand(ResulatVariable); } }
    }

    public class GetBucketLocationBinder : BucketVariableBinder { }

    public class GetBucketVersioningBinder : BucketVariableBinder { }

    public class SetBucketVersioningBinder : BucketBinder
    {
        public Versions Versions { get; set; }
        public string MFACode { get; set; }
        public string RMFACode { get { return Expand(MFACode); } }
        /// <summary>
        /// MFC starts at False, the zero member, and MFACode has an expanded form.
        /// </summary>
        public MFADeleteCode MFC { get; set; }
    }

    /// <summary>
    /// Derives from KeyBinder to get the key, so it declares its own result variable instead of
    /// inheriting BucketVariableBinder's.
    /// </summary>
    public class GetPresignedURLBinder : KeyBinder
    {
        /// <summary>
        /// ProtocolOptions is a field of its own, apart from the URLProtocol that every S3 binder
        /// inherits, and both start at HTTPS.
        /// </summary>
        public ProtocolOption ProtocolOptions { get; set; }
        public HTTPOptions HTTPOptions { get; set; }
        public string Expression { get; set; }
        public string ResulatVariable { get; set; }
        public string RResulatVariable { get { return Expand(ResulatVariable); } }
    }

    /// <summary>
    /// One page of a bucket's listing.
    /// </summary>
    public class ListBinder : BucketBinder
    {
        public string Dataset { get; set; }
        public string RDataset { get { return Expand(Dataset); } }
        public string Prefix { get; set; }
        public string Delimiter { get; set; }
        /// <summary>
        /// For paging, Marker is kept as text and MaxKey is read as an int through ExpandInt, while
        /// the prefix and delimiter are only stored.
        /// </summary>
        public string Marker { get; set; }
        public string MaxKey { get; set; }
        public int RMaxKey { get { return ExpandInt(MaxKey); } }
    }

    public class ListObjectsBinder : ListBinder
    {
        /// <summary>
        /// Stores only the variable's name, with no expanded form, unlike BucketVariableBinder.
        /// </summary>
        public string ResulatVariable { get; set; }
    }

    public class ListVersionsBinder : ListBinder
    {
        public string VersionID { get; set; }
        public string ResulatVariableNextMarker { get; set; }
        public string ResulatVariableVersionID { get; set; }
    }
}

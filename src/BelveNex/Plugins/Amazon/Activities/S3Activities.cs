/*
 * Ties each S3 step to its binder type through the generic Activity. Only the S3 binder namespace
 * is imported, so CreateSessionBinder here is the S3 one, which carries the URL protocol and
 * header list, and both session steps take it.
 */
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Activities.S3
{
    public class CreateSessionActivity : Activity<CreateSessionBinder> { }
    public class EndSessionActivity : Activity<CreateSessionBinder> { }
    public class ListBucketsActivity : Activity<ListBucketsBinder> { }
    public class CreateBucketActivity : Activity<CreateBucketBinder> { }
    public class DeleteBucketActivity : Activity<DeleteBucketBinder> { }
    public class PutObjectActivity : Activity<PutObjectBinder> { }
    public class GetObjectActivity : Activity<GetObjectBinder> { }
    public class ListObjectsActivity : Activity<ListObjectsBinder> { }
    public class ListVersionsActivity : Activity<ListVersionsBinder> { }
    public class CopyObjectActivity : Activity<CopyObjectBinder> { }
    public class DeleteObjectActivity : Activity<DeleteObjectBinder> { }
    /// <summary>
    /// The ACL and presigned-URL steps bind GetACLBinder, SetACLBinder and GetPresignedURLBinder,
    /// whose names keep ACL and URL in upper case.
    /// </summary>
    public class GetAclActivity : Activity<GetACLBinder> { }
    public class SetAclActivity : Activity<SetACLBinder> { }
    public class GetBucketLocationActivity : Activity<GetBucketLocationBinder> { }
    public class GetBucketVersioningActivity : Activity<GetBucketVersioningBinder> { }
    public class SetBucketVersioningActivity : Activity<SetBucketVersioningBinder> { }
    public class GetPresignedUrlActivity : Activity<GetPresignedURLBinder> { }
}

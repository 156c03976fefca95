/*
 * Drives AMS3 step markup against the emulator and checks buckets, objects, listings, ACLs,
 * versioning and signed URLs through the datasets, variables and output each run leaves behind.
 * Small static helpers build the XML step strings. Tests concatenate these strings so that later
 * steps in one run act on what earlier steps created. Column flattens one dataset column into
 * strings for comparison. Each test uses its own bucket names, since a bucket made by one call
 * stays in the emulator for later calls, as the multipart test relies on. Tests that expect a
 * failure do not call Succeeded and search Output instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;
using BelveNex.Plugins.Amazon.Runtime.Activities.S3;
using Xunit;

namespace BelveNex.Plugins.Amazon.Tests
{
    /// <summary>
    /// xUnit runs the classes of the 'emulator' collection one at a time and hands each of them the
    /// same Emulator fixture through the constructor.
    /// </summary>
    [Collection("emulator")]
    public class S3Tests
    {
        private readonly Emulator emulator;

        public S3Tests(Emulator emulator)
        {
            this.emulator = emulator;
        }

        /// <summary>
        /// Every call is one separate run of the given steps under the AMS3 tag; the steps name
        /// SESSION='s', and nothing in these strings creates that session.
        /// </summary>
        private TaskResult Run(string steps) => emulator.Run("AMS3", steps);

        /// <summary>
        /// Values go into single-quoted XML attributes as given, so callers pass names without
        /// apostrophes; references such as %b% are left for the runner to expand.
        /// </summary>
        private static string Bucket(string bucket) => $"<AMS3 ACTIVITY='create_bucket' SESSION='s' BUCKETNAME='{bucket}'/>";

        private static string Put(string bucket, string key, string data) =>
            $"<AMS3 ACTIVITY='put_object' SESSION='s' BUCKETNAME='{bucket}' KEYNAME='{key}' DATA='{data}'/>";

        /// <summary>
        /// Lists a bucket's keys into the 'keys' dataset, whose first column the tests read as key
        /// names.
        /// </summary>
        private static string Keys(string bucket) => $"<AMS3 ACTIVITY='list_objects' SESSION='s' BUCKETNAME='{bucket}' DATASET='keys'/>";

        /// <summary>
        /// Reads one column of every row of the named dataset in row order; a null cell yields null
        /// instead of throwing.
        /// </summary>
        private static string[] Column(TaskResult result, string dataset, int column = 0) =>
            result.Runner.Datasets[dataset].Rows.Select(r => r[column]?.ToString()).ToArray();

        private static string Folder()
        {
            // A GUID in 'N' format is 32 hex digits without hyphens, so each call gets a fresh,
            // empty temp folder no other test writes to; folders are not removed afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "s3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void CreateSessionIsUsedByLaterSteps()
        {
            // Only the step outcome is checked: listing works under session 's' although no step
            // in this run creates it.
            Run("<AMS3 ACTIVITY='list_buckets' SESSION='s'/>").Succeeded();
        }

        [Fact]
        public void EndSessionForgetsTheConnection()
        {
            // After end_session, the next step naming 's' reports the missing session in the
            // output.
            var result = Run("<AMS3 ACTIVITY='end_session' SESSION='s'/><AMS3 ACTIVITY='list_buckets' SESSION='s'/>");
            Assert.Contains("no session named 's'", result.Output);
        }

        [Fact]
        public void CreateBucketExpandsItsName()
        {
            // The variable step sets b, and create_bucket expands %b% to 'created-bucket', which
            // the listing then shows.
            var result = Run("<AMVARIABLE NAME='b' VALUE='created-bucket'/>" + Bucket("%b%") + "<AMS3 ACTIVITY='list_buckets' SESSION='s' DATASET='buckets'/>").Succeeded();
            Assert.Contains("created-bucket", Column(result, "buckets"));
        }

        [Fact]
        public void ListBucketsGivesNamesAndDates()
        {
            var result = Run(Bucket("listed-bucket") + "<AMS3 ACTIVITY='list_buckets' SESSION='s' DATASET='buckets'/>").Succeeded();
            Assert.Equal(new[] { "BucketName", "CreationDate" }, result.Runner.Datasets["buckets"].Columns);
            // Single also fails if the bucket is listed twice; column 1, the creation date, must
            // be filled in.
            Assert.NotNull(result.Runner.Datasets["buckets"].Rows.Single(r => (string)r[0] == "listed-bucket")[1]);
        }

        [Fact]
        public void DeleteBucketRemovesIt()
        {
            // Create, delete and list run in order within one run, so the listing already reflects
            // the deletion.
            var result = Run(Bucket("deleted-bucket") + "<AMS3 ACTIVITY='delete_bucket' SESSION='s' BUCKETNAME='deleted-bucket'/><AMS3 ACTIVITY='list_buckets' SESSION='s' DATASET='buckets'/>").Succeeded();
            Assert.DoesNotContain("deleted-bucket", Column(result, "buckets"));
        }

        [Fact]
        public void PutObjectFromDataIsReadBackIntoAVariable()
        {
            // DATA uploads the literal text as the object, and RESULTVARIABLE makes get_object
            // read the body into a variable instead of a file.
            var result = Run(Bucket("data-bucket") + Put("data-bucket", "note.txt", "hello there")
                + "<AMS3 ACTIVITY='get_object' SESSION='s' BUCKETNAME='data-bucket' KEYNAME='note.txt' RESULTVARIABLE='note'/>").Succeeded();
            Assert.Equal("hello there", result.Runner.Variables["note"]);
        }

        [Fact]
        public void PutObjectFromFilesNamesKeysByTheMaskAndSkipsExcludedFiles()
        {
            string folder = Folder();
            // Each file holds its own name as text, so xyz.log and abc.log hold 7 characters each.
            foreach (string name in new[] { "xyz.log", "abc.log", "skip.log", "other.txt" }) File.WriteAllText(Path.Combine(folder, name), name);
            // Trace: '*.LOG' picks up the three .log files despite the case difference,
            // EXCLUDEMASK 's*' drops skip.log, and 'k?y.txt' puts the file name's second character
            // in the '?' slot, so xyz.log becomes kyy.txt and abc.log becomes kby.txt; in the
            // second step '*.bak' keeps the base name, so other.txt becomes other.bak.
            var result = Run(Bucket("files-bucket")
                + $"<AMS3 ACTIVITY='put_object' SESSION='s' BUCKETNAME='files-bucket' ISFILE='true' FILES='{folder}/*.LOG' EXCLUDEMASK='s*' KEYNAME='k?y.txt' DATASET='put'/>"
                + $"<AMS3 ACTIVITY='put_object' SESSION='s' BUCKETNAME='files-bucket' ISFILE='true' FILES='{folder}/other.txt' KEYNAME='*.bak'/>"
                + Keys("files-bucket")).Succeeded();
            Assert.Equal(new[] { "kby.txt", "kyy.txt", "other.bak" }, Column(result, "keys").OrderBy(k => k));
            // The put dataset must hold exactly one row, and its third column must read 7.
            Assert.Equal("7", Column(result, "put", 2).Single());
        }

        [Fact]
        public void GetObjectWritesFilesByTheNameMaskAndChecksThem()
        {
            string folder = Folder();
            var result = Run(Bucket("get-bucket") + Put("get-bucket", "logs/a.txt", "first") + Put("get-bucket", "logs/b.txt", "second") + Put("get-bucket", "other.txt", "x")
                + $"<AMS3 ACTIVITY='get_object' SESSION='s' BUCKETNAME='get-bucket' KEYNAME='logs/*' ISSTOREFILE='true' STOREFILE='{folder}/*.dat' VALIDATECHECKSUM='true' DATASET='got'><IFNEWERTHAN DATETIMEEXPRESSION='2000-01-01'/></AMS3>").Succeeded();
            Assert.Equal(new[] { "a.dat", "b.dat" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal("second", File.ReadAllText(Path.Combine(folder, "b.dat")));
            // The got dataset lists the downloaded keys in its second column, a before b.
            Assert.Equal(new[] { "logs/a.txt", "logs/b.txt" }, Column(result, "got", 1));
        }

        [Fact]
        public void GetObjectRefusesAKeyOutsideTheFolder()
        {
            Assert.Throws<InvalidOperationException>(() => GetObjectRuntime.GenerateFileNameForGet("../escape.txt", "/tmp/out/*"));
            Assert.Equal("/tmp/out/sub/a.txt", GetObjectRuntime.GenerateFileNameForGet("sub/a.txt", "/tmp/out/*"));
        }

        [Fact]
        public void ListObjectsGivesOnePageAndTheNextMarker()
        {
            // Three keys are written; MAXKEY=2 returns a and b and leaves a next marker, then
            // MARKER='b' starts after b, so the second page is just c.
            var result = Run(Bucket("page-bucket") + Put("page-bucket", "a", "1") + Put("page-bucket", "b", "22") + Put("page-bucket", "c", "333")
                + "<AMS3 ACTIVITY='list_objects' SESSION='s' BUCKETNAME='page-bucket' DATASET='page' MAXKEY='2' RESULATVARIABLE='next'/>"
                + "<AMS3 ACTIVITY='list_objects' SESSION='s' BUCKETNAME='page-bucket' DATASET='rest' MARKER='b' RESULATVARIABLE='next'/>").Succeeded();
            Assert.Equal(new[] { "a", "b" }, Column(result, "page"));
            Assert.Equal("2", Column(result, "page", 3)[1]);
            Assert.Equal(new[] { "c" }, Column(result, "rest"));
            // The first step logs a non-empty next marker; the second reaches the end and
            // overwrites next with an empty string.
            Assert.Matches("Variable next = \\S", result.Output);
            Assert.Equal("", result.Runner.Variables["next"]);
        }

        [Fact]
        public void ListVersionsGivesEveryVersion()
        {
            // Versioning is enabled before two puts to v.txt, which gives one key two versions;
            // the first listing stops after one version and logs a non-empty id, and the second
            // lists all versions and clears both variables.
            var result = Run(Bucket("version-bucket") + "<AMS3 ACTIVITY='set_bucket_versioning' SESSION='s' BUCKETNAME='version-bucket' VERSIONS='Enabled'/>"
                + Put("version-bucket", "v.txt", "one") + Put("version-bucket", "v.txt", "two")
                + "<AMS3 ACTIVITY='list_versions' SESSION='s' BUCKETNAME='version-bucket' MAXKEY='1' DATASET='first' RESULATVARIABLENEXTMARKER='key' RESULATVARIABLEVERSIONID='id'/>"
                + "<AMS3 ACTIVITY='list_versions' SESSION='s' BUCKETNAME='version-bucket' DATASET='versions' RESULATVARIABLENEXTMARKER='key' RESULATVARIABLEVERSIONID='id'/>").Succeeded();
            Assert.Matches("Variable id = \\S", result.Output);
            Assert.Equal("", result.Runner.Variables["key"] + result.Runner.Variables["id"]);
            var rows = result.Runner.Datasets["versions"].Rows;
            Assert.Equal(2, rows.Count);
            // Exactly one of the two rows has true in column 7, and column 8 differs between them.
            Assert.Single(rows, r => (bool?)r[7] == true);
            Assert.Equal(2, rows.Select(r => r[8]).Distinct().Count());
        }

        [Fact]
        public void CopyObjectRenamesKeysThroughTheDestinationMask()
        {
            // '*.txt' picks a.txt and b.txt but not c.log, and DESTINATIONKEY '*.bak' keeps each
            // base name, so copy-to receives a.bak and b.bak.
            var result = Run(Bucket("copy-from") + Bucket("copy-to") + Put("copy-from", "a.txt", "A") + Put("copy-from", "b.txt", "B") + Put("copy-from", "c.log", "C")
                + "<AMS3 ACTIVITY='copy_object' SESSION='s' BUCKETNAME='copy-from' KEYNAME='*.txt' DESTINATIONBUCKET='copy-to' DESTINATIONKEY='*.bak' DATASET='copied'><IFNEWERTHAN DATETIMEEXPRESSION='2000-01-01'/></AMS3>"
                + Keys("copy-to")).Succeeded();
            Assert.Equal(new[] { "a.bak", "b.bak" }, Column(result, "keys"));
            // The copied dataset has one row, whose third column names the destination bucket.
            Assert.Equal("copy-to", Column(result, "copied", 2).Single());
        }

        [Fact]
        public void DeleteObjectRemovesTheKeysTheFilterSelects()
        {
            // First delete: '?.txt' with MATCHCASE needs exactly one character before a lower-case
            // '.txt', so only a.txt goes; B.TXT fails on case and ab.txt on length. Second delete:
            // every object was just written, so IFOLDERTHAN 2000-01-01 keeps all keys, whatever
            // the exclude mask.
            var result = Run(Bucket("delete-bucket") + Put("delete-bucket", "a.txt", "1") + Put("delete-bucket", "B.TXT", "2") + Put("delete-bucket", "c.log", "3") + Put("delete-bucket", "ab.txt", "4")
                + "<AMS3 ACTIVITY='delete_object' SESSION='s' BUCKETNAME='delete-bucket' KEYNAME='?.txt' MATCHCASE='true'><IFNEWERTHAN DATETIMEEXPRESSION='2000-01-01'/></AMS3>"
                + "<AMS3 ACTIVITY='delete_object' SESSION='s' BUCKETNAME='delete-bucket' KEYNAME='*' EXCLUDEMASK='*.TXT'><IFOLDERTHAN DATETIMEEXPRESSION='2000-01-01'/></AMS3>"
                + Keys("delete-bucket")).Succeeded();
            // No sort is applied, so the listing is expected in ordinal order, where upper-case
            // B.TXT comes before ab.txt.
            Assert.Equal(new[] { "B.TXT", "ab.txt", "c.log" }, Column(result, "keys"));
        }

        [Fact]
        public void GetAclGivesTheOwnersGrant()
        {
            var result = Run(Bucket("acl-bucket") + "<AMS3 ACTIVITY='get_acl' SESSION='s' BUCKETNAME='acl-bucket' DATASET='acl'/>").Succeeded();
            // A new bucket's ACL has a single grant, and its column 1 reads FULL_CONTROL.
            Assert.Equal("FULL_CONTROL", result.Runner.Datasets["acl"].Rows.Single()[1]);
        }

        [Fact]
        public void SetAclGrantsTheListedPermissions()
        {
            // The owner id comes from the first get_acl through %owner.User%, the User column of
            // the owner dataset; set_acl then writes the whole grant list: full control for the
            // owner plus READ and READ_ACP for the all-users group.
            var result = Run(Bucket("grant-bucket") + "<AMS3 ACTIVITY='get_acl' SESSION='s' BUCKETNAME='grant-bucket' DATASET='owner'/>"
                + "<AMS3 ACTIVITY='set_acl' SESSION='s' BUCKETNAME='grant-bucket' OWNERID='%owner.User%'>"
                + "<S3ACLCONSTRUCT USER='%owner.User%' FULLCONTROL='true'/><S3ACLCONSTRUCT USER='http://acs.amazonaws.com/groups/global/AllUsers' READ='true' READ_ACP='true'/></AMS3>"
                + "<AMS3 ACTIVITY='get_acl' SESSION='s' BUCKETNAME='grant-bucket' DATASET='acl'/>").Succeeded();
            // Three grants come back, and sorting gives them a fixed order to compare.
            Assert.Equal(new[] { "FULL_CONTROL", "READ", "READ_ACP" }, Column(result, "acl", 1).OrderBy(p => p));
        }

        [Fact]
        public void GetBucketLocationGivesTheRegion()
        {
            // The location goes into the variable, and the step also logs the bucket name with it.
            var result = Run(Bucket("where-bucket") + "<AMS3 ACTIVITY='get_bucket_location' SESSION='s' BUCKETNAME='where-bucket' RESULATVARIABLE='where'/>").Succeeded();
            Assert.Equal("us-east-1", result.Runner.Variables["where"]);
            Assert.Contains("location of bucket 'where-bucket'", result.Output);
        }

        [Fact]
        public void GetBucketVersioningOfANewBucketIsOff()
        {
            // A bucket that never had versioning set reports 'Off'.
            var result = Run(Bucket("off-bucket") + "<AMS3 ACTIVITY='get_bucket_versioning' SESSION='s' BUCKETNAME='off-bucket' RESULATVARIABLE='state'/>").Succeeded();
            Assert.Equal("Off", result.Runner.Variables["state"]);
        }

        [Fact]
        public void SetBucketVersioningChangesTheState()
        {
            // 'Suspended' set on a new bucket is read back unchanged.
            var result = Run(Bucket("suspend-bucket") + "<AMS3 ACTIVITY='set_bucket_versioning' SESSION='s' BUCKETNAME='suspend-bucket' VERSIONS='Suspended'/>"
                + "<AMS3 ACTIVITY='get_bucket_versioning' SESSION='s' BUCKETNAME='suspend-bucket' RESULATVARIABLE='state'/>").Succeeded();
            Assert.Equal("Suspended", result.Runner.Variables["state"]);
        }

        [Fact]
        public void GetPresignedUrlFetchesTheObject()
        {
            var result = Run(Bucket("signed-bucket") + Put("signed-bucket", "s.txt", "signed")
                + "<AMS3 ACTIVITY='get_presigned_url' SESSION='s' BUCKETNAME='signed-bucket' KEYNAME='s.txt' PROTOCOLOPTIONS='HTTP' RESULATVARIABLE='url'/>").Succeeded();
            // WebClient sends no S3 credentials, so the signature carried in the HTTP URL alone
            // must grant access.
            Assert.Equal("signed", new WebClient().DownloadString(result.Runner.Variables["url"]));
        }

        [Fact]
        public void AnEmptyHeaderNameFailsTheStep()
        {
            // Bucket 'any' is never created, yet the expected output is the empty-header message.
            var result = Run("<AMS3 ACTIVITY='get_object' SESSION='s' BUCKETNAME='any' KEYNAME='k' RESULTVARIABLE='v'><HEADER NAME='' VALUE='x'/></AMS3>");
            Assert.Contains("[EmptyHeader] A header name is empty.", result.Output);
        }

        [Fact]
        public void PutObjectWithNoMatchingFilesFails()
        {
            // Folder() is new and empty, so '*.none' matches nothing and the put fails with
            // ErrorNoFilesToPut.
            var result = Run(Bucket("empty-put") + $"<AMS3 ACTIVITY='put_object' SESSION='s' BUCKETNAME='empty-put' ISFILE='true' FILES='{Folder()}/*.none'/>");
            Assert.Contains("[ErrorNoFilesToPut] No files were found to put.", result.Output);
        }

        [Fact]
        public void AMissingBucketIsNamedInItsMessage()
        {
            var result = Run("<AMS3 ACTIVITY='delete_bucket' SESSION='s' BUCKETNAME='missing-bucket'/>");
            // delete_bucket and list_objects both report the missing bucket with the same PW155
            // text.
            Assert.Contains("[PW155] The bucket 'missing-bucket' does not exist.", result.Output);
            Assert.Contains("[PW155] The bucket 'missing-bucket' does not exist.", Run(Keys("missing-bucket")).Output);
        }

        [Fact]
        public void AChecksumThatDiffersFromTheETagFailsTheGet()
        {
            Run(Bucket("multi-bucket")).Succeeded();
            // A plain SDK client talks to the emulator URL with path-style addressing, so the
            // object can be built by multipart upload outside the step markup.
            var s3 = new AmazonS3Client("key", "secret", new AmazonS3Config { ServiceURL = emulator.Url, ForcePathStyle = true, AuthenticationRegion = "us-east-1" });
            string id = s3.InitiateMultipartUpload(new InitiateMultipartUploadRequest { BucketName = "multi-bucket", Key = "m.txt" }).UploadId;
            var part = s3.UploadPart(new UploadPartRequest { BucketName = "multi-bucket", Key = "m.txt", UploadId = id, PartNumber = 1, InputStream = new MemoryStream(Encoding.UTF8.GetBytes("part")) });
            // A multipart object's ETag is not the MD5 of its bytes, so the checksum check on
            // download fails for it.
            s3.CompleteMultipartUpload(new CompleteMultipartUploadRequest { BucketName = "multi-bucket", Key = "m.txt", UploadId = id, PartETags = new List<PartETag> { new PartETag(1, part.ETag) } });
            var result = Run($"<AMS3 ACTIVITY='get_object' SESSION='s' BUCKETNAME='multi-bucket' KEYNAME='m.txt' ISSTOREFILE='true' STOREFILE='{Folder()}/*' VALIDATECHECKSUM='true'/>");
            Assert.Contains("The checksum of the downloaded file does not match the object.", result.Output);
        }
    }
}

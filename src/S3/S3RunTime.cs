/*
 * Shared base for S3 step runtimes that builds or fetches the S3ConfigConstruct a step connects
 * with, and turns S3 failures into ActivityExceptions. A step either names a stored session or
 * carries its own credentials. GetS3Client picks between the two, from raw AmlParam values through
 * IsCustomConnection or from a binder's Mode, and uses CreateS3Client for the custom case.
 * GetS3Error is meant for catch blocks and throws on every path, so code after a call to it never
 * runs.
 */
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders.S3;
using BelveNex.Plugins.Amazon.Constructs.S3;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using BelveNex.Utilities.v11;
using Amazon;
using Amazon.S3;
using System;
using System.Text;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.S3
{
    public abstract class S3RunTime : ActivityRuntime
    {
        #region Protected / Public Methods
        /// <summary>
        /// Builds connection settings from named parameters. Every key except the two credential
        /// keys is read with string.Empty passed as GetString's default value.
        /// </summary>
        protected S3ConfigConstruct CreateS3Client(AmlParam p)
        {
            // The credential keys are read only when Has reports them present. A missing ACCESSKEY
            // or SECRETKEY leaves an empty string rather than calling GetString without a default.
            string accessKey = string.Empty;
            if (p.Has("ACCESSKEY"))
                accessKey = p.GetString("ACCESSKEY");
            string secretKey = string.Empty;
            if (p.Has("SECRETKEY"))
                secretKey = p.GetString("SECRETKEY");
            string serviceURL = p.GetString("SERVICEURL", string.Empty);
            string userAgent = p.GetString("USERAGENT", string.Empty);
            string maxErrorRetry = p.GetString("MAXERRORRETRY", string.Empty);
            string proxyHost = p.GetString("PROXYHOST", string.Empty);
            string proxyPort = p.GetString("PROXYPORT", string.Empty);
            string proxyUserName = p.GetString("PROXYUSER", string.Empty);
            string proxyPassword = p.GetString("PROXYPWD", string.Empty);
            string signatureMethod = p.GetString("SIGNMETHOD", string.Empty);
            string signatureVersion = p.GetString("SIGNVERSION", string.Empty);

            S3ConfigConstruct creds = new S3ConfigConstruct();
            creds.AccessKeyID = accessKey;
            creds.SecretAccessKeyID = secretKey;
            creds.ServiceURL = serviceURL;
            creds.UserAgent = userAgent;
            creds.MaxErrorRetry = maxErrorRetry;
            creds.ProxyHost = proxyHost;
            creds.ProxyPort = proxyPort;
            creds.ProxyUsername = proxyUserName;
            creds.ProxyPassword = proxyPassword;
            return creds;
        }
        /// <summary>
        /// Same mapping, taken from a SessionBinder's fields. This variant also fills
        /// CommunicationProtocol with the name produced by the binder's URLProtocol.ToString().
        /// </summary>
        protected S3ConfigConstruct CreateS3Client(SessionBinder binder)
        {
            S3ConfigConstruct creds = new S3ConfigConstruct();
            creds.AccessKeyID = binder.RAccessKey;
            creds.SecretAccessKeyID = binder.RSecretKey;
            creds.CommunicationProtocol = binder.URLProtocol.ToString();
            creds.ServiceURL = binder.ServiceUrl;
            creds.UserAgent = binder.UserAgent;
            creds.MaxErrorRetry = binder.MaxErrorRetry;
            creds.ProxyHost = binder.ProxyHost;
            creds.ProxyPort = binder.ProxyPort;
            creds.ProxyUsername = binder.ProxyUsername;
            creds.ProxyPassword = binder.ProxyPassword;
            return creds;
        }
        /// <summary>
        /// Translates an exception into an ActivityException. Only an AmazonS3Exception with a
        /// non-empty ErrorCode is matched against AmazonError names. The caller must fill whichever
        /// ErrorArgs field the matched message formats: BucketName, S3KeyName or FileName.
        /// </summary>
        protected void GetS3Error(Exception ex, ErrorArgs arg)
        {
            AmazonS3Exception s3Ex = ex as AmazonS3Exception;
            if (s3Ex != null)
            {
                if (!string.IsNullOrEmpty(s3Ex.ErrorCode))
                {
                    // Codes are compared case-insensitively with enum member names. For example,
                    // an ErrorCode of "pw155" matches AmazonError.PW155 and throws
                    // R.ErrorS3NoSuchBucket_f with arg.BucketName. The first match wins and every
                    // branch throws, so nothing after a match is evaluated.
                    if (s3Ex.ErrorCode.Equals(AmazonError.PW149.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW149, R.ErrorS3NoFilesToGet);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW150.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW150, R.ErrorS3NoFilesToPut);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW151.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW151, R.ErrorS3NoFilesToCopy);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW152.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW152, R.ErrorS3NoFilesToDelete);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW153.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW153, R.ErrorS3BucketAlreadyExists_f, arg.BucketName);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW154.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW154, R.ErrorS3InvalidBucketName_f, arg.BucketName);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW155.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW155, R.ErrorS3NoSuchBucket_f, arg.BucketName);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW156.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW156, R.ErrorS3BucketNotEmpty_f, arg.BucketName);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW157.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW157, R.ErrorS3NoSuchKey_f, arg.S3KeyName);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW158.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW158, R.ErrorS3AccessDenied_f, arg.S3KeyName);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW8015.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW8015, R.ErrorS3CouldNotDetermineLocation);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.PW8027.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.PW8027, R.ErrorS3ChecksumFailed);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.AS7003.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.AS7003, R.ErrorS3FileAlreadyExist_f, arg.FileName);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.AS7004.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.AS7004, R.ErrorS3FileNotExist_f, arg.FileName);
                    }
                    else if (s3Ex.ErrorCode.Equals(AmazonError.AS7007.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.AS7007, R.ErrorS3FileNotExistAtDestination_f, arg.FileName);
                    }
                }
            }
            // Reached for non-S3 exceptions, for empty codes and for unmatched codes alike. The
            // raw exception message is kept in the generic PW116 error, labelled with "S3Session".
            throw new ActivityException(AmazonError.PW116, R.ErrorAmazonFailed_f, "S3Session", ex.Message);
        }
        /// <summary>
        /// Custom parameters build a fresh construct. Otherwise the session named in the parameters
        /// is fetched and cast, which throws InvalidCastException if that name holds an object of
        /// another type.
        /// </summary>
        protected S3ConfigConstruct GetS3Client(AmlParam p)
        {
            return IsCustomConnection(p) ? CreateS3Client(p) : (S3ConfigConstruct)GetSession(GetSessionName(p));
        }
        /// <summary>
        /// In the binder variant Mode alone decides. Any mode other than Provider.Session builds
        /// the settings from the binder's own fields.
        /// </summary>
        protected S3ConfigConstruct GetS3Client(SessionBinder binder)
        {
            return binder.Mode == Provider.Session ? (S3ConfigConstruct)GetSession(binder.SessionName) : CreateS3Client(binder);
        }
        /// <summary>
        /// Returns true only when PROVIDER resolves to Custom (Custom is passed as StringToEnum's
        /// fallback) and at least one of ACCESSKEY or SECRETKEY is present. For example, PROVIDER
        /// "Custom" with neither key yields Session, as does PROVIDER "Session" with both keys.
        /// </summary>
        protected bool IsCustomConnection(AmlParam p)
        {
            string providerStr = p.GetString("PROVIDER");
            Provider provider = providerStr.StringToEnum(Provider.Custom);
            // With neither credential key present, the result is forced to Session whatever
            // PROVIDER says.
            if (!p.Has("ACCESSKEY") && !p.Has("SECRETKEY"))
            {
                provider = Provider.Session;
            }
            return provider == Provider.Custom;
        }
        #endregion
    }
}

/*
 * Shared base for SES step runtimes. GetSESClient chooses between a stored session and settings
 * built from the binder, and GetSESError turns any failure into one ActivityException. Steps call
 * GetSESClient before connecting their SESClient and call GetSESError from their catch blocks.
 */
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Constructs.SES;
using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins.Amazon;
using Amazon.SimpleEmail;
using System;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.SES
{
    public abstract class SESRunTime : ActivityRuntime
    {
        #region Protected / Public Methods
        protected SESConfigConstruct CreateSESClient(SessionBinder binder)
        {
            SESConfigConstruct creds = new SESConfigConstruct();
            creds.AccessKeyID = binder.RAccessKey;
            creds.SecretAccessKeyID = binder.RSecretKey;
            creds.ServiceURL = binder.ServiceUrl;
            creds.UserAgent = binder.UserAgent;
            creds.MaxErrorRetry = binder.MaxErrorRetry;
            creds.ProxyHost = binder.ProxyHost;
            creds.ProxyPort = binder.ProxyPort;
            creds.ProxyUsername = binder.ProxyUsername;
            creds.ProxyPassword = binder.ProxyPassword;
            creds.SignatureMethod = binder.SignatureMethod;
            creds.SignatureVersion = binder.SignatureVersion;
            return creds;
        }
        /// <summary>
        /// Unlike the S3 version, error codes are not mapped here. An SES exception's non-empty
        /// ErrorCode is only logged, and every exception, SES or not, ends in the PW121 error
        /// carrying ex.Message.
        /// </summary>
        protected void GetSESError(Exception ex, ErrorArgs arg)
        {
            AmazonSimpleEmailServiceException sesEx = ex as AmazonSimpleEmailServiceException;
            if (sesEx != null)
            {
                if (!string.IsNullOrEmpty(sesEx.ErrorCode))
                {
                    Log(sesEx.ErrorCode);
                }
            }
            throw new ActivityException(AmazonError.PW121, R.ErrorSESFailed_f, ex.Message);
        }
        protected SESConfigConstruct GetSESClient(SessionBinder binder)
        {
            // Mode Session fetches the named object and casts it, which throws
            // InvalidCastException if the name holds another type. Any other mode builds the
            // settings from the binder.
            return binder.Mode == Provider.Session ? (SESConfigConstruct)GetSession(binder.SessionName) : CreateSESClient(binder);
        }
        #endregion
    }
}

/*
 * Base for the SQS activity runtimes. Its subclasses call GetSQSClient first to obtain an
 * SQSConfigConstruct, then call GetSQSError from their catch blocks. The configuration comes from
 * one of two sources: a stored session (connection mode) or fields copied from a SessionBinder or
 * AmlParam. GetSQSError maps known SQS error codes to specific ActivityExceptions, and it throws
 * on every path.
 */
using System;
using System.Linq;
using System.Text;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Constructs.SQS;
using BelveNex.Plugins.Amazon.Runtime;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Activities.SQS;
using Amazon.SQS;

using BelveNex.Plugins;
using BelveNex.Plugins.Types;
using BelveNex.Utilities.v11;
using BelveNex.Resources.Plugins.Amazon;


namespace BelveNex.Plugins.Amazon.Runtime.Activities.SQS
{
    public abstract class SQSRunTime : ActivityRuntime
    {
        /// <summary>
        /// ACCESSKEY and SECRETKEY are read only when present and otherwise stay empty. The other
        /// keys use GetString with an empty-string default, so a missing key yields "" rather than
        /// failing.
        /// </summary>
        protected SQSConfigConstruct CreateSQSClient(AmlParam p)
        {
            string accessKey = string.Empty;
            if (p.Has("ACCESSKEY")) accessKey = p.GetString("ACCESSKEY");
            string secretAccessKey = string.Empty;
            if (p.Has("SECRETKEY")) secretAccessKey = p.GetString("SECRETKEY");
            string endpoint = p.GetString("SERVICEURL", string.Empty);
            string useragent = p.GetString("USERAGENT", string.Empty);
            string maxerror = p.GetString("MAXERRORRETRY", string.Empty);
            string proxyhost = p.GetString("PROXYHOST", string.Empty);
            string proxyport = p.GetString("PROXYPORT", string.Empty);
            string proxyUsername = p.GetString("PROXYUSER", string.Empty);
            string proxyPassword = p.GetString("PROXYPWD", string.Empty);
            string signmethod = p.GetString("SIGNMETHOD", string.Empty);
            string signversion = p.GetString("SIGNVERSION", string.Empty);

            // Create a client
            SQSConfigConstruct c = new SQSConfigConstruct();

            c.AccessKeyID = accessKey;
            c.SecretAccessKeyID = secretAccessKey;
            c.ServiceURL = endpoint;
            c.UserAgent = useragent;
            c.MaxErrorRetry = maxerror;
            c.ProxyHost = proxyhost;
            c.ProxyPort = proxyport;
            c.ProxyUsername = proxyUsername;
            c.ProxyPassword = proxyPassword;
            c.SignatureMethod = signmethod;
            c.SignatureVersion = signversion;

            return c;
        }

        /// <summary>
        /// Copies binder settings field by field; this must match the copy in CreateSessionRuntime
        /// so a direct connection is configured like a stored session.
        /// </summary>
        protected SQSConfigConstruct CreateSQSClient(SessionBinder binder)
        {
            // Create a client
            SQSConfigConstruct c = new SQSConfigConstruct();

            c.AccessKeyID = binder.RAccessKey;
            c.SecretAccessKeyID = binder.RSecretKey;
            c.ServiceURL = binder.ServiceUrl;
            c.UserAgent = binder.UserAgent;
            c.MaxErrorRetry = binder.MaxErrorRetry;
            c.ProxyHost = binder.ProxyHost;
            c.ProxyPort = binder.ProxyPort;
            c.ProxyUsername = binder.ProxyUsername;
            c.ProxyPassword = binder.ProxyPassword;
            c.SignatureMethod = binder.SignatureMethod;
            c.SignatureVersion = binder.SignatureVersion;

            return c;
        }

        /// <summary>
        ///  Get the Error from SQS
        /// </summary>
        protected void GetSQSError(Exception ex, ErrorArgs arg)
        {
            // Error codes are compared, ignoring case, with the names of AmazonError members; for
            // example, the code "SQSQueueAlreadyExists" in any casing maps to the already-exists
            // error with arg.QueueName.
            AmazonSQSException asx = ex as AmazonSQSException;
            if (asx != null)
            {
                if (!string.IsNullOrEmpty(asx.ErrorCode))
                {
                    if (asx.ErrorCode.Equals(AmazonError.SQSQueueAlreadyExists.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.SQSQueueAlreadyExists, R.ErrorSQSQueueAlreadyExists_f, arg.QueueName);
                    }
                    else if (asx.ErrorCode.Equals(AmazonError.SQSInvalidAddress.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The queue name is preferred, falling back to the URL when the name is
                        // null, as in the delete, permission and attribute runtimes.
                        throw new ActivityException(AmazonError.SQSInvalidAddress, R.ErrorSQSInvalidAddress_f, arg.QueueName != null ? arg.QueueName : arg.QueueURL);
                    }
                    else if (asx.ErrorCode.Equals(AmazonError.SQSNonExistentQueue.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.SQSNonExistentQueue, R.ErrorSQSNonExistentQueue_f, arg.QueueName != null ? arg.QueueName : arg.QueueURL);
                    }
                    else if (asx.ErrorCode.Equals(AmazonError.SQSInvalidReceiptHandle.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.SQSInvalidReceiptHandle, R.ErrorSQSReceiptHandleIsInvalid_f, arg.Receipt);
                    }
                }
            }
            //default if none of above
            throw new ActivityException(AmazonError.ServicError, R.ErrorAmazonFailed_f, "SQS", ex.Message);
        }

        /// <summary>
        /// Connection mode fetches the session by name and casts it, which fails if that session
        /// holds another type. Any other mode builds a fresh configuration from the binder.
        /// </summary>
        protected SQSConfigConstruct GetSQSClient(SessionBinder binder)
        {
            SQSConfigConstruct c = null;

            if (binder.Mode == Provider.Connection)
            {
                c = (SQSConfigConstruct)GetSession(binder.SessionName);
            }
            else
            {
                c = CreateSQSClient(binder);
            }

            return c;
        }

        protected SQSConfigConstruct GetSQSClient(AmlParam p)
        {
            // A custom connection builds the configuration from the parameters; otherwise the
            // named session is fetched and cast.
            return IsCustomConnection(p) ? CreateSQSClient(p) : (SQSConfigConstruct)GetSession(GetSessionName(p));
        }

        protected bool IsCustomConnection(AmlParam p)
        {
            // PROVIDER is converted with StringToEnum, with Provider.Amazon passed as its default.
            string provider = p.GetString("PROVIDER");
            Provider providerType = StringUtilities.StringToEnum(provider, Provider.Amazon);

            // With neither ACCESSKEY nor SECRETKEY present, the session is used whatever PROVIDER
            // says. For example, PROVIDER "Amazon" without keys gives false.
            if (!p.Has("ACCESSKEY") && !p.Has("SECRETKEY"))
            {
                providerType = Provider.Connection;
            }

            // Only Amazon counts as custom, so any other provider value selects the session.
            return providerType == Provider.Amazon ? true : false;
        }
    }
}

/*
 * Shared base for the SimpleDB activities. It resolves connection settings either from a named
 * session or by building a new SimpleDBConfigConstruct from a binder or from AmlParam keys. It
 * also maps service exceptions to ActivityException codes. Runtimes call GetSimpleDBClient first
 * to obtain settings and call GetSDBError in their catch blocks. Since GetSDBError always throws,
 * code after such a catch runs only when the service call succeeded.
 */
using System;

using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Constructs.SimpleDB;
using BelveNex.Plugins.Amazon.Binders;

using BelveNex.Plugins.Runtime;
using BelveNex.Resources.Plugins;
using BelveNex.Resources.Plugins.Amazon;
using BelveNex.Plugins;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Utilities.v11;
namespace BelveNex.Plugins.Amazon.Runtime.Activities.SimpleDB
{
    public abstract class SimpleDBRunTime : ActivityRuntime
    {
        /// <summary>
        /// Builds settings from AmlParam keys, where each absent key yields an empty string. For
        /// example, a parameter set with only PROVIDER gives a construct whose every field is
        /// empty. The access and secret keys are read only when present; the rest go through
        /// GetString with an empty default.
        /// </summary>
        protected SimpleDBConfigConstruct CreateSimpleDBClient(AmlParam p)
        {
            String accessKey = String.Empty;
            if (p.Has("ACCESSKEY"))
                accessKey = p.GetString("ACCESSKEY");

            String secretKey = String.Empty;
            if (p.Has("SECRETKEY"))
                secretKey = p.GetString("SECRETKEY");

            String serviceUrl = p.GetString("SERVICEURL",String.Empty);
            String userAgent = p.GetString("USERAGENT",String.Empty);
            String maxErrorRetry = p.GetString("MAXERRORRETRY",String.Empty);
            String proxyHost = p.GetString("PROXYHOST",String.Empty);
            String proxyPort = p.GetString("PROXYPORT",String.Empty);
            String proxyUser = p.GetString("PROXYUSER",String.Empty);
            String proxyPwd = p.GetString("PROXYPWD",String.Empty);
            String signMethod = p.GetString("SIGNMETHOD",String.Empty);
            String signVer = p.GetString("SIGNVERSION",String.Empty);

            SimpleDBConfigConstruct sessNew = new SimpleDBConfigConstruct();
            sessNew.AccessKeyID = accessKey;
            sessNew.SecretAccessKeyID = secretKey;
            sessNew.ServiceURL = serviceUrl;
            sessNew.UserAgent = userAgent;
            sessNew.MaxErrorRetry = maxErrorRetry;
            sessNew.ProxyHost = proxyHost;
            sessNew.ProxyPort = proxyPort;
            sessNew.ProxyUsername = proxyUser;
            sessNew.ProxyPassword = proxyPwd;
            sessNew.SignatureMethod = signMethod;
            sessNew.SignatureVersion = signVer;
            return sessNew;
        }

        /// <summary>
        /// Copies the eleven connection fields of the binder one to one, with no checks or
        /// defaults.
        /// </summary>
        protected SimpleDBConfigConstruct CreateSimpleDBClient(SessionBinder binder)
        {
            SimpleDBConfigConstruct sessNew = new SimpleDBConfigConstruct();
            sessNew.AccessKeyID = binder.RAccessKey;
            sessNew.SecretAccessKeyID = binder.RSecretKey;
            sessNew.ServiceURL = binder.ServiceUrl;
            sessNew.UserAgent = binder.UserAgent;
            sessNew.MaxErrorRetry = binder.MaxErrorRetry;
            sessNew.ProxyHost = binder.ProxyHost;
            sessNew.ProxyPort = binder.ProxyPort;
            sessNew.ProxyUsername = binder.ProxyUsername;
            sessNew.ProxyPassword = binder.ProxyPassword;
            sessNew.SignatureMethod = binder.SignatureMethod;
            sessNew.SignatureVersion = binder.SignatureVersion;
            return sessNew;
        }

        /// <summary>
        /// Always throws. A SimpleDB exception whose ErrorCode equals the name of E8008, E8009,
        /// E8011 or E8012, ignoring case, becomes that specific error with the domain name, the
        /// query or a fixed message. Anything else, including other exception types and a null or
        /// empty code, ends as E8003 carrying the service name and the exception message.
        /// </summary>
        protected void GetSDBError(Exception ex, ErrorArgs arg)
        {
            if (ex is global::Amazon.SimpleDB.AmazonSimpleDBException)
            {
                global::Amazon.SimpleDB.AmazonSimpleDBException exe = ex as global::Amazon.SimpleDB.AmazonSimpleDBException;
                if (!String.IsNullOrEmpty(exe.ErrorCode))
                {
                    if (exe.ErrorCode.Equals(AmazonError.E8008.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.E8008, R.ErrorAmazonNoSuchDomain_f, arg.DomainName);
                    }
                    else if (exe.ErrorCode.Equals(AmazonError.E8009.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.E8009, R.ErrorAmazonInvalidQueryExpression_f, arg.Query);
                    }
                    else if (exe.ErrorCode.Equals(AmazonError.E8011.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.E8011, R.ErrorAmazonInvalidClientTokenId);
                    }
                    else if (exe.ErrorCode.Equals(AmazonError.E8012.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.E8012, R.ErrorSignatureDoesNotMatch);
                    }
                }
            }
            throw new ActivityException(AmazonError.E8003, R.ErrorAmazonFailed_f, "SimpleDB", ex.Message);
        }

        protected SimpleDBConfigConstruct GetSimpleDBClient(SessionBinder binder)
        {
            // Session mode returns the object stored under the binder's session name. The cast
            // throws InvalidCastException if something other than a SimpleDBConfigConstruct was
            // stored there. Any other mode builds fresh settings from the binder.
            if (binder.Mode == Provider.Session)
                return (SimpleDBConfigConstruct)GetSession(binder.SessionName);
            else
                return CreateSimpleDBClient(binder);
        }

        protected SimpleDBConfigConstruct GetSimpleDBClient(AmlParam p)
        {
            if (IsCustomConnection(p))
                return CreateSimpleDBClient(p);
            else
                return (SimpleDBConfigConstruct)GetSession(GetSessionName(p));
        }

        protected Boolean IsCustomConnection(AmlParam p)
        {
            // PROVIDER is parsed to the Provider enum, with Custom passed as the fallback.
            String smProvider = p.GetString("PROVIDER");
            Provider sProvider = StringUtilities.StringToEnum<Provider>(smProvider, Provider.Custom);

            // With neither key present, the connection is treated as a session whatever PROVIDER
            // says. For example, PROVIDER "Custom" with no ACCESSKEY and no SECRETKEY returns
            // false, while a single key being present keeps the parsed provider.
            if (!p.Has("ACCESSKEY") && !p.Has("SECRETKEY"))
            {
                sProvider = Provider.Session;
            }
            return sProvider == Provider.Custom;
        }
    }
}

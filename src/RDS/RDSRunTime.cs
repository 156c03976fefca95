/*
 * Shared base for the RDS activity runtimes. It turns either a named session or the activity's own
 * credential fields into an RDSConfigConstruct, and it converts failures from RDS calls into
 * ActivityException. Subclasses call GetRDSClient first to get the config. They then pass any
 * non-abort exception from the client call to GetRDSError, with the relevant identifiers in
 * ErrorArgs. Settings can come from an AmlParam read by key or from a SessionBinder read by
 * property, and both fill the same construct fields.
 */
using System;
using System.Text;
using BelveNex.Plugins;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Constructs;
using BelveNex.Plugins.Amazon.Constructs.RDS;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Resources.Plugins.Amazon;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Utilities.v11;
using Amazon.RDS;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.RDS
{
    public abstract class RDSRunTime : ActivityRuntime
    {
        /// <summary>
        /// Create a new instance of RDSConfigConstruct based on the parameter.
        /// </summary>
        /// <param name="p">The AmlParam.</param>
        /// <returns>RDSConfigConstruct object.</returns>
        protected RDSConfigConstruct CreateRDSClient(BelveNex.Plugins.AmlParam p)
        {
            // ACCESSKEY and SECRETKEY are read only when present, so a missing key leaves an empty
            // string. The other keys get the same empty default through the two-argument
            // GetString.
            string accessKey = string.Empty;
            if (p.Has("ACCESSKEY"))
                accessKey = p.GetString("ACCESSKEY");

            string secretKey = string.Empty;
            if (p.Has("SECRETKEY"))
                secretKey = p.GetString("SECRETKEY");

            string serviceURL = p.GetString("SERVICEURL", string.Empty);
            string userAgent = p.GetString("USERAGENT", string.Empty);

            string maxErrorRetry = p.GetString("MAXERRORRETRY", string.Empty);
            string host = p.GetString("PROXYHOST", string.Empty);
            string port = p.GetString("PROXYPORT", string.Empty);
            string user = p.GetString("PROXYUSER", string.Empty);
            string pwd = p.GetString("PROXYPWD", string.Empty);
            string sigmethod = p.GetString("SIGNMETHOD", string.Empty);
            string sigversion = p.GetString("SIGNVERSION", string.Empty);

            // An absent setting appears in the construct as an empty string, the default used by
            // each lookup above.
            return new RDSConfigConstruct()
            {
                AccessKeyID = accessKey,
                SecretAccessKeyID = secretKey,
                ServiceURL = serviceURL,
                UserAgent = userAgent,
                MaxErrorRetry = maxErrorRetry,
                ProxyHost = host,
                ProxyPort = port,
                ProxyUsername = user,
                ProxyPassword = pwd,
                SignatureMethod = sigmethod,
                SignatureVersion = sigversion,
            };
        }

        /// <summary>
        /// Create a new instance of ConfigConstruct based on the session.
        /// </summary>
        /// <param name="binder">The session of the amazon.</param>
        /// <returns>A new instance of RDSConfigConstruct.</returns>
        protected RDSConfigConstruct CreateRDSClient(SessionBinder binder)
        {
            // Copies the same eleven settings as the AmlParam overload, each from one binder
            // property.
            RDSConfigConstruct cfg = new RDSConfigConstruct();
            cfg.AccessKeyID = binder.RAccessKey;
            cfg.SecretAccessKeyID = binder.RSecretKey;
            cfg.ServiceURL = binder.ServiceUrl;
            cfg.UserAgent = binder.UserAgent;
            cfg.MaxErrorRetry = binder.MaxErrorRetry;
            cfg.ProxyHost = binder.ProxyHost;
            cfg.ProxyPort = binder.ProxyPort;
            cfg.ProxyUsername = binder.ProxyUsername;
            cfg.ProxyPassword = binder.ProxyPassword;
            cfg.SignatureMethod = binder.SignatureMethod;
            cfg.SignatureVersion = binder.SignatureVersion;
            return cfg;
        }

        /// <summary>
        /// Find the error detail of the caught exception.
        /// </summary>
        /// <param name="ex">The caught exception.</param>
        /// <param name="arg">The details of the failed request.</param>
        protected void GetRDSError(Exception ex, ErrorArgs arg)
        {
            // A non-RDS exception gives null here and goes straight to the generic failure at the
            // end.
            AmazonRDSException rdsEx = ex as AmazonRDSException;

            if (rdsEx != null)
            {
                // Codes are compared against AmazonError member names, ignoring case. The first
                // match throws an ActivityException with that error, its message resource, and the
                // identifier that fits the kind of error.
                if (!string.IsNullOrEmpty(rdsEx.ErrorCode))
                {
                    if (rdsEx.ErrorCode.Equals(AmazonError.DBInstanceAlreadyExists.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.DBInstanceAlreadyExists, R.ErrorRDSDBInstanceAlreadyExists_f, arg.DBInstanceID);
                    }

                    if (rdsEx.ErrorCode.Equals(AmazonError.DBInstanceNotFound.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.DBInstanceNotFound, R.ErrorRDSDBInstanceNotFound_f, arg.DBInstanceID);
                    }

                    // Snapshot errors report arg.DBSnapShotID. Among the runtimes here, only the
                    // delete runtime sets that field.
                    if (rdsEx.ErrorCode.Equals(AmazonError.DBSnapshotAlreadyExists.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.DBSnapshotAlreadyExists, R.ErrorRDSDBSnapshotAlreadyExists_f, arg.DBSnapShotID);
                    }

                    if (rdsEx.ErrorCode.Equals(AmazonError.DBSnapshotNotFound.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.DBSnapshotNotFound, R.ErrorRDSDBSnapshotNotFound_f, arg.DBSnapShotID);
                    }

                    // All four security group and ingress codes report arg.DBSecurityGroup.
                    if (rdsEx.ErrorCode.Equals(AmazonError.DBSecurityGroupAlreadyExists.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.DBSecurityGroupAlreadyExists, R.ErrorRDSSecurityGroupAlreadyExists_f, arg.DBSecurityGroup);
                    }

                    if (rdsEx.ErrorCode.Equals(AmazonError.DBSecurityGroupNotFound.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.DBSecurityGroupNotFound, R.ErrorRDSSecurityGroupNotFound_f, arg.DBSecurityGroup);
                    }

                    if (rdsEx.ErrorCode.Equals(AmazonError.DBSecurityGroupIngressAlreadyExists.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.DBSecurityGroupIngressAlreadyExists, R.ErrorRDSAuthorizationAlreadyExists_f, arg.DBSecurityGroup);
                    }

                    if (rdsEx.ErrorCode.Equals(AmazonError.DBSecurityGroupIngressNotFound.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new ActivityException(AmazonError.DBSecurityGroupIngressNotFound, R.ErrorRDSAuthorizationNotFound_f, arg.DBSecurityGroup);
                    }
                }
            }
            // Reached for non-RDS exceptions, an empty error code, or an unmatched code, so every
            // call ends in an ActivityException. For example, an RDS error with an unlisted code
            // yields AmazonFailed with "RDS" and ex.Message.
            throw new ActivityException(AmazonError.AmazonFailed, R.ErrorAmazonFailed_f, "RDS", ex.Message);
        }

        /// <summary>
        /// Get the Client which can access amazon. 
        /// </summary>
        protected RDSConfigConstruct GetRDSClient(AmlParam p)
        {
            // Custom-credential parameters build the config from the keys. Otherwise the config is
            // the session stored under the parameter's session name, cast to RDSConfigConstruct.
            return IsCustomConnection(p) ? CreateRDSClient(p) : (RDSConfigConstruct)GetSession(GetSessionName(p));
        }

        /// <summary>
        /// Gets the config for the binder's connection.
        /// </summary>
        /// <param name="binder">The binder.</param>
        /// <returns>RDSConfigConstruct</returns>
        protected RDSConfigConstruct GetRDSClient(SessionBinder binder)
        {
            // Provider.BelveNex reuses the named session; any other mode builds the config from
            // the binder.
            return binder.Mode == Provider.BelveNex ? (RDSConfigConstruct)GetSession(binder.SessionName) : CreateRDSClient(binder);
        }

        /// <summary>
        /// Determines whether this instance is custom connection.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns><c>true</c> if this instance is custom connection; otherwise, <c>false</c>.</returns>
        protected bool IsCustomConnection(AmlParam p)
        {
            // PROVIDER is converted to a Provider value, with CustomAWSCredentials passed to
            // StringToEnum as the fallback. For example, PROVIDER "CustomAWSCredentials" with only
            // ACCESSKEY present returns true, while the same PROVIDER with neither key returns
            // false.
            string provider = p.GetString("PROVIDER");
            Provider mode = StringUtilities.StringToEnum<Provider>(provider, Provider.CustomAWSCredentials);

            // Exceptional handling
            if (!p.Has("ACCESSKEY") && !p.Has("SECRETKEY"))
                mode = Provider.BelveNex;
            // With neither key present the mode is forced to BelveNex, so a session is used even
            // if PROVIDER asked for custom credentials.
            return mode == Provider.CustomAWSCredentials;
        }
    }
}

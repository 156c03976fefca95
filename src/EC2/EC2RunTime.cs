/*
 * Gives the EC2 activity runtimes one shared way to get connection settings and to turn failures
 * into activity errors. GetEC2Client either uses a session stored earlier by name or builds an
 * EC2ConfigConstruct on the spot. For AML parameters, IsCustomConnection makes that choice; for
 * binders, the binder's Mode does. GetEC2Error is called from catch blocks and ends every path
 * with a throw. It maps known EC2 error codes to specific ActivityException codes and everything
 * else to a generic Amazon failure.
 */
using System;
using Amazon;
using Amazon.EC2;
using BelveNex.Plugins.Amazon.Binders;
using BelveNex.Plugins.Amazon.Client;
using BelveNex.Plugins.Amazon.Constructs.EC2;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Runtime.Activities.EC2
{
    using BelveNex.Plugins.Amazon.Actions;
    using BelveNex.Resources.Plugins.Amazon;

    public abstract class EC2RunTime : ActivityRuntime
    {
        /// <summary>
        /// Builds settings only and opens no connection. The access and secret keys are read only
        /// when present, and every other field falls back to an empty string. A parameter set
        /// without any connection keys therefore yields a config of all-empty strings. The port and
        /// retry count stay strings here.
        /// </summary>
        protected EC2ConfigConstruct CreateEC2Client(AmlParam p)
        {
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
            string proxyUser = p.GetString("PROXYUSER", string.Empty);
            string proxyPassword = p.GetString("PROXYPWD", string.Empty);
            string signMethod = p.GetString("SIGNMETHOD", string.Empty);
            string signVersion = p.GetString("SIGNVERSION", string.Empty);

            EC2ConfigConstruct config = new EC2ConfigConstruct();
            config.AccessKeyID = accessKey;
            config.SecretAccessKeyID = secretKey;
            config.ServiceURL = serviceURL;
            config.UserAgent = userAgent;
            config.MaxErrorRetry = maxErrorRetry;
            config.ProxyHost = proxyHost;
            config.ProxyPort = proxyPort;
            config.ProxyUsername = proxyUser;
            config.ProxyPassword = proxyPassword;
            config.SignatureMethod = signMethod;
            config.SignatureVersion = signVersion;
            return config;
        }

        /// <summary>
        /// Copies the binder's connection fields one to one. GetEC2Client uses this whenever the
        /// binder's mode is anything other than Provider.Connection.
        /// </summary>
        protected EC2ConfigConstruct CreateEC2Client(SessionBinder binder)
        {
            EC2ConfigConstruct config = new EC2ConfigConstruct();
            config.AccessKeyID = binder.RAccessKey;
            config.SecretAccessKeyID = binder.RSecretKey;
            config.ServiceURL = binder.ServiceUrl;
            config.UserAgent = binder.UserAgent;
            config.MaxErrorRetry = binder.MaxErrorRetry;
            config.ProxyHost = binder.ProxyHost;
            config.ProxyPort = binder.ProxyPort;
            config.ProxyUsername = binder.ProxyUsername;
            config.ProxyPassword = binder.ProxyPassword;
            config.SignatureMethod = binder.SignatureMethod;
            config.SignatureVersion = binder.SignatureVersion;
            return config;
        }

        /// <summary>
        /// Never returns normally. For an AmazonEC2Exception with a non-empty ErrorCode, the code
        /// is compared, ignoring case, against the name of each listed AmazonError member. The
        /// first match throws that error, passing the ErrorArgs field that names the affected
        /// resource.
        /// </summary>
        protected void GetEC2Error(Exception ex, ErrorArgs arg)
        {
            if (ex is AmazonEC2Exception)
            {
                AmazonEC2Exception error = (AmazonEC2Exception)ex;
                if (!string.IsNullOrEmpty(error.ErrorCode))
                {
                    // ErrorArgs fields the caller did not set are passed on as they are, so each
                    // caller fills only the fields its own call can fail on.
                    if (error.ErrorCode.Equals(AmazonError.AmazonEC2InvalidKeyPairDuplicate.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        throw new ActivityException(AmazonError.AmazonEC2InvalidKeyPairDuplicate, R.ErrorEC2InvalidKeyPairDuplicate_f, arg.KeyPairName);

                    if (error.ErrorCode.Equals(AmazonError.AmazonEC2InvalidKeyPairNotFound.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        throw new ActivityException(AmazonError.AmazonEC2InvalidKeyPairNotFound, R.ErrorEC2InvalidKeyPairNotFound_f, arg.KeyPairName);

                    if (error.ErrorCode.Equals(AmazonError.AmazonEC2InvalidAddressNotFound.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        throw new ActivityException(AmazonError.AmazonEC2InvalidAddressNotFound, R.ErrorEC2InvalidAddressNotFound_f, arg.PublicIP);

                    if (error.ErrorCode.Equals(AmazonError.AmazonEC2InvalidInstanceIDNotFound.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        throw new ActivityException(AmazonError.AmazonEC2InvalidInstanceIDNotFound, R.ErrorEC2InvalidInstanceIDNotFound_f, arg.EC2InstanceId);

                    if (error.ErrorCode.Equals(AmazonError.AmazonEC2AuthFailure.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        throw new ActivityException(AmazonError.AmazonEC2AuthFailure, R.ErrorEC2AuthFailure_f, arg.PublicIP);

                    if (error.ErrorCode.Equals(AmazonError.AmazonEC2InvalidGroupNotFound.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        throw new ActivityException(AmazonError.AmazonEC2InvalidGroupNotFound, R.ErrorEC2InvalidGroupNotFound_f, arg.SecurityGroupName);

                    if (error.ErrorCode.Equals(AmazonError.AmazonEC2InvalidGroupDuplicate.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        throw new ActivityException(AmazonError.AmazonEC2InvalidGroupDuplicate, R.ErrorEC2InvalidGroupDuplicate_f, arg.SecurityGroupName);

                    if (error.ErrorCode.Equals(AmazonError.AmazonEC2InvalidPermissionDuplicate.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        throw new ActivityException(AmazonError.AmazonEC2InvalidPermissionDuplicate, R.ErrorInvalidPermissionDuplicate_f, arg.CidrIP);

                    // Uses the single volume ID and falls back to VolumeIds only when EC2VolumeID
                    // is null. An empty string still counts as set.
                    if (error.ErrorCode.Equals(AmazonError.AmazonEC2InvalidVolumeNotFound.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        throw new ActivityException(AmazonError.AmazonEC2InvalidVolumeNotFound, R.ErrorEC2InvalidVolumeNotFound_f, arg.EC2VolumeID != null ? arg.EC2VolumeID : arg.VolumeIds);

                    if (error.ErrorCode.Equals(AmazonError.AmazonEC2InvalidSnapShotNotFound.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        throw new ActivityException(AmazonError.AmazonEC2InvalidSnapShotNotFound, R.ErrorInvalidSnapshotNotFound_f, arg.EC2SnapShotID);

                }
            }

            // Reached for a non-EC2 exception, an empty error code or a code matching none of the
            // checks above. The fixed text EC2Session is passed along with the original message.
            throw new ActivityException(AmazonError.AmazonFailed, R.ErrorAmazonFailed_f, "EC2Session", ex.Message);
        }

        protected EC2ConfigConstruct GetEC2Client(AmlParam p)
        {
            // Custom connections get a fresh config built from the parameters. Otherwise the
            // session named in the parameters is looked up and cast, so that name must hold an
            // EC2ConfigConstruct, such as one stored by CreateSessionRuntime.
            return IsCustomConnection(p) ? CreateEC2Client(p) : (EC2ConfigConstruct)GetSession(GetSessionName(p));
        }

        protected EC2ConfigConstruct GetEC2Client(SessionBinder binder)
        {
            return binder.Mode == Provider.Connection ? (EC2ConfigConstruct)GetSession(binder.SessionName) : CreateEC2Client(binder);
        }

        /// <summary>
        /// Returns true only when the effective provider is Local. PROVIDER is parsed into the
        /// Provider enum with Local passed as the default value. If neither ACCESSKEY nor SECRETKEY
        /// is present, the provider is forced to Connection. Example: PROVIDER=Local with no keys
        /// becomes Connection and returns false; PROVIDER=Local with only ACCESSKEY returns true.
        /// </summary>
        protected bool IsCustomConnection(AmlParam p)
        {
            var provider = p.GetString("PROVIDER");
            var currentProvider = BelveNex.Utilities.v11.StringUtilities.StringToEnum<Provider>(provider, Provider.Local);

            if (!p.Has("ACCESSKEY") && !p.Has("SECRETKEY"))
            {
                currentProvider = Provider.Connection;
            }

            return currentProvider == Provider.Local;
        }
    }
}

/*
 * Builds the AWS SDK's credentials and client settings from a session's ConfigConstruct and wraps
 * service calls so that known error codes are renamed. A client first calls Credentials, then
 * Configure (or ConfigureQuery for Query API clients), and passes both to its SDK constructor.
 * Call runs each request afterwards. Settings that are empty or cannot be parsed are skipped, so
 * the SDK defaults stay in force for them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Amazon;
using Amazon.Runtime;
using Amazon.Runtime.QueryStub;
using BelveNex.Plugins.Amazon.Actions;
using BelveNex.Plugins.Amazon.Constructs;

namespace BelveNex.Plugins.Amazon.Client
{
    /// <summary>
    /// Turns a session's connection settings into the SDK's credentials and client settings, and runs
    /// the clients' calls.
    /// </summary>
    internal static class AmazonConnection
    {
        /// <summary>
        /// Runs a service call; a service error whose code is in codes is rethrown with its code set to
        /// the name of the AmazonError member that stands for it.
        /// </summary>
        public static T Call<T>(Func<T> call, Dictionary<string, AmazonError> codes)
        {
            try
            {
                return call();
            }
            catch (AmazonServiceException ex)
            {
                // A null code, or one missing from the map, passes through unchanged.
                if (ex.ErrorCode != null && codes.ContainsKey(ex.ErrorCode))
                {
                    // The exception keeps its message and type; only the code changes, to the enum
                    // member's name.
                    ex.ErrorCode = codes[ex.ErrorCode].ToString();
                }
                // Bare throw keeps the original stack trace on the rethrown exception.
                throw;
            }
        }

        public static AWSCredentials Credentials(ConfigConstruct config)
        {
            // A null key becomes an empty string, so construction does not depend on the session
            // supplying both keys.
            return new BasicAWSCredentials(config.AccessKeyID != null ? config.AccessKeyID : string.Empty,
                config.SecretAccessKeyID != null ? config.SecretAccessKeyID : string.Empty);
        }

        public static T Configure<T>(T sdkConfig, ConfigConstruct config) where T : ClientConfig
        {
            // An explicit endpoint takes precedence; a region is set only when no URL is given.
            if (!string.IsNullOrEmpty(config.ServiceURL))
            {
                sdkConfig.ServiceURL = config.ServiceURL;
            }
            else
            {
                sdkConfig.RegionEndpoint = RegionEndpoint.USEast1;
            }
            int retries;
            // Text that is not an integer, such as an empty value, leaves the SDK's retry default
            // in place.
            if (int.TryParse(config.MaxErrorRetry, out retries))
            {
                sdkConfig.MaxErrorRetry = retries;
            }
            // Port and proxy credentials are applied only when a proxy host is given; a port of
            // "abc" is simply skipped.
            if (!string.IsNullOrEmpty(config.ProxyHost))
            {
                sdkConfig.ProxyHost = config.ProxyHost;
                int port;
                if (int.TryParse(config.ProxyPort, out port))
                {
                    sdkConfig.ProxyPort = port;
                }
                if (!string.IsNullOrEmpty(config.ProxyUsername))
                {
                    sdkConfig.ProxyCredentials = new NetworkCredential(config.ProxyUsername, config.ProxyPassword);
                }
            }
            SigningAlgorithm algorithm;
            // Parsing ignores case, so "hmacsha256" matches HmacSHA256; an unknown name leaves the
            // default method.
            if (Enum.TryParse(config.SignatureMethod, true, out algorithm))
            {
                sdkConfig.SignatureMethod = algorithm;
            }
            return sdkConfig;
        }

        /// <summary>
        /// The same settings for the SDK stand-in's Query API clients (RDS, SES, SimpleDB).
        /// </summary>
        public static T ConfigureQuery<T>(T queryConfig, ConfigConstruct config) where T : QueryServiceConfig
        {
            // Unlike Configure, the URL is assigned even when null or empty, no region is set, and
            // the signature method is not read.
            queryConfig.ServiceURL = config.ServiceURL;
            int retries;
            if (int.TryParse(config.MaxErrorRetry, out retries))
            {
                queryConfig.MaxErrorRetry = retries;
            }
            if (!string.IsNullOrEmpty(config.ProxyHost))
            {
                queryConfig.ProxyHost = config.ProxyHost;
                int port;
                if (int.TryParse(config.ProxyPort, out port))
                {
                    queryConfig.ProxyPort = port;
                }
                if (!string.IsNullOrEmpty(config.ProxyUsername))
                {
                    queryConfig.ProxyCredentials = new NetworkCredential(config.ProxyUsername, config.ProxyPassword);
                }
            }
            return queryConfig;
        }
    }
}

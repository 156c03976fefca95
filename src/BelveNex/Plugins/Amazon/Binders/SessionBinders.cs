using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Binders
{
    /// <summary>
    /// The connection settings every step carries: a stored session by name, or the step's own keys.
    /// </summary>
    public class SessionBinder : Binder
    {
        public Provider Mode { get; set; } = Provider.Session;
        public string SessionName { get; set; }
        public string AccessKey { get; set; }
        public string RAccessKey { get { return Expand(AccessKey); } }
        public string SecretKey { get; set; }
        public string RSecretKey { get { return Expand(SecretKey); } }
        public string ServiceUrl { get; set; }
        public string UserAgent { get; set; }
        public string MaxErrorRetry { get; set; }
        public string ProxyHost { get; set; }
        public string ProxyPort { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }
        public string SignatureMethod { get; set; }
        public string SignatureVersion { get; set; }
    }

    /// <summary>
    /// The settings a create-session step stores under its session name.
    /// </summary>
    public class CreateSessionBinder : SessionBinder
    {
    }
}

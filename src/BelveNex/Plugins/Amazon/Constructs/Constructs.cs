namespace BelveNex.Plugins.Amazon.Constructs
{
    /// <summary>
    /// The connection settings a session stores and a client connects with.
    /// </summary>
    public class ConfigConstruct
    {
        public string AccessKeyID { get; set; }
        public string SecretAccessKeyID { get; set; }
        public string ServiceURL { get; set; }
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
    /// A name and value; on a condition, Replace says whether the attribute must exist.
    /// </summary>
    public class Attribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool Replace { get; set; }
    }
}

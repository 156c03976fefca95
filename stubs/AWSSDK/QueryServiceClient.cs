// Stands in for the AWS SDK for .NET's Query-protocol client machinery (the part of AWSSDK.RDS,
// AWSSDK.SimpleEmail and AWSSDK.SimpleDB that sends a request): a form-encoded POST signed with
// Signature Version 4, whose XML reply is returned and whose error reply is raised as the service's exception.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Amazon.Runtime.QueryStub
{
    /// <summary>Connection settings shared by the stand-in clients.</summary>
    public class QueryServiceConfig
    {
        /// <summary>Endpoint, e.g. https://rds.eu-west-1.amazonaws.com/ or http://127.0.0.1:5000.</summary>
        public string ServiceURL { get; set; }
        /// <summary>Retries after a 5xx reply or a network failure (never after a 4xx).</summary>
        public int MaxErrorRetry { get; set; } = 2;
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public ICredentials ProxyCredentials { get; set; }
    }

    /// <summary>Base of the stand-in clients: sends one Query API action and returns the reply's XML.</summary>
    public abstract class QueryServiceClient
    {
        const string ContentType = "application/x-www-form-urlencoded; charset=utf-8";
        static readonly Regex RegionLabel = new Regex(@"^[a-z]{2}(-[a-z]+)+-\d+$");

        readonly string accessKey, secretKey, signingService, version;
        readonly QueryServiceConfig config;

        protected QueryServiceClient(string accessKey, string secretKey, QueryServiceConfig config, string signingService, string version)
        {
            this.accessKey = accessKey ?? "";
            this.secretKey = secretKey ?? "";
            this.config = config ?? new QueryServiceConfig();
            this.signingService = signingService;
            this.version = version;
        }

        /// <summary>The endpoint used when the config names none.</summary>
        protected virtual string DefaultServiceURL => $"https://{signingService}.us-east-1.amazonaws.com/";

        /// <summary>Makes the service's exception for an error reply (code is empty when the reply carries none).</summary>
        protected abstract Exception CreateException(string code, string message, HttpStatusCode status);

        /// <summary>Receiver for a 5xx reply, Sender for a 4xx one, Unknown when there was no reply.</summary>
        protected static ErrorType ErrorTypeOf(HttpStatusCode status)
            => (int)status >= 500 ? ErrorType.Receiver : (int)status >= 400 ? ErrorType.Sender : ErrorType.Unknown;

        /// <summary>Sends <paramref name="action"/> with its parameters; returns the reply's root element, namespaces stripped.</summary>
        public XElement Invoke(string action, IDictionary<string, string> parameters)
        {
            var uri = new Uri(string.IsNullOrEmpty(config.ServiceURL) ? DefaultServiceURL : config.ServiceURL);
            var fields = new[] { new KeyValuePair<string, string>("Action", action), new KeyValuePair<string, string>("Version", version) }
                .Concat(parameters ?? new Dictionary<string, string>());
            var body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Encode(f.Key) + "=" + Encode(f.Value ?? ""))));

            for (int attempt = 0; ; attempt++)
            {
                bool lastTry = attempt >= Math.Max(0, config.MaxErrorRetry);
                try
                {
                    using (var response = (HttpWebResponse)Send(uri, body).GetResponse())
                        return StripNamespaces(XDocument.Parse(ReadBody(response)).Root);
                }
                catch (WebException e) when (e.Response is HttpWebResponse response)
                {
                    using (response)
                    {
                        if ((int)response.StatusCode >= 500 && !lastTry) { Pause(attempt); continue; }
                        throw ErrorFrom(response);
                    }
                }
                catch (WebException e)
                {
                    if (!lastTry) { Pause(attempt); continue; }
                    throw CreateException("", e.Message, 0);
                }
            }
        }

        static void Pause(int attempt) => Thread.Sleep(100 << Math.Min(attempt, 6));

        HttpWebRequest Send(Uri uri, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = ContentType;
            request.ServicePoint.Expect100Continue = false;
            if (!string.IsNullOrEmpty(config.ProxyHost))
                request.Proxy = new WebProxy(config.ProxyHost, config.ProxyPort > 0 ? config.ProxyPort : 80) { Credentials = config.ProxyCredentials };
            Sign(request, uri, body);
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            return request;
        }

        // Signature Version 4: https://docs.aws.amazon.com/general/latest/gr/sigv4_signing.html
        void Sign(HttpWebRequest request, Uri uri, byte[] body)
        {
            var now = DateTime.UtcNow;
            string amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'"), date = now.ToString("yyyyMMdd");
            string region = uri.Host.Split('.').FirstOrDefault(l => RegionLabel.IsMatch(l)) ?? "us-east-1";
            string scope = $"{date}/{region}/{signingService}/aws4_request";
            const string signedHeaders = "content-type;host;x-amz-date";

            string canonicalRequest = string.Join("\n",
                "POST", uri.AbsolutePath, "",
                "content-type:" + ContentType, "host:" + uri.Authority, "x-amz-date:" + amzDate, "",
                signedHeaders, Sha256(body));
            string stringToSign = string.Join("\n",
                "AWS4-HMAC-SHA256", amzDate, scope, Sha256(Encoding.UTF8.GetBytes(canonicalRequest)));

            byte[] key = Encoding.UTF8.GetBytes("AWS4" + secretKey);
            foreach (var part in new[] { date, region, signingService, "aws4_request" })
                key = Hmac(key, part);
            request.Headers["X-Amz-Date"] = amzDate;
            request.Headers[HttpRequestHeader.Authorization] =
                $"AWS4-HMAC-SHA256 Credential={accessKey}/{scope}, SignedHeaders={signedHeaders}, Signature={Hex(Hmac(key, stringToSign))}";
        }

        Exception ErrorFrom(HttpWebResponse response)
        {
            string code = "", message = response.StatusDescription;
            try
            {
                var nodes = XDocument.Parse(ReadBody(response)).Descendants().ToList();
                var codeNode = nodes.FirstOrDefault(n => n.Name.LocalName == "Code");
                var messageNode = nodes.FirstOrDefault(n => n.Name.LocalName == "Message");
                if (codeNode != null) code = codeNode.Value.Trim();
                if (messageNode != null) message = messageNode.Value.Trim();
            }
            catch (XmlException) { } // not XML, e.g. a proxy's HTML page: keep the status text
            return CreateException(code, message, response.StatusCode);
        }

        static string ReadBody(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        static XElement StripNamespaces(XElement e) => new XElement(e.Name.LocalName,
            e.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)),
            e.Nodes().Select(n => n is XElement child ? StripNamespaces(child) : n));

        // RFC 3986: everything but the unreserved characters is %-encoded from UTF-8.
        static string Encode(string text)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        static byte[] Hmac(byte[] key, string data)
        {
            using (var h = new HMACSHA256(key)) return h.ComputeHash(Encoding.UTF8.GetBytes(data));
        }

        static string Sha256(byte[] data)
        {
            using (var h = SHA256.Create()) return Hex(h.ComputeHash(data));
        }

        static string Hex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));
    }
}

using System;
using System.Text.RegularExpressions;

namespace BelveNex.Libraries.AWS.S3.Filter
{
    /// <summary>
    /// Which keys of a bucket a step acts on: those that match the key mask (* and ?, empty for all),
    /// match neither the exclude mask nor the regular expression, and lie within the date limits.
    /// </summary>
    public class S3Filter
    {
        public string BucketName { get; set; }
        public string KeyNameMask { get; set; }
        public bool MatchCase { get; set; }
        public string ExcludeMask { get; set; }
        public string RegularExpression { get; set; }
        public bool IsOlder { get; set; }
        public DateTime OlderDateTime { get; set; }
        public bool IsNewer { get; set; }
        public DateTime NewerDateTime { get; set; }

        public bool IsMatch(string key, DateTime lastModified)
        {
            RegexOptions options = MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
            return MatchesMask(key, string.IsNullOrEmpty(KeyNameMask) ? "*" : KeyNameMask, options)
                && !(!string.IsNullOrEmpty(ExcludeMask) && MatchesMask(key, ExcludeMask, options))
                && !(!string.IsNullOrEmpty(RegularExpression) && Regex.IsMatch(key, RegularExpression, options))
                && !(IsOlder && lastModified >= OlderDateTime)
                && !(IsNewer && lastModified <= NewerDateTime);
        }

        private static bool MatchesMask(string key, string mask, RegexOptions options)
        {
            return Regex.IsMatch(key, "^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + '$', options | RegexOptions.Singleline);
        }
    }
}

// Stand-in for the maker's utility library (BelveNex.Utilities.v11): the local file search and the
// file checksum that the Amazon plug-in's S3 steps call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace BelveNex.Utilities.v11.Filter
{
    /// <summary>
    /// A file search: Source is a folder, or a path ending in a mask (* and ?), several joined by ';'.
    /// Files matching ExcludeMask or RegularExpression are left out. An attribute value of 0 takes
    /// any file, 1 only files with the attribute, 2 only files without it.
    /// </summary>
    public class FilterConstruct
    {
        public string Source { get; set; }
        public bool MatchCase { get; set; }
        public bool SubFolder { get; set; }
        public string ExcludeMask { get; set; }
        public string RegularExpression { get; set; }
        public bool IsOlder { get; set; }
        public DateTime OlderDateTime { get; set; }
        public bool IsNewer { get; set; }
        public DateTime NewerDateTime { get; set; }
        public int Readonly { get; set; }
        public int Archive { get; set; }
        public int System { get; set; }
        public int Hidden { get; set; }
        public int Compressed { get; set; }
        public int Encrypted { get; set; }
    }

    public class FileFilter
    {
        /// <summary>Set to end a running search early.</summary>
        public bool StopExecution { get; set; }

        /// <summary>The full paths of the files the filter selects, in folder order.</summary>
        public List<string> GetFileList(FilterConstruct filter)
        {
            var files = new List<string>();
            RegexOptions options = filter.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
            foreach (string source in filter.Source.Split(';'))
            {
                bool isFolder = Directory.Exists(source);
                string folder = isFolder ? source : Path.GetDirectoryName(source);
                string mask = isFolder ? "*" : Path.GetFileName(source);
                if (folder == string.Empty) folder = ".";
                if (!Directory.Exists(folder)) continue;
                foreach (string file in Directory.GetFiles(folder, "*", filter.SubFolder ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    if (StopExecution) return files;
                    string name = Path.GetFileName(file);
                    FileInfo info = new FileInfo(file);
                    if (Like(name, mask, options)
                        && !(!string.IsNullOrEmpty(filter.ExcludeMask) && Like(name, filter.ExcludeMask, options))
                        && !(!string.IsNullOrEmpty(filter.RegularExpression) && Regex.IsMatch(name, filter.RegularExpression, options))
                        && !(filter.IsOlder && info.LastWriteTime >= filter.OlderDateTime)
                        && !(filter.IsNewer && info.LastWriteTime <= filter.NewerDateTime)
                        && Has(info, FileAttributes.ReadOnly, filter.Readonly) && Has(info, FileAttributes.Archive, filter.Archive)
                        && Has(info, FileAttributes.System, filter.System) && Has(info, FileAttributes.Hidden, filter.Hidden)
                        && Has(info, FileAttributes.Compressed, filter.Compressed) && Has(info, FileAttributes.Encrypted, filter.Encrypted))
                    {
                        files.Add(file);
                    }
                }
            }
            return files;
        }

        private static bool Like(string name, string mask, RegexOptions options) =>
            Regex.IsMatch(name, "^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", options);

        private static bool Has(FileInfo info, FileAttributes attribute, int wanted) =>
            wanted == 0 || ((info.Attributes & attribute) != 0) == (wanted == 1);
    }
}

namespace BelveNex.Utilities.v11.Checksum
{
    public enum ChecksumTypes { MD5 }

    public static class FileChecksum
    {
        /// <summary>The file's checksum as hex digits.</summary>
        public static string GetFileChecksum(string path, ChecksumTypes type)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }
}

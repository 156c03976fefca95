// Stand-in for the BelveNex engine's step parameters, result datasets and the maker's utility
// library, holding only what the Amazon plug-in calls.
using System;
using System.Collections.Generic;

namespace BelveNex.Plugins
{
    /// <summary>A step's raw parameters, keyed by attribute name without regard to case.</summary>
    public class AmlParam
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public AmlParam(IDictionary<string, string> values)
        {
            foreach (var pair in values) this.values[pair.Key] = pair.Value;
        }

        public bool Has(string key) => values.ContainsKey(key);

        public string GetString(string key) => values[key];

        public string GetString(string key, string defaultValue) => Has(key) ? values[key] : defaultValue;
    }
}

namespace BelveNex.Plugins.Types
{
    /// <summary>A table of results that a step hands back to the task.</summary>
    public class DataSet
    {
        public string[] Columns { get; }
        public List<object[]> Rows { get; } = new List<object[]>();

        public DataSet(params string[] columns)
        {
            Columns = columns;
        }

        public object[] CreateRow(params object[] values)
        {
            if (values.Length != Columns.Length)
            {
                throw new ArgumentException($"A row needs {Columns.Length} values, not {values.Length}.");
            }
            return values;
        }
    }
}

namespace BelveNex.Utilities.v11
{
    public static class StringUtilities
    {
        /// <summary>Parses an enum name, ignoring case; anything else gives the default.</summary>
        public static T StringToEnum<T>(this string value, T defaultValue) where T : struct
        {
            T result;
            return !string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), true, out result) ? result : defaultValue;
        }
    }
}

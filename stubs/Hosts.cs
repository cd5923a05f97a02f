// Part of the stand-ins in stubs/: reads the hosts' state (the "wmi" machines and the "directory"
// entries) from stubs/hosts.json, or the file that UQT_HOSTS names, and evaluates the WQL that the
// WMI and Configuration Manager stand-ins are asked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Stubs
{
    internal static class Hosts
    {
        /// <summary>
        /// Reads the host-data file afresh, so a change to it shows at the next call.
        /// </summary>
        public static JsonElement Load()
        {
            var path = Environment.GetEnvironmentVariable("UQT_HOSTS");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, "hosts.json");
            }
            using (var document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                return document.RootElement.Clone();
            }
        }

        public static bool TryGet(JsonElement obj, string name, out JsonElement value)
        {
            foreach (var property in obj.EnumerateObject())
            {
                if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    value = property.Value;
                    return true;
                }
            }
            value = default(JsonElement);
            return false;
        }

        /// <summary>
        /// The namespace that a WMI path such as \\PC01\root\cimv2 names; a machine or namespace that
        /// the data lacks fails as an unreachable host does.
        /// </summary>
        public static JsonElement Namespace(string path)
        {
            var parts = path.TrimStart('\\').Split(new[] {'\\'}, 2);
            JsonElement machine;
            JsonElement ns;
            if (!TryGet(Load().GetProperty("wmi"), parts[0], out machine) ||
                !TryGet(machine, parts[1].Replace('\\', '/'), out ns))
            {
                throw new COMException(string.Format("The RPC server is unavailable: {0}", path),
                    unchecked((int) 0x800706BA));
            }
            return ns;
        }

        public static List<Dictionary<string, object>> Instances(JsonElement ns, string className)
        {
            JsonElement instances;
            return TryGet(ns, className, out instances)
                ? instances.EnumerateArray().Select(ToValues).ToList()
                : new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// One JSON object as properties: strings, longs, doubles, booleans and string arrays.
        /// </summary>
        public static Dictionary<string, object> ToValues(JsonElement obj)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in obj.EnumerateObject())
            {
                var v = property.Value;
                long number;
                switch (v.ValueKind)
                {
                    case JsonValueKind.String:
                        values[property.Name] = v.GetString();
                        break;
                    case JsonValueKind.Number:
                        values[property.Name] = v.TryGetInt64(out number) ? (object) number : v.GetDouble();
                        break;
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        values[property.Name] = v.GetBoolean();
                        break;
                    case JsonValueKind.Array:
                        values[property.Name] = v.EnumerateArray().Select(e => e.GetString()).ToArray();
                        break;
                }
            }
            return values;
        }

        public static object Get(Dictionary<string, object> values, string name)
        {
            object value;
            return values != null && values.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// A single value as text; null when it is unset or an array.
        /// </summary>
        public static string Text(object value)
        {
            return value == null || value is string[] ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    internal static class Wql
    {
        private static readonly Regex Token = new Regex(@"'(?:\\.|[^\\'])*'|[=,]|[^\s=,']+");

        /// <summary>
        /// Runs "select [distinct] *|prop, ... from Class [where cond and|or cond ...]", each cond
        /// "prop = literal" or "prop like 'pattern'", or a bare class name, over one namespace.
        /// </summary>
        public static List<Dictionary<string, object>> Run(JsonElement ns, string query)
        {
            var tokens = Token.Matches(query).Select(m => m.Value).ToList();
            if (!Is(tokens[0], "select"))
            {
                return Hosts.Instances(ns, query.Trim());
            }
            var i = 1;
            var distinct = Is(tokens[i], "distinct");
            if (distinct)
            {
                i++;
            }
            var props = new List<string>();
            for (; !Is(tokens[i], "from"); i++)
            {
                if (tokens[i] != ",")
                {
                    props.Add(tokens[i]);
                }
            }
            var rows = Hosts.Instances(ns, tokens[i + 1]);
            // "and" binds tighter than "or": the conditions form ORed groups of ANDed terms.
            var groups = new List<List<string[]>> {new List<string[]>()};
            for (i += 3; i + 2 < tokens.Count; i += 4)
            {
                groups.Last().Add(tokens.GetRange(i, 3).ToArray());
                if (i + 3 < tokens.Count && Is(tokens[i + 3], "or"))
                {
                    groups.Add(new List<string[]>());
                }
            }
            rows = rows.Where(r => groups.Any(g => g.All(c => Test(r, c)))).ToList();
            if (props[0] != "*")
            {
                rows = rows.Select(r => props.ToDictionary(p => p, p => Hosts.Get(r, p),
                    StringComparer.OrdinalIgnoreCase)).ToList();
            }
            return distinct
                ? rows.GroupBy(r => string.Join("\n", r.Values.Select(Hosts.Text)), StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First()).ToList()
                : rows;
        }

        private static bool Is(string token, string word)
        {
            return string.Equals(token, word, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Test(Dictionary<string, object> row, string[] condition)
        {
            var text = Hosts.Text(Hosts.Get(row, condition[0].Split('.').Last()));
            var literal = condition[2].StartsWith("'")
                ? Regex.Replace(condition[2].Substring(1, condition[2].Length - 2), @"\\(.)", "$1")
                : condition[2];
            if (text == null)
            {
                return false;
            }
            return Is(condition[1], "like")
                ? Regex.IsMatch(text, "^" + Regex.Escape(literal).Replace("%", ".*").Replace("_", ".") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline)
                : string.Equals(text, literal, StringComparison.OrdinalIgnoreCase);
        }
    }
}

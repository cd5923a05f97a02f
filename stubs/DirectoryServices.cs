// Stand-in for System.DirectoryServices (LDAP and the ADSI WinNT user object), whose package throws
// PlatformNotSupportedException off Windows: only the members that UQTLibrary calls, answering from
// the "directory" entries of the host-data file (see Hosts.cs).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Stubs;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        public DirectoryEntry(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(DirectoryData.Find(DirectoryData.Bind(Path))); }
        }

        public Guid Guid
        {
            // Parses objectGUID from its text in the host data. The real objectGUID property holds
            // the GUID's 16 bytes, and the real Guid property reads the object's GUID directly.
            get { return new Guid(Properties["objectGUID"].Value.ToString()); }
        }

        /// <summary>
        /// There is no COM here: the ADSI user object is a DispatchProxy for the ActiveDs.IADsUser
        /// interface that the caller embeds.
        /// </summary>
        public object NativeObject
        {
            get
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("ActiveDs.IADsUser"))
                    .First(t => t != null);
                var user = (AdsUser) DispatchProxy.Create(type, typeof(AdsUser));
                user.Entry = DirectoryData.Find(DirectoryData.Bind(Path));
                return user;
            }
        }

        public void Dispose()
        {
        }
    }

    internal class AdsUser : DispatchProxy
    {
        internal Dictionary<string, object> Entry;

        /// <summary>
        /// Answers PasswordExpirationDate (DispId 49) from the FILETIME in
        /// msDS-UserPasswordExpiryTimeComputed.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var dispId = targetMethod.GetCustomAttribute<DispIdAttribute>();
            if (dispId == null || dispId.Value != 49 || args.Length != 0)
            {
                throw new NotSupportedException(targetMethod.Name);
            }
            return DateTime.FromFileTime(long.Parse(DirectoryData.Values(Entry, "msDS-UserPasswordExpiryTimeComputed")[0]));
        }
    }

    public class PropertyCollection
    {
        private readonly Dictionary<string, object> _entry;

        internal PropertyCollection(Dictionary<string, object> entry)
        {
            _entry = entry;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(DirectoryData.Values(_entry, propertyName)); }
        }
    }

    /// <summary>
    /// Holds every value as a string. The real collection gives values typed by the attribute's
    /// syntax, such as integers, byte arrays or COM large-integer objects.
    /// </summary>
    public class PropertyValueCollection
    {
        private readonly List<string> _values;

        internal PropertyValueCollection(List<string> values)
        {
            _values = values;
        }

        public int Count
        {
            get { return _values.Count; }
        }

        /// <summary>
        /// The one value, null for none, or all of them as an array.
        /// </summary>
        public object Value
        {
            // Several values come back as a string[] here, where the real property gives an
            // object[].
            get { return _values.Count == 0 ? null : _values.Count == 1 ? _values[0] : (object) _values.ToArray(); }
        }

        public object this[int index]
        {
            get { return _values[index]; }
        }
    }

    public enum SearchScope
    {
        Subtree
    }

    public class DirectorySearcher : IDisposable
    {
        /// <summary>
        /// Leaves SearchRoot null, so FindAll throws NullReferenceException; the real searcher then
        /// searches the current user's domain.
        /// </summary>
        public DirectorySearcher()
        {
        }

        public DirectorySearcher(DirectoryEntry searchRoot)
        {
            SearchRoot = searchRoot;
        }

        /// <summary>
        /// Starts null here, and a search with no filter set throws; the real default is
        /// (objectClass=*).
        /// </summary>
        public string Filter { get; set; }

        public DirectoryEntry SearchRoot { get; set; }

        /// <summary>
        /// PageSize and SearchScope are kept but ignored, so every search covers the whole subtree
        /// of its root, unlike the real searcher, which honours the Base and OneLevel scopes.
        /// </summary>
        public int PageSize { get; set; }

        public SearchScope SearchScope { get; set; }

        public SearchResult FindOne()
        {
            return FindAll().Cast<SearchResult>().FirstOrDefault();
        }

        /// <summary>
        /// The entries of the root's subtree, in file order, that the filter matches.
        /// </summary>
        public SearchResultCollection FindAll()
        {
            var root = DirectoryData.Bind(SearchRoot.Path);
            return new SearchResultCollection(DirectoryData.Entries().Where(e =>
                {
                    var dn = DirectoryData.Dn(e);
                    return (string.Equals(dn, root, StringComparison.OrdinalIgnoreCase) ||
                            dn.EndsWith("," + root, StringComparison.OrdinalIgnoreCase)) && DirectoryData.Match(e, Filter);
                })
                .Select(e => new SearchResult(e)).ToList());
        }

        public void Dispose()
        {
        }
    }

    public class SearchResultCollection : IEnumerable, IDisposable
    {
        private readonly List<SearchResult> _results;

        internal SearchResultCollection(List<SearchResult> results)
        {
            _results = results;
        }

        public IEnumerator GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class SearchResult
    {
        private readonly Dictionary<string, object> _entry;

        internal SearchResult(Dictionary<string, object> entry)
        {
            _entry = entry;
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(_entry); }
        }

        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry("LDAP://" + DirectoryData.Dn(_entry));
        }
    }

    internal static class DirectoryData
    {
        public static List<Dictionary<string, object>> Entries()
        {
            return Hosts.Load().GetProperty("directory").EnumerateArray().Select(Hosts.ToValues).ToList();
        }

        public static List<string> Values(Dictionary<string, object> entry, string attribute)
        {
            var value = Hosts.Get(entry, attribute);
            return value == null ? new List<string>() : (value as string[] ?? new[] {Hosts.Text(value)}).ToList();
        }

        public static string Dn(Dictionary<string, object> entry)
        {
            return Values(entry, "distinguishedName").First();
        }

        public static Dictionary<string, object> Find(string dn)
        {
            return Entries().FirstOrDefault(e => string.Equals(Dn(e), dn, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The DC= parts of a DN: joined with commas, the domain's DN; with dots, its DNS name.
        /// </summary>
        private static string DomainOf(string dn, string separator)
        {
            return string.Join(separator, dn.Split(',').Select(p => p.Trim())
                .Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                .Select(p => separator == "," ? p : p.Substring(3)));
        }

        /// <summary>
        /// "CORP" and "corp.example.com" both name DC=corp,DC=example,DC=com.
        /// </summary>
        public static bool InDomain(string dn, string domain)
        {
            var name = DomainOf(dn, ".");
            return string.Equals(name, domain, StringComparison.OrdinalIgnoreCase) ||
                   name.StartsWith(domain + ".", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The DN that an LDAP://DN, LDAP://domain or WinNT://DOMAIN/user path names; a path to no
        /// entry fails as binding to a missing object does.
        /// </summary>
        public static string Bind(string path)
        {
            var dns = Entries().Select(e => new {dn = Dn(e), sam = Values(e, "sAMAccountName")}).ToList();
            string dn;
            if (path.StartsWith("WinNT://", StringComparison.OrdinalIgnoreCase))
            {
                var parts = path.Substring(8).Split('/');
                dn = dns.Where(e => InDomain(e.dn, parts[0]) && e.sam.Contains(parts[1], StringComparer.OrdinalIgnoreCase))
                    .Select(e => e.dn).FirstOrDefault();
            }
            else
            {
                var name = path.Substring(7);
                dn = name.Contains("=")
                    ? dns.Select(e => e.dn).FirstOrDefault(d => string.Equals(d, name, StringComparison.OrdinalIgnoreCase))
                    : dns.Where(e => InDomain(e.dn, name)).Select(e => DomainOf(e.dn, ",")).FirstOrDefault();
            }
            if (dn == null)
            {
                throw new COMException(string.Format("There is no such object on the server: {0}", path),
                    unchecked((int) 0x80072030));
            }
            return dn;
        }

        /// <summary>
        /// Evaluates an RFC 4515 filter: &amp;, |, !, and attr=value with \XX escapes and unescaped
        /// '*' wildcards; values compare case-insensitively, and any value of an attribute may match.
        /// </summary>
        public static bool Match(Dictionary<string, object> entry, string filter)
        {
            var pos = 0;
            return Match(entry, filter, ref pos);
        }

        private static bool Match(Dictionary<string, object> entry, string filter, ref int pos)
        {
            var op = filter[++pos];
            if (op == '&' || op == '|' || op == '!')
            {
                var results = new List<bool>();
                for (pos++; filter[pos] == '('; )
                {
                    results.Add(Match(entry, filter, ref pos));
                }
                pos++;
                return op == '&' ? results.All(r => r) : op == '|' ? results.Any(r => r) : !results[0];
            }
            var end = filter.IndexOf(')', pos);
            var item = filter.Substring(pos, end - pos);
            pos = end + 1;
            var eq = item.IndexOf('=');
            var pattern = "^" + string.Join(".*", item.Substring(eq + 1).Split('*').Select(p => Regex.Escape(
                Regex.Replace(p, @"\\([0-9a-fA-F]{2})", m => ((char) Convert.ToInt32(m.Groups[1].Value, 16)).ToString())))) + "$";
            return Values(entry, item.Substring(0, eq))
                .Any(v => Regex.IsMatch(v, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline));
        }
    }
}

// Stand-in for System.Management (WMI), whose package throws PlatformNotSupportedException off
// Windows: only the members that UQTLibrary calls, answering from the "wmi" machines of the
// host-data file (see Hosts.cs).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Stubs;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }
    }

    public class SelectQuery
    {
        /// <summary>
        /// Takes a whole WQL select, or a class name alone for all its instances.
        /// </summary>
        public SelectQuery(string queryOrClassName)
        {
            QueryString = queryOrClassName;
        }

        internal string QueryString { get; private set; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _values;

        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            _values = values;
        }

        public object this[string propertyName]
        {
            // An unknown property name gives null in this stub, unlike System.Management, which
            // throws ManagementException (Not found).
            get { return Hosts.Get(_values, propertyName); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> values) : base(values)
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope _scope;
        private readonly SelectQuery _query;

        public ManagementObjectSearcher(SelectQuery query) : this(new ManagementScope(@"\\.\root\cimv2"), query)
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
        {
            _scope = scope;
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Wql.Run(Hosts.Namespace(_scope.Path), _query.QueryString)
                .Select(v => new ManagementObject(v)).ToList());
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass
    {
        private readonly string _path;
        private readonly string _className;

        /// <summary>
        /// options is ignored here; path is only kept as the namespace path that Hosts.Namespace
        /// looks up.
        /// </summary>
        public ManagementClass(string path, string className, object options)
        {
            _path = path;
            _className = className;
        }

        /// <summary>
        /// Gives the out-parameters that the data holds under "Class.Method".
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            JsonElement outParameters;
            // inParameters and options are ignored, so each call gives the same stored
            // out-parameters whatever is passed, unlike System.Management, which runs the method
            // on the host.
            if (!Hosts.TryGet(Hosts.Namespace(_path), _className + "." + methodName, out outParameters))
            {
                throw new InvalidOperationException(string.Format("Method not found: {0}.{1}", _className, methodName));
            }
            return new ManagementBaseObject(Hosts.ToValues(outParameters));
        }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>
        /// Parses a CIM datetime, yyyyMMddHHmmss.ffffff then the sign and the offset from UTC in
        /// minutes, into local time.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            var time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            var offset = TimeSpan.FromMinutes(int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture));
            return new DateTimeOffset(time, offset).LocalDateTime;
        }
    }
}

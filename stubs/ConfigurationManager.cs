// Stand-in for the Configuration Manager SMS Provider SDK, which no registry serves: only the
// members that UQTLibrary calls, answering from the "root/sms" namespace of a site server in the
// host-data file (see Hosts.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Stubs;

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
    public class SmsNamedValuesDictionary
    {
    }

    public class SmsException : Exception
    {
        public SmsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    public class WqlConnectionManager
    {
        public WqlConnectionManager(SmsNamedValuesDictionary namedValues)
        {
        }

        public QueryProcessor QueryProcessor { get; private set; }

        /// <summary>
        /// Binds the queries to the machine's root/sms; a machine without one throws SmsException.
        /// </summary>
        public bool Connect(string machine, string userName, string password)
        {
            var path = string.Format(@"\\{0}\root\sms", machine);
            try
            {
                Hosts.Namespace(path);
            }
            catch (COMException e)
            {
                throw new SmsException(string.Format("Cannot connect to the SMS Provider on {0}", machine), e);
            }
            QueryProcessor = new QueryProcessor(path);
            return true;
        }
    }

    public class QueryProcessor
    {
        private readonly string _path;

        internal QueryProcessor(string path)
        {
            _path = path;
        }

        public IEnumerable<WqlResultObject> ExecuteQuery(string query)
        {
            return Wql.Run(Hosts.Namespace(_path), query).Select(v => new WqlResultObject(v)).ToList();
        }
    }

    public class WqlResultObject
    {
        private readonly Dictionary<string, object> _values;

        internal WqlResultObject(Dictionary<string, object> values)
        {
            _values = values;
        }

        public WqlResultProperty this[string name]
        {
            get { return new WqlResultProperty(Hosts.Get(_values, name)); }
        }

        /// <summary>
        /// Properties[name] reads the same property as this[name].
        /// </summary>
        public WqlResultObject Properties
        {
            get { return this; }
        }
    }

    public class WqlResultProperty
    {
        private readonly object _value;

        internal WqlResultProperty(object value)
        {
            _value = value;
        }

        /// <summary>
        /// The property as text, null when it is unset.
        /// </summary>
        public string StringValue
        {
            get { return Hosts.Text(_value); }
        }

        /// <summary>
        /// The property's array, empty when it is unset.
        /// </summary>
        public string[] StringArrayValue
        {
            get { return _value as string[] ?? new string[0]; }
        }
    }
}

// Stand-in for WMI's objects, classes and WQL queries (System.Management), answered from the
// instances of the server file that ManagementScope reads; no Linux machine has WMI.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, string> _values;

        internal PropertyDataCollection(Dictionary<string, string> values)
        {
            _values = values;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                if (!_values.TryGetValue(propertyName, out var value))
                {
                    throw new ManagementException("Not found");
                }

                return new PropertyData(value);
            }
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        public PropertyDataCollection Properties { get; private set; }

        /// <summary>
        /// Takes the instance's attributes as properties: all of them, or only those named.
        /// </summary>
        internal void Load(XElement instance, ICollection<string> propertyNames = null)
        {
            Properties = new PropertyDataCollection(instance.Attributes()
                .Where(attribute => propertyNames == null || propertyNames.Contains(attribute.Name.LocalName))
                .ToDictionary(attribute => attribute.Name.LocalName, attribute => attribute.Value));
        }

        /// <summary>
        /// The stand-in holds no native WMI resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementScope Scope { get; set; }
        public ManagementPath Path { get; set; }

        /// <summary>
        /// Loads the whole instance that the CLASS.KEY=VALUE after the path's last ':' names.
        /// </summary>
        public void Get()
        {
            var key = Path.ToString().Split(':').Last().Split(new[] { '.', '=' }, 3);

            var instance = Scope.GetInstances(key[0])
                .FirstOrDefault(i => key.Length == 3 && (string)i.Attribute(key[1]) == key[2]);

            if (instance == null)
            {
                throw new ManagementException("Not found");
            }

            Load(instance);
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects = new List<ManagementObject>();

        internal ManagementObjectCollection(IEnumerable<XElement> instances, ICollection<string> propertyNames)
        {
            foreach (var instance in instances)
            {
                var managementObject = new ManagementObject();
                managementObject.Load(instance, propertyNames);
                _objects.Add(managementObject);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        /// <summary>
        /// The stand-in holds no native WMI resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementClass : ManagementBaseObject
    {
        private readonly ManagementScope _scope;
        private readonly ManagementPath _path;

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            _scope = scope;
            _path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(_scope.GetInstances(_path.ToString()), null);
        }
    }

    public class WqlObjectQuery
    {
        public WqlObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope _scope;
        private readonly WqlObjectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, WqlObjectQuery query)
        {
            _scope = scope;
            _query = query;
        }

        /// <summary>
        /// Answers "select * from CLASS" with whole instances, "select P1, P2 from CLASS" with
        /// instances that hold only those properties.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var query = Regex.Match(_query.QueryString, @"^\s*select\s+(.+?)\s+from\s+(\w+)\s*$", RegexOptions.IgnoreCase);

            if (!query.Success)
            {
                throw new ManagementException("Invalid query");
            }

            var properties = query.Groups[1].Value.Trim();
            var propertyNames = properties == "*" ? null : properties.Split(',').Select(name => name.Trim()).ToList();

            return new ManagementObjectCollection(_scope.GetInstances(query.Groups[2].Value), propertyNames);
        }

        /// <summary>
        /// The stand-in holds no native WMI resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

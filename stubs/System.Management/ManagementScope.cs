// Stand-in for the WMI client (System.Management) and the Configuration Manager server behind
// it, which no Linux machine can have. A server HOST is the file HOST.xml in the folder that the
// environment variable WMI_STANDIN_DIR names: <server user=".." password="..">, holding
// <namespace path=".."> elements with one element per instance, one attribute per property.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Impersonate
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ObjectGetOptions
    {
    }

    public class ManagementPath
    {
        private readonly string _path;

        public ManagementPath(string path)
        {
            _path = path;
        }

        public override string ToString()
        {
            return _path;
        }
    }

    public class ManagementException : SystemException
    {
        internal ManagementException(string message) : base(message) { }
    }

    public class ManagementScope
    {
        private readonly ConnectionOptions _options;
        private List<XElement> _instances;

        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = new ManagementPath(path);
            _options = options;
        }

        public ManagementPath Path { get; }

        /// <summary>
        /// Reads the server file of the path's \\HOST\NAMESPACE and keeps that namespace's instances.
        /// </summary>
        public void Connect()
        {
            var hostAndNamespace = Path.ToString().TrimStart('\\').Split(new[] { '\\' }, 2);
            var folder = Environment.GetEnvironmentVariable("WMI_STANDIN_DIR");
            var file = System.IO.Path.Combine(folder ?? string.Empty, hostAndNamespace[0] + ".xml");

            if (string.IsNullOrEmpty(folder) || !File.Exists(file))
            {
                throw new COMException("The RPC server is unavailable.", unchecked((int)0x800706BA));
            }

            var server = XElement.Load(file);

            if ((string)server.Attribute("user") != _options.Username || (string)server.Attribute("password") != _options.Password)
            {
                throw new UnauthorizedAccessException("Access is denied.");
            }

            var wmiNamespace = server.Elements("namespace").FirstOrDefault(n => string.Equals(
                (string)n.Attribute("path"), hostAndNamespace.ElementAtOrDefault(1), StringComparison.OrdinalIgnoreCase));

            if (wmiNamespace == null)
            {
                throw new ManagementException("Invalid namespace");
            }

            _instances = wmiNamespace.Elements().ToList();
        }

        /// <summary>
        /// Connects on first use, as WMI's scopes do.
        /// </summary>
        internal IEnumerable<XElement> GetInstances(string className)
        {
            if (_instances == null)
            {
                Connect();
            }

            return _instances.Where(instance => instance.Name.LocalName == className);
        }
    }
}

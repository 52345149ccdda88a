// Stand-in for WMI (System.Management), which is Windows-only: Win32_ComputerSystemProduct's UUID,
// Version and Name are read from /sys/class/dmi/id/product_uuid, product_version and product_name,
// empty where a file is missing.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!query.Contains("Win32_ComputerSystemProduct"))
                throw new ManagementException("Only Win32_ComputerSystemProduct can be queried.");
            return new ManagementObjectCollection(new[] { new ManagementObject() });
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly IEnumerable<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();
    }

    public class PropertyDataCollection
    {
        static readonly Dictionary<string, string> Files = new Dictionary<string, string>
        {
            { "UUID", "product_uuid" }, { "Version", "product_version" }, { "Name", "product_name" }
        };

        /// <summary>The property, with an empty value when this machine does not tell it; null for another name.</summary>
        public PropertyData this[string name]
        {
            get
            {
                string file;
                try
                {
                    return Files.TryGetValue(name, out file) ? new PropertyData(File.ReadAllText("/sys/class/dmi/id/" + file).Trim()) : null;
                }
                catch (IOException) { return new PropertyData(""); }
                catch (UnauthorizedAccessException) { return new PropertyData(""); }
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}

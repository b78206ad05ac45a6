// Setup side of the System.Management stand-in: the WMI hosts it answers for, their namespaces
// and instances, filled by tests and the example.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Wmi
{
    /// <summary>
    /// A host reached by name that accepts one user name and password.
    /// </summary>
    public class Machine
    {
        internal static readonly ConcurrentDictionary<string, Machine> All =
            new ConcurrentDictionary<string, Machine>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, Namespace> Namespaces = new Dictionary<string, Namespace>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Registers the machine, replacing one of the same name.
        /// </summary>
        public Machine(string name, string username, string password)
        {
            Username = username;
            Password = password;
            All[name] = this;
        }

        internal string Username { get; }
        internal string Password { get; }

        /// <summary>
        /// The namespace at that path (e.g. root\virtualization\v2), made on first use.
        /// </summary>
        public Namespace this[string path] =>
            Namespaces.TryGetValue(path, out var ns) ? ns : Namespaces[path] = new Namespace();
    }

    public class Namespace
    {
        internal readonly List<Instance> Instances = new List<Instance>();

        /// <summary>
        /// Adds an instance of the class with the properties of values (e.g. an anonymous object),
        /// each as typed there; an Instance as a value refers to that instance, as association
        /// ends do.
        /// </summary>
        public Instance Add(string className, object values)
        {
            var instance = new Instance(this, className,
                values.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(values), StringComparer.OrdinalIgnoreCase));
            Instances.Add(instance);
            return instance;
        }
    }

    public class Instance
    {
        internal readonly Dictionary<string, object> Properties;

        internal Instance(Namespace owner, string className, Dictionary<string, object> properties)
        {
            Owner = owner;
            ClassName = className;
            Properties = properties;
        }

        internal Namespace Owner { get; }
        internal string ClassName { get; }

        internal object this[string property] => Properties.TryGetValue(property, out var value) ? value : null;
    }
}

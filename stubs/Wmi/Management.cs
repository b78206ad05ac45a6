// Stands in for System.Management (the WMI client) together with a Hyper-V host's WMI repository:
// only the members the Hyper-V checker calls. Queries are WQL evaluated over the instances that
// Wmi.Machine holds in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Wmi;

namespace System.Management
{
    public class ManagementException : Exception
    {
        internal ManagementException(string message) : base(message) { }
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Has no members in this stub, while the real EnumerationOptions carries settings such as a
    /// timeout and a block size.
    /// </summary>
    public class EnumerationOptions { }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString) { QueryString = queryString; }

        internal string QueryString { get; }
    }

    /// <summary>
    /// Path \\machine\namespace. Connect fails for an unknown machine or namespace and refuses
    /// credentials other than the machine's.
    /// </summary>
    public class ManagementScope
    {
        internal Namespace Namespace;

        public ManagementScope(string path, ConnectionOptions options) { Path = path; Options = options; }

        internal string Path { get; }
        internal ConnectionOptions Options { get; }

        public void Connect()
        {
            var path = Regex.Match(Path, @"^\\\\([^\\]+)\\(.+)$");
            Machine machine;
            if (!path.Success || !Machine.All.TryGetValue(path.Groups[1].Value, out machine))
                throw new COMException("The RPC server is unavailable.", unchecked((int)0x800706BA));
            if (!string.Equals(machine.Username, Options?.Username, StringComparison.OrdinalIgnoreCase) ||
                machine.Password != Options?.Password)
                throw new UnauthorizedAccessException("Access is denied.");
            if (!machine.Namespaces.TryGetValue(path.Groups[2].Value, out Namespace))
                throw new ManagementException("Invalid namespace ");
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { this.scope = scope; this.query = query; }

        public void Dispose() { }

        /// <summary>
        /// SELECT a, b | * FROM class [WHERE p = 'v' AND p LIKE 'v%' ...]: names and values compare
        /// without regard to case, \\ and \' are escapes in literals, % and _ wildcards in LIKE.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            if (scope.Namespace == null) scope.Connect();
            const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            // Only part of WQL parses here: a single class and a WHERE clause of = and LIKE tests
            // on quoted values joined by AND. OR, NOT, other operators and unquoted values all
            // give "Invalid query", though the real service accepts them.
            var wql = Regex.Match(query.QueryString, @"^\s*select\s+(.+?)\s+from\s+(\w+)(?:\s+where\s+(.*?))?\s*$", options);
            var where = wql.Groups[3].Value;
            var conditions = Regex.Matches(where, @"\G\s*(\w+)\s*(=|like)\s*'((?:\\.|[^'\\])*)'\s*(?:and\s|$)", options)
                .Cast<Match>().ToList();
            if (!wql.Success || conditions.Sum(c => c.Length) != where.Length)
                throw new ManagementException("Invalid query ");
            var tests = conditions.Select(c =>
            {
                var value = Regex.Replace(c.Groups[3].Value, @"\\(.)", "$1");
                var pattern = c.Groups[2].Value == "="
                    ? Regex.Escape(value)
                    : string.Concat(value.Select(ch => ch == '%' ? ".*" : ch == '_' ? "." : Regex.Escape(ch.ToString())));
                return new { Property = c.Groups[1].Value, Pattern = new Regex("^" + pattern + "$", options) };
            }).ToList();
            var select = wql.Groups[1].Value.Trim();
            var properties = select == "*" ? null : select.Split(',').Select(p => p.Trim()).ToArray();
            return new ManagementObjectCollection(scope.Namespace.Instances
                .Where(i => string.Equals(i.ClassName, wql.Groups[2].Value, StringComparison.OrdinalIgnoreCase) &&
                    tests.All(t => i[t.Property] != null &&
                        t.Pattern.IsMatch(Convert.ToString(i[t.Property], CultureInfo.InvariantCulture))))
                .Select(i => new ManagementObject(i, properties)));
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects) { this.objects = objects.ToList(); }

        public int Count => objects.Count;

        public IEnumerator GetEnumerator() => objects.GetEnumerator();

        public void Dispose() { }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Instance instance;
        private readonly string[] properties;

        internal ManagementObject(Instance instance, string[] properties) { this.instance = instance; this.properties = properties; }

        /// <summary>
        /// A property left out of the query's SELECT list is not there.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                if (properties != null && !properties.Contains(propertyName, StringComparer.OrdinalIgnoreCase))
                    throw new ManagementException("Not found ");
                return instance[propertyName];
            }
        }

        /// <summary>
        /// Follows the instances of relationshipClass that refer to this object to their other ends
        /// of relatedClass.
        /// </summary>
        public ManagementObjectCollection GetRelated(string relatedClass, string relationshipClass, string relationshipQualifier,
            string relatedQualifier, string relatedRole, string thisRole, bool classDefinitionsOnly, EnumerationOptions options)
        {
            // relationshipQualifier, relatedQualifier, relatedRole, thisRole, classDefinitionsOnly
            // and options are all ignored here. The real GetRelated uses them to narrow the
            // ASSOCIATORS OF query it sends.
            Func<Instance, string, bool> isA = (i, c) => string.Equals(i.ClassName, c, StringComparison.OrdinalIgnoreCase);
            return new ManagementObjectCollection(instance.Owner.Instances
                .Where(a => isA(a, relationshipClass) && a.Properties.Values.Contains(instance))
                .SelectMany(a => a.Properties.Values.OfType<Instance>())
                .Where(i => i != instance && isA(i, relatedClass))
                .Select(i => new ManagementObject(i, null)));
        }

        public void Dispose() { }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>
        /// yyyymmddHHMMSS.mmmmmmsUUU (UUU: minutes from UTC) to local time.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            var time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            var offset = TimeSpan.FromMinutes(int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture));
            return new DateTimeOffset(time, offset).LocalDateTime;
        }
    }
}

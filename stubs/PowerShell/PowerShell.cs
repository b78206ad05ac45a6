// Stands in for PowerShell's System.Management.Automation (PowerShell.Create, AddScript, Invoke),
// which does not run under Mono: a script of the form ($Env:NAME) gives that environment variable.
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private string script;

        public static PowerShell Create() => new PowerShell();

        public PowerShell AddScript(string script)
        {
            this.script = script;
            return this;
        }

        /// <summary>
        /// An unset variable gives no output; any other script is refused.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            var m = Regex.Match(script, @"^\(\$Env:(\w+)\)$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new NotSupportedException("Only ($Env:NAME) scripts run here: " + script);
            var value = Environment.GetEnvironmentVariable(m.Groups[1].Value);
            var output = new Collection<PSObject>();
            if (value != null) output.Add(new PSObject(value));
            return output;
        }

        public void Dispose() { }
    }

    public class PSObject
    {
        private readonly object value;

        internal PSObject(object value) => this.value = value;

        public override string ToString() => value.ToString();
    }
}

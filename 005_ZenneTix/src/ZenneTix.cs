/*
 * Exposes the VMware access layer to COM clients through the IZenneTix dual interface. The static
 * constructor scans the PowerShell module paths for a folder holding a loadable VMware.Vim.dll. It
 * then hooks assembly resolution so that VMware.Vim and VimService65 assemblies load from that
 * folder, from the PowerCLI root, or, for VMware.Vim, from the GAC. Instance members delegate to
 * one VmWareWorker. Hosts are added, VMs are enumerated synchronously, and queries are posted
 * under a generated ID whose completion and result are polled for later.
 */
using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace ZenneTix
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("6730DF08-B953-4AEB-890A-1705354D01F5")]
    public interface IZenneTix
    {
        bool VCenter { get; set; }

        bool IsVmWareVimPresent();

        void StopWork();

        void AddHost([MarshalAs(UnmanagedType.IDispatch)]object connectionProperties);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_DISPATCH)]
        Array EnumVMs(string host, int timeout);

        string PostQuery(string host, string vmName, string query, int timeout);
        int GetResultsCount();
        void ClearResults();
        bool IsQueryCompleted(string queryID);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetResult(string queryID);

        int InactivityTimeout { get; set; }

        string PowerCliRoot { get; set; }
    }

    [Guid("A35E7F27-47F9-4DB7-8C69-5DF2214A3390"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public sealed class ZenneTix : IZenneTix, IDisposable
    {
        /// <summary>
        /// Folder found by the static constructor; it stays null when the scan fails or finds
        /// nothing.
        /// </summary>
        static string powerCliModulePath = null;
        /// <summary>
        /// Fallback folder for the VMware assemblies, which can be changed at runtime through
        /// PowerCliRoot.
        /// </summary>
        static string PowerCLI65BasePath = @"C:\Program Files (x86)\VMware\Infrastructure\PowerCLI\Modules\VMware.VimAutomation.Core";

        /// <summary>
        /// Runs once, before the class is first used. A failure in the module scan is swallowed, so
        /// the resolve handler and the certificate callback are still registered.
        /// </summary>
        static ZenneTix()
        {
            try
            {
                using (var ps = PowerShell.Create())
                {
                    var windowsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    // For a 32-bit process, Sysnative maps to the native System32, so module
                    // folders under System32 are also tried through it.
                    var nativeSysDir = windowsPath + @"\Sysnative";
                    var sysDir = System.Environment.GetFolderPath(Environment.SpecialFolder.System);

                    // Appended when missing from PSModulePath so that the machine-wide module
                    // folder is scanned too.
                    var powerShellv5 = @"C:\Program Files\WindowsPowerShell\Modules";

                    var psmodulepath = ps.AddScript(@"($Env:PSModulePath)").Invoke().Select(x => x.ToString()).FirstOrDefault();
    
                    if (!psmodulepath.Contains(powerShellv5))
                        psmodulepath += ";" + powerShellv5;
            
                    // Every path under the system folder gets a Sysnative twin. For example,
                    // C:\Windows\System32\WindowsPowerShell\v1.0\Modules becomes
                    // C:\Windows\Sysnative\WindowsPowerShell\v1.0\Modules.
                    var alternativePaths = psmodulepath.Split(new[] { ';' })
                    .Where(d => d.StartsWith(sysDir))
                    .Select(d => d.Substring(sysDir.Length))                    
                    .Select(d => nativeSysDir + d);

                    var paths = psmodulepath.Split(new[] { ';' }).Concat(alternativePaths);

                    // Searches all DLLs below each existing folder and keeps the folder of the
                    // first file whose full path contains VMware.Vim.dll and that loads for
                    // reflection.
                    powerCliModulePath = paths.Where(d => Directory.Exists(d))
                        .Select(d => Directory.EnumerateFiles(d, "*.dll", SearchOption.AllDirectories))
                        .SelectMany(x => x).Where(x => x.Contains("VMware.Vim.dll"))
                        .Where(x => 
                            {
                                try
                                {
                                    Assembly.ReflectionOnlyLoadFrom(x);
                                    return true;
                                }
                                catch (Exception)
                                {
                                    return false;
                                }
                            })
                        .Select(x => Path.GetDirectoryName(x))
                        .FirstOrDefault();
                }
            }
            catch (Exception)
            {
            }

            var cDomain = AppDomain.CurrentDomain;
            // The handler is registered for the whole AppDomain but answers only for names
            // starting with VMware.Vim or VimService65.
            cDomain.AssemblyResolve += new ResolveEventHandler(domain_AssemblyResolve);

            ServicePointManager.ServerCertificateValidationCallback += ServerCertificateValidationCallback;
        }

        static bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when TLS validation reported no policy errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        static Assembly domain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("VMware.Vim") || args.Name.StartsWith("VimService65"))
            {
                // Satellite resource assemblies are left to the runtime by returning null.
                if (args.Name.Contains("resources")) return null;

                var assemblyName = new AssemblyName(args.Name).Name;
                string assemblyFile = (assemblyName + ".dll");

                Assembly asm = null;
                bool isLoaded = false;

                if (!string.IsNullOrEmpty(powerCliModulePath))
                {
                    try
                    {
                        asm = Assembly.LoadFrom(Path.Combine(powerCliModulePath, assemblyFile).ToString());
                        isLoaded = true;
                    }
                    catch (Exception)
                    {

                    }                    
                }

                // Second attempt uses the PowerCLI root, which PowerCliRoot may have changed.
                if (!isLoaded)
                {
                    try
                    {
                        asm = Assembly.LoadFrom(Path.Combine(PowerCLI65BasePath, assemblyFile).ToString());
                        isLoaded = true;
                    }
                    catch (Exception)
                    {
                    }                    
                }

                // Unlike the two attempts above, this load is not wrapped, so its failure surfaces
                // from the resolve event; the GAC holds only VMware.Vim, so another name stays null.
                if (!isLoaded && assemblyName == "VMware.Vim")
                    asm = Assembly.Load("VMware.Vim, Version=6.0.0.0, Culture=neutral, PublicKeyToken=10980b081e887e9f");

                return asm;
            }
            return null;
        }

        /// <summary>
        /// All hosts, queries and results live in this worker; Dispose and StopWork stop it.
        /// </summary>
        private readonly VmWareWorker worker = new VmWareWorker();

        public void Dispose()
        {
            worker.Stop();
        }

        public bool VCenter
        {
            get { return worker.VCenterAllowed; }
            set { worker.VCenterAllowed = value; }
        }

        /// <summary>
        /// Probes the same three places as the resolve handler, in the same order, using
        /// reflection-only loads so that nothing is loaded for execution.
        /// </summary>
        public bool IsVmWareVimPresent()
        {
            bool result = false;
            if (!string.IsNullOrEmpty(powerCliModulePath))
            {
                try
                {
                    Assembly.ReflectionOnlyLoadFrom(Path.Combine(powerCliModulePath, "VMware.Vim.dll").ToString());
                    result = true;
                }
                catch(Exception)
                { }
            }

            if (!result)
            {
                try
                {
                    Assembly.ReflectionOnlyLoadFrom(Path.Combine(PowerCLI65BasePath, "VMware.Vim.dll").ToString());
                    result = true;
                }
                catch
                { }
            }

            if (!result)
            {
                try
                {
                    Assembly.ReflectionOnlyLoad("VMware.Vim, Version=6.0.0.0, Culture=neutral, PublicKeyToken=10980b081e887e9f");
                    result = true;
                }
                catch
                { }
            }

            return result;
        }

        public void StopWork()
        {
            Dispose();
        }

        public void AddHost(object connectionProperties)
        {
            // The object must be of the ConnectionProperties class, because the as cast turns any
            // other object into null before it reaches the worker.
            var props = connectionProperties as ConnectionProperties;
			worker.AddConnection(props);
        }

        public Array EnumVMs(string host, int timeout)
        {
            // Runs synchronously under its own timeout, so exceptions from the connection reach
            // the COM caller.
            var connection = worker.GetConnection(host);
            return connection.EnumVMs(timeout);
        }

        public string PostQuery(string host, string vmName, string query, int timeout)
        {
            // Each post gets a new GUID in D format, 32 hex digits with hyphens, which the client
            // passes back to IsQueryCompleted and GetResult.
            var queryID = Guid.NewGuid().ToString("D");
            // Lowercased because the connection registers its query objects under lowercased
            // names.
            worker.Query(host, vmName, query.ToLowerInvariant(), queryID, timeout);
            return queryID;
        }

        public int GetResultsCount()
        {
            return worker.GetResultsCount();
        }

        public void ClearResults()
        {
            worker.ClearResults();
        }

        public bool IsQueryCompleted(string queryID)
        {
            return worker.IsQueryCompleted(queryID);
        }

        public object GetResult(string queryID)
        {
            return worker.GetResult(queryID);
        }

        public int InactivityTimeout { get { return worker.InactivityTimeout; } set { worker.InactivityTimeout = value; } }

        /// <summary>
        /// The path is a static field, so setting it changes the fallback for every instance and
        /// for the resolve handler.
        /// </summary>
        public string PowerCliRoot { get { return PowerCLI65BasePath; } set { PowerCLI65BasePath = value; } }
    }
}

// Device stand-in: runs one device (the Android host stand-in with the app) in its own load
// context, so each start begins from a fresh process state as on a phone; the data folder is what
// persists between starts.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Volcanoes.Device
{
    public sealed class DeviceHost : IDisposable
    {
        static readonly string[] DeviceAssemblies = { "Volcanoes", "Android.StandIn", "SQLite-net", "Newtonsoft.Json" };
        readonly Type device;
        static string HomeEnvironment;

        /// <summary>Points every HttpClient of the process at the services replacement and trusts its certificate.</summary>
        public static void UseServices(int proxyPort, X509Certificate2 certificate)
        {
            System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy("http://127.0.0.1:" + proxyPort);
            // WebClient takes its proxy from here, which otherwise keeps the first one it read.
#pragma warning disable SYSLIB0014
            System.Net.WebRequest.DefaultWebProxy = System.Net.Http.HttpClient.DefaultProxy;
#pragma warning restore SYSLIB0014
            trusted = X509CertificateLoader.LoadCertificate(certificate.Export(X509ContentType.Cert));
        }

        static X509Certificate2 trusted;

        /// <summary>The user's root store follows HOME, which is the device's data folder; it keeps only this start's certificate.</summary>
        public static void Trust()
        {
            if (trusted == null) return;
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.RemoveRange(store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, trusted.Subject, false));
                store.Add(trusted);
            }
        }

        /// <summary>Loads the device's assemblies afresh, as a new process would.</summary>
        public sealed class DeviceLoadContext : AssemblyLoadContext
        {
            public DeviceLoadContext() : base("device") { }
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return DeviceAssemblies.Contains(name.Name) || name.Name.StartsWith("SQLitePCLRaw") ? LoadFromAssemblyPath(path) : null;
            }
        }

        public DeviceHost(string dataDir)
        {
            DataDir = dataDir;
            var context = new DeviceLoadContext();
            device = context.LoadFromAssemblyName(new AssemblyName("Android.StandIn")).GetType("Android.StandIn.Device", true);
            context.LoadFromAssemblyName(new AssemblyName("Volcanoes"));
        }

        public string DataDir { get; }

        /// <summary>For a test's own call only: the store stand-in then lists the item as bought.</summary>
        public void MarkOwnedForTest(string productId) => Call("MarkOwnedForTest", productId);

        public string Start(double latitude = 37.50, double longitude = 15.09)
        {
            HomeEnvironment = HomeEnvironment ?? Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(DataDir));
            Trust();
            return (string)Call("Start", DataDir, AppContext.BaseDirectory, latitude, longitude);
        }

        /// <summary>Runs one command and returns the screen after it.</summary>
        public string Run(string command) => (string)Call("Execute", command);

        public string Screen => (string)Call("Screen");

        /// <summary>What the host recorded, one a line (analytics events, ad requests, sounds, reported errors).</summary>
        public string Records => (string)Call("Records");

        /// <summary>Waits until the screen shows what the condition looks for.</summary>
        public string WaitFor(Func<string, bool> condition, int timeoutMs = 20000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                var s = Screen;
                if (condition(s)) return s;
                if (DateTime.UtcNow > until) throw new TimeoutException("the screen never showed what was awaited:\n" + s);
                Thread.Sleep(50);
            }
        }

        public string WaitFor(string text, int timeoutMs = 20000) => WaitFor(s => s.Contains(text), timeoutMs);

        object Call(string method, params object[] args)
        {
            try { return device.GetMethod(method).Invoke(null, args); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        public void Dispose()
        {
            Call("Stop");
            if (HomeEnvironment != null) Environment.SetEnvironmentVariable("HOME", HomeEnvironment);
        }
    }
}

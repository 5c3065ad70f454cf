using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Volcanoes.Device;
using Volcanoes.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Volcanoes.Tests
{
    /// <summary>One services replacement for the test run; each test starts its own device on a fresh data folder.</summary>
    public static class TestDevice
    {
        static readonly object gate = new object();
        static ServicesServer services;
        static X509Certificate2 certificate;

        public static ServicesServer Services
        {
            get
            {
                lock (gate)
                {
                    if (services == null)
                    {
                        certificate = ServicesServer.CreateCertificate();
                        services = new ServicesServer(null, certificate);
                        services.Start();
                        DeviceHost.UseServices(services.Port, certificate);
                    }
                    return services;
                }
            }
        }

        public static string NewDataDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "volcanoes-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The app's stored preferences in the data folder.</summary>
        public static JsonElement Prefs(string dataDir) => JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "shared_prefs", "Volcanoes.json"))).RootElement;

        /// <summary>A device on the data folder (a new one when none is given), started unless asked not to.</summary>
        public static DeviceHost Launch(string dataDir = null, bool start = true)
        {
            _ = Services;
            var device = new DeviceHost(dataDir ?? NewDataDir());
            if (start) device.Start();
            return device;
        }

        /// <summary>Runs the test with the services replacement unreachable: the proxy is a port nothing listens on.</summary>
        public static void WithServicesDown(Action action)
        {
            _ = Services;
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            DeviceHost.UseServices(port, certificate);
            try { action(); }
            finally { DeviceHost.UseServices(services.Port, certificate); }
        }

        /// <summary>Runs the test with the proxy pointed at a replacement serving the given data folder (with its own certificate when one is given).</summary>
        public static void WithServicesData(string dataDir, Action action, X509Certificate2 ownCertificate = null)
        {
            _ = Services;
            using (var other = new ServicesServer(dataDir, ownCertificate ?? certificate))
            {
                other.Start();
                DeviceHost.UseServices(other.Port, other.Certificate);
                try { action(); }
                finally { DeviceHost.UseServices(services.Port, certificate); }
            }
        }
    }
}

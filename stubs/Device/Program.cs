// The device stand-in program: starts the services replacement and the app on the device, then
// reads one command a line and prints the screen after each.
using System;
using System.Globalization;
using System.IO;
using Volcanoes.Services;

namespace Volcanoes.Device
{
    static class Program
    {
        static int Main(string[] args)
        {
            string data = Path.Combine(Path.GetTempPath(), "volcanoes-device");
            double latitude = 37.50, longitude = 15.09;
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = args[i + 1]; break;
                    case "--position":
                        var p = args[i + 1].Split(',');
                        latitude = double.Parse(p[0], CultureInfo.InvariantCulture);
                        longitude = double.Parse(p[1], CultureInfo.InvariantCulture);
                        break;
                    case "--proxy-port": port = int.Parse(args[i + 1]); break;
                    default: Console.Error.WriteLine("usage: --data DIR --position LAT,LNG --proxy-port N"); return 2;
                }
            }
            Directory.CreateDirectory(data);
            // The screens go to standard output; what the app and the host log goes to standard error.
            var screen = Console.Out;
            Console.SetOut(Console.Error);
            using (var services = new ServicesServer())
            {
                services.Start(port);
                DeviceHost.UseServices(services.Port, services.Certificate);
                using (var device = new DeviceHost(data))
                {
                    screen.WriteLine(device.Start(latitude, longitude));
                    screen.Write("> ");
                    screen.Flush();
                    string line;
                    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                    {
                        screen.WriteLine(device.Run(line));
                        screen.Write("> ");
                        screen.Flush();
                    }
                }
            }
            return 0;
        }
    }
}

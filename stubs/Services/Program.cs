// Replacement for the servers the app calls: starts the local proxy server from the command line.
using System;
using System.IO;
using System.Threading;

namespace Volcanoes.Services
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 8888;
            string data = null;
            string certOut = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--data":
                        data = args[i + 1];
                        break;
                    case "--cert-out":
                        certOut = args[i + 1];
                        break;
                }
            }

            var server = new ServicesServer(data);
            server.Start(port);
            if (certOut != null)
                File.WriteAllText(certOut, server.Certificate.ExportCertificatePem());
            Console.WriteLine("listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

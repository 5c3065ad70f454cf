// Replacement for the servers the app calls: a small HTTP/1.1 proxy on 127.0.0.1 that answers the
// app's fixed addresses itself (plain http in absolute form, https through CONNECT and TLS with a
// self-signed certificate), computing each answer from the request and the data folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Volcanoes.Services
{
    public sealed partial class ServicesServer : IDisposable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] Hosts =
        {
            "eruption-alerts.example", "maps.googleapis.com", "www.volcanodiscovery.com",
            "system.app-services.example", "seismic-feed.example", "www.aviationfanatic.com"
        };

        readonly string dataDir;
        readonly List<Route> routes = new List<Route>();
        readonly ConcurrentDictionary<string, RegisteredToken> tokens = new ConcurrentDictionary<string, RegisteredToken>();
        readonly ConcurrentDictionary<string, string> locations = new ConcurrentDictionary<string, string>();
        readonly List<string> requests = new List<string>();
        readonly ConcurrentDictionary<TcpClient, bool> clients = new ConcurrentDictionary<TcpClient, bool>();
        TcpListener listener;

        public ServicesServer(string dataDir = null, X509Certificate2 certificate = null)
        {
            this.dataDir = dataDir ?? Path.Combine(Path.GetDirectoryName(typeof(ServicesServer).Assembly.Location), "data");
            Certificate = certificate ?? CreateCertificate();
            AddAlertRoutes();
            AddFeedRoutes();
            AddPageRoutes();
        }

        public int Port { get; private set; }

        public X509Certificate2 Certificate { get; }

        public IReadOnlyDictionary<string, RegisteredToken> Tokens => tokens;

        public IReadOnlyList<string> Requests
        {
            get
            {
                lock (requests)
                    return requests.ToList();
            }
        }

        public string LocationsJson(string token)
        {
            string json;
            return locations.TryGetValue(token, out json) ? json : null;
        }

        /// <summary>
        /// A self-signed certificate with its private key, valid for every host the server answers.
        /// </summary>
        public static X509Certificate2 CreateCertificate()
        {
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=Volcanoes services replacement", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                foreach (var host in Hosts)
                    names.AddDnsName(host);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2)))
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
            }
        }

        public void Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener?.Stop();
            foreach (var client in clients.Keys)
                client.Close();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    clients[client] = true;
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                Stream stream = client.GetStream();
                var reader = new HttpReader(stream);
                string tunnel = null;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0)
                        continue;
                    var parts = line.Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string header; !string.IsNullOrEmpty(header = reader.ReadLine());)
                    {
                        int colon = header.IndexOf(':');
                        if (colon > 0)
                            headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
                    }

                    if (parts[0] == "CONNECT")
                    {
                        // A real proxy opens a connection to the named host before answering 200,
                        // but here the tunnel ends at this server and nothing is opened to the
                        // target.
                        Write(stream, "HTTP/1.1 200 Connection Established\r\n\r\n", new byte[0]);
                        var ssl = new SslStream(stream);
                        // The client is shown this server's own self-signed certificate, whatever
                        // host it asked for, instead of that host's real certificate. The
                        // handshake succeeds only if the client trusts this certificate or skips
                        // validation, and a name check fails for any host missing from Hosts.
                        ssl.AuthenticateAsServer(Certificate, false, SslProtocols.None, false);
                        stream = ssl;
                        reader = new HttpReader(ssl);
                        tunnel = parts[1];
                        continue;
                    }

                    string value;
                    if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n", new byte[0]);
                    var body = Encoding.UTF8.GetString(ReadBody(reader, headers));
                    Uri uri;
                    if (parts[1].StartsWith("/"))
                        uri = new Uri((tunnel != null ? "https://" : "http://") + (headers.TryGetValue("Host", out value) ? value : tunnel) + parts[1]);
                    else
                        uri = new Uri(parts[1]);
                    lock (requests)
                        requests.Add(parts[0] + " " + uri.AbsoluteUri);

                    Reply reply;
                    try
                    {
                        reply = Dispatch(new Request(parts[0], uri, body));
                    }
                    catch (Exception ex)
                    {
                        reply = new Reply(500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ex.Message));
                    }
                    bool close = parts[2] == "HTTP/1.0" || (headers.TryGetValue("Connection", out value) && value.Equals("close", StringComparison.OrdinalIgnoreCase));
                    var head = new StringBuilder("HTTP/1.1 " + reply.Status + " " + Reason(reply.Status) + "\r\n");
                    if (reply.Status != 204)
                    {
                        if (reply.ContentType != null)
                            head.Append("Content-Type: " + reply.ContentType + "\r\n");
                        head.Append("Content-Length: " + reply.Body.Length + "\r\n");
                    }
                    if (close)
                        head.Append("Connection: close\r\n");
                    Write(stream, head.Append("\r\n").ToString(), reply.Body);
                    if (close)
                        break;
                }
            }
            catch (IOException)
            {
                // The client went away or the server was disposed.
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("services: " + ex.Message);
            }
            finally
            {
                bool removed;
                clients.TryRemove(client, out removed);
                client.Close();
            }
        }

        static byte[] ReadBody(HttpReader reader, Dictionary<string, string> headers)
        {
            string value;
            if (headers.TryGetValue("Content-Length", out value))
                return reader.ReadBytes(int.Parse(value, Inv));
            if (!headers.TryGetValue("Transfer-Encoding", out value) || !value.Contains("chunked", StringComparison.OrdinalIgnoreCase))
                return new byte[0];
            var body = new MemoryStream();
            while (true)
            {
                int size = int.Parse(reader.ReadLine().Split(';')[0].Trim(), NumberStyles.HexNumber, Inv);
                if (size == 0)
                    break;
                body.Write(reader.ReadBytes(size));
                reader.ReadLine();
            }
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
                // Trailer headers are skipped.
            }
            return body.ToArray();
        }

        static void Write(Stream stream, string head, byte[] body)
        {
            var bytes = Encoding.ASCII.GetBytes(head);
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        static string Reason(int status)
        {
            switch (status)
            {
                case 200:
                    return "OK";
                case 204:
                    return "No Content";
                case 404:
                    return "Not Found";
                default:
                    return "Internal Server Error";
            }
        }

        /// <summary>
        /// Adds a route; "*" in the url matches any one path segment and is handed to the handler.
        /// The scheme is not compared.
        /// </summary>
        void Map(string method, string url, Func<Request, string[], Reply> handler)
        {
            var uri = new Uri(url);
            routes.Add(new Route { Method = method, Host = uri.Host, Pattern = Request.SegmentsOf(uri), Handler = handler });
        }

        Reply Dispatch(Request request)
        {
            foreach (var route in routes)
            {
                if (route.Method != request.Method || !route.Host.Equals(request.Uri.Host, StringComparison.OrdinalIgnoreCase) || route.Pattern.Length != request.Segments.Length)
                    continue;
                var args = new List<string>();
                int i = 0;
                for (; i < route.Pattern.Length; i++)
                {
                    if (route.Pattern[i] == "*")
                        args.Add(request.Segments[i]);
                    else if (!route.Pattern[i].Equals(request.Segments[i], StringComparison.OrdinalIgnoreCase))
                        break;
                }
                if (i == route.Pattern.Length)
                    return route.Handler(request, args.ToArray());
            }
            // A request that no route matches gets 404 from here, where a real proxy would forward
            // it to the host it names.
            return NotFound;
        }

        static Reply NotFound => new Reply(404, null, new byte[0]);

        static Reply NoContent => new Reply(204, null, new byte[0]);

        static Reply Empty => new Reply(200, null, new byte[0]);

        static Reply Json(object value)
        {
            return new Reply(200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
        }

        static Reply Html(string html)
        {
            return new Reply(200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
        }

        JToken Data(string file)
        {
            return JToken.Parse(File.ReadAllText(Path.Combine(dataDir, file)));
        }

        byte[] Image(string file)
        {
            return File.ReadAllBytes(Path.Combine(dataDir, "images", file));
        }

        /// <summary>
        /// The data stores times as hours before now, so they stay recent; now is cut to the minute.
        /// </summary>
        static DateTime Ago(JToken item)
        {
            var now = DateTime.UtcNow;
            now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
            return now.AddHours(-(double)item["HoursAgo"]);
        }

        static double Num(string text)
        {
            return double.Parse(text, Inv);
        }

        static double HaversineKm(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = (lat2 - lat1) * Math.PI / 180, dLon = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        sealed class Route
        {
            public string Method;
            public string Host;
            public string[] Pattern;
            public Func<Request, string[], Reply> Handler;
        }

        sealed class Reply
        {
            public Reply(int status, string contentType, byte[] body)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
            }

            public int Status { get; }
            public string ContentType { get; }
            public byte[] Body { get; }
        }

        sealed class Request
        {
            public Request(string method, Uri uri, string body)
            {
                Method = method;
                Uri = uri;
                Body = body;
                Segments = SegmentsOf(uri);
                foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    Query[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : string.Empty;
                }
            }

            public string Method { get; }
            public Uri Uri { get; }
            public string Body { get; }
            public string[] Segments { get; }
            public Dictionary<string, string> Query { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public string QueryOrDefault(string name)
            {
                string value;
                return Query.TryGetValue(name, out value) ? value : null;
            }

            public static string[] SegmentsOf(Uri uri)
            {
                return uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            }

            static string Unescape(string text)
            {
                return Uri.UnescapeDataString(text.Replace('+', ' '));
            }
        }

        /// <summary>
        /// Reads request lines and bodies from the connection's stream. A client sends nothing after
        /// CONNECT until it is answered, so nothing is left buffered when the stream goes to TLS.
        /// </summary>
        sealed class HttpReader
        {
            readonly Stream stream;
            readonly byte[] buffer = new byte[8192];
            int start, end;

            public HttpReader(Stream stream)
            {
                this.stream = stream;
            }

            bool Fill()
            {
                if (start < end)
                    return true;
                start = 0;
                end = stream.Read(buffer, 0, buffer.Length);
                return end > 0;
            }

            public string ReadLine()
            {
                var line = new StringBuilder();
                while (Fill())
                {
                    char c = (char)buffer[start++];
                    if (c == '\n')
                        return line.ToString().TrimEnd('\r');
                    line.Append(c);
                }
                return line.Length > 0 ? line.ToString() : null;
            }

            public byte[] ReadBytes(int count)
            {
                var result = new byte[count];
                for (int done = 0; done < count;)
                {
                    if (!Fill())
                        throw new EndOfStreamException();
                    int n = Math.Min(count - done, end - start);
                    Array.Copy(buffer, start, result, done, n);
                    start += n;
                    done += n;
                }
                return result;
            }
        }
    }
}

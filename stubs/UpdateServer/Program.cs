// Stand-in for the update server at updates.example, which can't be had: it answers the
// updater's requests from the files under a root folder, over HTTP and HTTPS.
//   dotnet run --project stubs/UpdateServer -- <root> [port] [https port]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Ionic.BZip2;

namespace UpdateServer
{
    internal static class Program
    {
        private const string EnglishFolder = "system-e\\";
        private const string Host = "updates.example";

        private static string _root;
        private static string _gameFolder;

        private static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: UpdateServer <root> [port] [https port]");
                Environment.Exit(2);
            }

            _root = Path.GetFullPath(args[0]);
            _gameFolder = Path.Combine(_root, "game");
            var port = args.Length > 1 ? int.Parse(args[1]) : 80;
            var httpsPort = args.Length > 2 ? int.Parse(args[2]) : 443;
            var certificate = LoadCertificate();

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://*:{port}/");
            listener.Start();
            Task.Run(() => ServeHttps(httpsPort, port, certificate));
            Console.WriteLine($"Serving {_root} on port {port}, and with HTTPS on port {httpsPort}");
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        /// <summary>
        /// HTTPS: the TLS of each connection ends here, and its requests go on to the HTTP port.
        /// </summary>
        private static async Task ServeHttps(int httpsPort, int httpPort, X509Certificate2 certificate)
        {
            var listener = new TcpListener(IPAddress.Any, httpsPort);
            listener.Start();
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using (client)
                    using (var tls = new SslStream(client.GetStream()))
                    using (var server = new TcpClient())
                    {
                        try
                        {
                            await tls.AuthenticateAsServerAsync(certificate);
                            await server.ConnectAsync(IPAddress.Loopback, httpPort);
                            var plain = server.GetStream();
                            await Task.WhenAny(tls.CopyToAsync(plain), plain.CopyToAsync(tls));
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine($"HTTPS: {e.Message}");
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The certificate for updates.example, made at the first start and kept in the current
        /// folder, beside updates.example.crt for the machine that runs the program to trust.
        /// </summary>
        private static X509Certificate2 LoadCertificate()
        {
            var pfxFile = Host + ".pfx";
            if (!File.Exists(pfxFile))
            {
                using (var rsa = RSA.Create(2048))
                {
                    var request = new CertificateRequest("CN=" + Host, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    var names = new SubjectAlternativeNameBuilder();
                    names.AddDnsName(Host);
                    request.CertificateExtensions.Add(names.Build());
                    using (var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5)))
                    {
                        File.WriteAllBytes(pfxFile, certificate.Export(X509ContentType.Pfx));
                        File.WriteAllText(Host + ".crt", certificate.ExportCertificatePem());
                    }
                }
            }
            return X509CertificateLoader.LoadPkcs12FromFile(pfxFile, null);
        }

        private static void Handle(HttpListenerContext context)
        {
            var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            try
            {
                if (context.Request.HttpMethod == "POST" && path == "/api/")
                {
                    ReceiveErrorLog(context.Request);
                    Send(context.Response, Array.Empty<byte>());
                }
                else if (context.Request.HttpMethod != "GET")
                {
                    context.Response.StatusCode = 404;
                }
                else if (path == "/client/files.lst")
                {
                    Send(context.Response, Encoding.UTF8.GetBytes(MakeFileList()));
                }
                else if (path.StartsWith("/files/") && path.EndsWith(".bz2"))
                {
                    var file = LocalPath(_gameFolder, path.Substring("/files/".Length, path.Length - "/files/".Length - ".bz2".Length));
                    SendFile(context.Response, file, true);
                }
                else
                {
                    SendFile(context.Response, LocalPath(_root, path), false);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{path}: {e.Message}");
                context.Response.StatusCode = 500;
            }
            Console.WriteLine($"{context.Request.HttpMethod} {path} {context.Response.StatusCode}");
            context.Response.Close();
        }

        /// <summary>
        /// One line per file under game/, "path|md5|size", with the path relative to game/ and
        /// backslashes. The files under system-e\ stand in one [eng] block, last.
        /// </summary>
        private static string MakeFileList()
        {
            var files = Directory.EnumerateFiles(_gameFolder, "*", SearchOption.AllDirectories)
                .Select(file => Path.GetRelativePath(_gameFolder, file).Replace(Path.DirectorySeparatorChar, '\\'))
                .OrderBy(file => file, StringComparer.Ordinal)
                .ToList();
            var list = new StringBuilder();
            foreach (var file in files.Where(file => !IsEnglishFile(file)))
            {
                list.Append(FileListLine(file));
            }
            list.Append("[eng]\n");
            foreach (var file in files.Where(IsEnglishFile))
            {
                list.Append(FileListLine(file));
            }
            list.Append("[eng]\n");
            return list.ToString();
        }

        private static bool IsEnglishFile(string file)
        {
            return file.StartsWith(EnglishFolder, StringComparison.OrdinalIgnoreCase);
        }

        private static string FileListLine(string file)
        {
            var localFile = LocalPath(_gameFolder, file);
            using (var stream = File.OpenRead(localFile))
            {
                var md5 = Convert.ToHexStringLower(MD5.HashData(stream));
                return $"{file}|{md5}|{stream.Length}\n";
            }
        }

        /// <summary>
        /// The file under the folder for a path of the program's, with slashes or backslashes.
        /// </summary>
        private static string LocalPath(string folder, string path)
        {
            var parts = path.Split('/', '\\').Where(part => part.Length > 0).ToArray();
            return Path.Combine(folder, Path.Combine(parts));
        }

        private static void SendFile(HttpListenerResponse response, string file, bool compress)
        {
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            if (!compress)
            {
                Send(response, File.ReadAllBytes(file));
                return;
            }
            using (var packed = new MemoryStream())
            {
                using (var input = File.OpenRead(file))
                using (var bzip2Stream = new BZip2OutputStream(packed, true))
                {
                    input.CopyTo(bzip2Stream);
                }
                Send(response, packed.ToArray());
            }
        }

        private static void Send(HttpListenerResponse response, byte[] content)
        {
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }

        private static void ReceiveErrorLog(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                var form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                Console.WriteLine($"Error report: ErrorType: {form["ErrorType"]}, ErrorDesc: {form["ErrorDesc"]}, OtherInfo: {form["OtherInfo"]}");
            }
        }
    }
}

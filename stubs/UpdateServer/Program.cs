// Stand-in for the update server at http://updates.example, which can't be had: it answers the
// updater's requests from the files under a root folder.
//   dotnet run --project stubs/UpdateServer -- <root> [port]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Ionic.BZip2;

namespace UpdateServer
{
    internal static class Program
    {
        private const string EnglishFolder = "system-e\\";

        private static string _root;
        private static string _gameFolder;

        private static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: UpdateServer <root> [port]");
                Environment.Exit(2);
            }

            _root = Path.GetFullPath(args[0]);
            _gameFolder = Path.Combine(_root, "game");
            var port = args.Length > 1 ? int.Parse(args[1]) : 80;

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://*:{port}/");
            listener.Start();
            Console.WriteLine($"Serving {_root} on port {port}");
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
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

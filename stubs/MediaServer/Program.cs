// Stand-in for the media management server (which commands many terminals and can't be had here):
// a small HttpListener program on http://127.0.0.1:<port>/ that answers the terminal service's
// request XMLs (POST, see Protocol.cs) and serves the files under content/ (GET/HEAD, with Range).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace MediaServer
{
    class Program
    {
        static string s_ContentDir;
        static Protocol s_Protocol;

        /// <summary>
        /// MediaServer.exe [port] [maxTerminals] [--data dir] [--content dir]
        /// </summary>
        static int Main(string[] args)
        {
            int port = 8090;
            int maxTerminals = 1;
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string dataDir = exeDir;
            s_ContentDir = Path.Combine(exeDir, "content");
            int positional = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
                else if (args[i] == "--content" && i + 1 < args.Length) s_ContentDir = args[++i];
                else if (positional++ == 0) port = int.Parse(args[i]);
                else maxTerminals = int.Parse(args[i]);
            }
            s_ContentDir = Path.GetFullPath(s_ContentDir);
            Directory.CreateDirectory(dataDir);
            Directory.CreateDirectory(Path.Combine(s_ContentDir, "cmd"));

            string baseUrl = "http://127.0.0.1:" + port;
            s_Protocol = new Protocol(Path.Combine(dataDir, "state.xml"), s_ContentDir, baseUrl, maxTerminals);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            Console.WriteLine("MediaServer on {0}/ content {1} state {2} maxTerminals {3}",
                baseUrl, s_ContentDir, Path.Combine(dataDir, "state.xml"), maxTerminals);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(o => Handle((HttpListenerContext)o), ctx);
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse resp = ctx.Response;
            string info = string.Empty;
            try
            {
                if (req.HttpMethod == "POST")
                {
                    byte[] reply;
                    try
                    {
                        reply = s_Protocol.Answer(req.InputStream, out info);
                        resp.ContentType = "text/xml; charset=utf-8";
                    }
                    catch (System.Xml.XmlException ex)
                    {
                        info = "bad request XML: " + ex.Message;
                        reply = Encoding.UTF8.GetBytes(info);
                        resp.StatusCode = 400;
                        resp.ContentType = "text/plain; charset=utf-8";
                    }
                    resp.ContentLength64 = reply.Length;
                    resp.OutputStream.Write(reply, 0, reply.Length);
                }
                else if (req.HttpMethod == "GET" || req.HttpMethod == "HEAD")
                {
                    info = ServeFile(req, resp);
                }
                else
                {
                    resp.StatusCode = 405;
                }
            }
            catch (Exception ex)
            {
                info = ex.GetType().Name + ": " + ex.Message;
                try { resp.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                Console.WriteLine("{0:HH:mm:ss} {1} {2} -> {3} {4}", DateTime.Now, req.HttpMethod, req.Url.AbsolutePath, resp.StatusCode, info);
                try { resp.Close(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Sends a file under content/, the whole (200) or one "Range: bytes=a-b" part (206).
        /// Any Stg/*.xml without its own file gets Stg/default.xml.
        /// </summary>
        static string ServeFile(HttpListenerRequest req, HttpListenerResponse resp)
        {
            string rel = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/');
            string path = Path.GetFullPath(Path.Combine(s_ContentDir, rel));
            if (!File.Exists(path) && rel.StartsWith("Stg/") && rel.EndsWith(".xml"))
                path = Path.Combine(s_ContentDir, "Stg", "default.xml");
            if (!path.StartsWith(s_ContentDir + Path.DirectorySeparatorChar) || !File.Exists(path))
            {
                resp.StatusCode = 404;
                return string.Empty;
            }

            long len = new FileInfo(path).Length;
            long from = 0, to = len - 1;
            string range = req.Headers["Range"];
            resp.AddHeader("Accept-Ranges", "bytes");
            if (range != null && range.StartsWith("bytes="))
            {
                string[] ab = range.Substring(6).Split(',')[0].Split('-');
                long a, b;
                if (ab[0].Trim() == string.Empty)
                {
                    if (ab.Length > 1 && long.TryParse(ab[1], out b)) from = Math.Max(0, len - b);
                }
                else if (long.TryParse(ab[0], out a))
                {
                    from = a;
                    if (ab.Length > 1 && long.TryParse(ab[1], out b) && b < len) to = b;
                }
                if (from >= len || from > to)
                {
                    resp.StatusCode = 416;
                    resp.AddHeader("Content-Range", "bytes */" + len);
                    return range;
                }
                resp.StatusCode = 206;
                resp.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, to, len));
            }

            string ext = Path.GetExtension(path).ToLowerInvariant();
            resp.ContentType = ext == ".xml" ? "text/xml" : ext == ".html" ? "text/html" : ext == ".svg" ? "image/svg+xml" : "application/octet-stream";
            resp.ContentLength64 = to - from + 1;
            if (req.HttpMethod == "GET")
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    fs.Seek(from, SeekOrigin.Begin);
                    byte[] buf = new byte[65536];
                    long left = to - from + 1;
                    int n;
                    while (left > 0 && (n = fs.Read(buf, 0, (int)Math.Min(buf.Length, left))) > 0)
                    {
                        resp.OutputStream.Write(buf, 0, n);
                        left -= n;
                    }
                }
            }
            return (range ?? string.Empty) + " " + (to - from + 1) + "/" + len + " bytes";
        }
    }
}

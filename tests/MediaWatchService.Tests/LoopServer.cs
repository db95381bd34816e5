using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using MediaWatchService.Engine;

namespace MediaWatchService.Tests
{
    /// <summary>
    /// A loopback media server for the download and command tests (ports 18540-18599): unlike
    /// FakeServer it serves binary Files with Range (programme zips, ranged media), and answers a
    /// POST with FakeServer.Reply of Bodies[Tid]; requests are kept.
    /// </summary>
    public class LoopServer : IDisposable
    {
        private HttpListener m_Listener;
        public string Url;
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public Dictionary<int, string> Bodies = new Dictionary<int, string>();
        public List<XmlDocument> Requests = new List<XmlDocument>();
        public int DelayMs;
        public bool Chunked;  // answer without Content-Length

        static LoopServer()
        {
            // The service as Program.Main joins it; commands left by an earlier run would run again.
            ServiceHost.Start();
            File.Delete(GlobeVar.CmdRootPath + "CommandCache.xml");
        }

        public LoopServer()
        {
            // A new port each time: the client keeps its connections to the previous server alive.
            for (int tries = 0; m_Listener == null; tries++)
            {
                int port = 18540 + Interlocked.Increment(ref s_Port) % 60;
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                try { listener.Start(); m_Listener = listener; Url = "http://127.0.0.1:" + port; }
                catch (Exception) { listener.Close(); if (tries >= 60) throw; }  // port in use
            }
            new Thread(Serve) { IsBackground = true }.Start();
            // The service's classes read both addresses from their singletons.
            AppConfig.Instance().ServerUrl = Url + "/";
            GlobeInstances.SessionDataInstance().SetDownServerUrls(new List<SessionData.DownServerUrlInfo>
                { new SessionData.DownServerUrlInfo { DownUrl = Url, Prot = 1 } });
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = m_Listener.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(o => Answer(ctx));
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            try
            {
                byte[] data;
                if (ctx.Request.HttpMethod == "POST")
                {
                    XmlDocument req = new XmlDocument();
                    req.Load(ctx.Request.InputStream);
                    lock (Requests) Requests.Add(req);
                    string body;
                    Bodies.TryGetValue(FakeServer.Tid(req), out body);
                    data = Encoding.UTF8.GetBytes(FakeServer.Reply(FakeServer.Tid(req), 0, body));
                }
                else if (!Files.TryGetValue(ctx.Request.Url.AbsolutePath, out data))
                {
                    ctx.Response.StatusCode = 404;
                    data = new byte[0];
                }
                else if (ctx.Request.Headers["Range"] != null)
                {
                    Thread.Sleep(DelayMs);
                    string[] range = ctx.Request.Headers["Range"].Substring(6).Split('-');
                    int beg = int.Parse(range[0]), end = int.Parse(range[1]);
                    byte[] part = new byte[end - beg + 1];
                    Array.Copy(data, beg, part, 0, part.Length);
                    ctx.Response.StatusCode = 206;
                    ctx.Response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", beg, end, data.Length));
                    data = part;
                }
                if (Chunked) ctx.Response.SendChunked = true;
                else ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
                // The downloader drops its size probe unread.
            }
        }

        /// <summary>The posted requests of one Tid.</summary>
        public List<XmlDocument> Received(int tid)
        {
            lock (Requests) return Requests.FindAll(d => FakeServer.Tid(d) == tid);
        }

        /// <summary>The ExecCode reported (11005) for a command, or null.</summary>
        public string ExecCode(long seqNo)
        {
            foreach (XmlDocument d in Received(11005))
                if (d.SelectSingleNode("//Command/SeqNo").InnerText == seqNo.ToString())
                    return d.SelectSingleNode("//Command/ExecCode").InnerText;
            return null;
        }

        /// <summary>A programme zip: itm-id.xml sharing the given raw paths, plus a page.</summary>
        public static byte[] Programme(long itemId, bool withXml, params string[] raws)
        {
            MemoryStream ms = new MemoryStream();
            using (ZipOutputStream zip = new ZipOutputStream(ms))
            {
                StringBuilder xml = new StringBuilder("<Dsis><HtmlItem><ItemId>" + itemId + "</ItemId><ShareRaws>");
                foreach (string raw in raws) xml.Append("<Raw>" + raw + "</Raw>");
                xml.Append("</ShareRaws><Pages><Page><FileName>p.html</FileName></Page></Pages></HtmlItem></Dsis>");
                if (withXml) Add(zip, "itm-" + itemId + ".xml", xml.ToString());
                Add(zip, "p.html", "<html>" + itemId + "</html>");
            }
            return ms.ToArray();
        }

        private static void Add(ZipOutputStream zip, string name, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            zip.PutNextEntry(new ZipEntry(name));
            zip.Write(data, 0, data.Length);
        }

        /// <summary>Writes cmd-id.xml as the heartbeat would and queues the command.</summary>
        public static CommandCache.CommandInfo Queue(long id, int cid, string body, int validMinutes = 60)
        {
            File.WriteAllText(string.Format("{0}cmd-{1}.xml", GlobeVar.CmdRootPath, id), string.Format(
                "<Sgds><Command><Head><Cid>{0}</Cid><SeqNo>{1}</SeqNo></Head><Body>{2}</Body></Command></Sgds>", cid, id, body));
            CommandCache.CommandInfo info = new CommandCache.CommandInfo { Id = id, TypeId = cid, ValidTime = DateTime.Now.AddMinutes(validMinutes) };
            GlobeInstances.CommandCacheInstance().AddCommand(info);
            GlobeInstances.CommandCacheInstance().TimerEnabled = true;
            return info;
        }

        /// <summary>A fresh command id for each run (the cache keeps ids it has run).</summary>
        public static long NewId()
        {
            return Interlocked.Increment(ref s_Id);
        }
        private static long s_Id = DateTime.Now.Ticks / 10000000 * 100;
        private static int s_Port;

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}

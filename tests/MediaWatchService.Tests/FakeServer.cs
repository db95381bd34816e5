/*
 * Minimal HTTP server on loopback for tests. An HttpListener on the given port hands each request
 * to OnContext, which re-arms the listener before answering. POST bodies are parsed as XML,
 * recorded in Requests and answered by Answer. GETs are answered from Files by path. Whatever
 * produces no text gets a 404.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.Tests
{
    /// <summary>
    /// Plays the media server on loopback: a POSTed request XML is answered by Answer (request →
    /// reply text), a GET by Files (path → content, else 404).
    /// </summary>
    public sealed class FakeServer : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        public readonly string Url;
        /// <summary>
        /// The default echoes the request's Tid with RespCode 0 and an empty body. It runs on the
        /// listener's callback thread.
        /// </summary>
        public Func<XmlDocument, string> Answer = req => Reply(Tid(req), 0, "");
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        public readonly List<XmlDocument> Requests = new List<XmlDocument>();

        public FakeServer(int port)
        {
            Url = string.Format("http://127.0.0.1:{0}/", port);
            m_Listener.Prefixes.Add(Url);
            m_Listener.Start();
            m_Listener.BeginGetContext(OnContext, null);
        }

        public static int Tid(XmlDocument req)
        {
            // Throws when the request lacks /Sgds/Head/Tid or its text is not an integer.
            return int.Parse(req.SelectSingleNode("/Sgds/Head/Tid").InnerText);
        }

        public static string Reply(int tid, int respCode, string body)
        {
            return string.Format("<Sgds><Head><Tid>{0}</Tid><SendTime>{1}</SendTime><RespCode>{2}</RespCode></Head><Body>{3}</Body></Sgds>",
                tid, CommonTools.TimeToStringOwn(DateTime.Now), respCode, body);
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = m_Listener.EndGetContext(ar);
                // The next request is accepted before this one is handled, so several can be
                // served at once.
                m_Listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                // EndGetContext throws once Dispose has closed the listener, and the callback then
                // just ends.
                return;
            }
            string text = null;
            if (ctx.Request.HttpMethod == "POST")
            {
                XmlDocument req = new XmlDocument();
                req.Load(ctx.Request.InputStream);
                // Locked because callbacks for several requests can run at the same time.
                lock (Requests)
                    Requests.Add(req);
                text = Answer(req);
            }
            else
                Files.TryGetValue(ctx.Request.Url.AbsolutePath, out text);
            // A null reply from Answer and a path missing from Files both end as 404.
            if (text == null)
                ctx.Response.StatusCode = 404;
            else
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
            }
            ctx.Response.Close();
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}

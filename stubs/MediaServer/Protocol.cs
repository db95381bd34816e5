// Stand-in for the media management server's protocol side: computes the reply XML for each
// request Tid of the terminal service from the request and its own state (registered terminals and
// executed command SeqNos in state.xml, sessions in memory, commands in content/cmd).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace MediaServer
{
    class Protocol
    {
        // RespCodes as the service's ServerResponseCode names them.
        const int SUCCESS = 0;
        const int PROTOCOL_FORMAT_ERROR = 1001;
        const int LOGIN_REGISTER_CODE_NOT_EXISTS = 1002;
        const int LOGIN_MD5_ERROR = 1003;
        const int SESSION_TIMEOUT = 1004;
        const int MAX_REGCOUNT = 2003;

        class Terminal
        {
            public string Mark;
            public string RegisterCode;
            public string Name;
        }

        readonly string m_StateFile;
        readonly string m_ContentDir;
        readonly string m_BaseUrl;
        readonly int m_MaxTerminals;
        readonly List<Terminal> m_Terminals = new List<Terminal>();
        readonly HashSet<long> m_Executed = new HashSet<long>();
        readonly Dictionary<string, Terminal> m_Sessions = new Dictionary<string, Terminal>();
        readonly object m_Lock = new object();

        public Protocol(string stateFile, string contentDir, string baseUrl, int maxTerminals)
        {
            m_StateFile = stateFile;
            m_ContentDir = contentDir;
            m_BaseUrl = baseUrl;
            m_MaxTerminals = maxTerminals;
            if (!File.Exists(stateFile)) return;
            XmlDocument doc = new XmlDocument();
            doc.Load(stateFile);
            foreach (XmlNode n in doc.SelectNodes("/State/Terminals/Terminal"))
                m_Terminals.Add(new Terminal { Mark = Text(n, "Mark"), RegisterCode = Text(n, "RegisterCode"), Name = Text(n, "Name") });
            foreach (XmlNode n in doc.SelectNodes("/State/Executed/SeqNo"))
                m_Executed.Add(long.Parse(n.InnerText));
        }

        /// <summary>
        /// Reads one request XML and returns the UTF-8 reply XML; a request that is no XML throws
        /// XmlException. info gets a line for the log.
        /// </summary>
        public byte[] Answer(Stream request, out string info)
        {
            XmlDocument req = new XmlDocument();
            req.XmlResolver = null;
            req.Load(request);
            XmlNode head = req.DocumentElement["Head"];
            XmlNode body = req.DocumentElement["Body"] ?? req.CreateElement("Body");
            int tid;
            int.TryParse(Text(head, "Tid"), out tid);

            XmlDocument resp = new XmlDocument();
            resp.AppendChild(resp.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = Add(resp, "Sgds", null);
            XmlElement respHead = Add(root, "Head", null);
            XmlElement respBody = resp.CreateElement("Body");
            string msg;
            int code;
            lock (m_Lock)
                code = Dispatch(tid, head, body, respBody, out msg);
            Add(respHead, "Tid", tid.ToString());
            Add(respHead, "SendTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Add(respHead, "RespCode", code.ToString());
            Add(respHead, "RespMsg", msg);
            Add(respHead, "Version", "1.0");
            root.AppendChild(respBody);
            info = string.Format("Tid {0} RespCode {1} {2}", tid, code, msg);

            MemoryStream ms = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                resp.Save(w);
            return ms.ToArray();
        }

        int Dispatch(int tid, XmlNode head, XmlNode body, XmlElement rb, out string msg)
        {
            msg = "OK";
            if (tid == 10001) return Register(body, rb, out msg);
            if (tid == 10002) return Login(head, body, rb, out msg);
            if (tid < 11001 || tid > 11008)
            {
                msg = "unknown Tid";
                return PROTOCOL_FORMAT_ERROR;
            }
            string sessionId = Text(head, "SessionId");
            Terminal term;
            if (!m_Sessions.TryGetValue(sessionId, out term))
            {
                msg = "unknown or stale session";
                return SESSION_TIMEOUT;
            }
            switch (tid)
            {
                case 11001:
                    m_Sessions.Remove(sessionId);
                    msg = term.Name + " logged out";
                    break;
                case 11002:
                    Screens(body, rb);
                    break;
                case 11003:
                    XmlElement server = Add(Add(rb, "Servers", null), "Server", null);
                    Add(server, "Priority", "1");
                    Add(server, "Url", m_BaseUrl);
                    break;
                case 11004:
                    XmlElement valid = Add(rb, "ValidCommands", null);
                    foreach (KeyValuePair<long, short> c in PendingCommands())
                    {
                        XmlElement cmd = Add(valid, "Command", null);
                        Add(cmd, "SeqNo", c.Key.ToString());
                        Add(cmd, "Order", c.Value.ToString());
                    }
                    Add(rb, "ExpiredCommands", null);
                    msg = valid.ChildNodes.Count + " command(s)";
                    break;
                case 11005:
                    foreach (XmlNode c in body.SelectNodes("ExecutedCommands/Command"))
                    {
                        long seqNo;
                        if (long.TryParse(Text(c, "SeqNo"), out seqNo)) m_Executed.Add(seqNo);
                        Console.WriteLine("  {0} executed command {1}: ExecCode {2} {3}", term.Name, Text(c, "SeqNo"), Text(c, "ExecCode"), Text(c, "ExecMsg"));
                    }
                    SaveState();
                    break;
                case 11006:
                    bool hasNew = PendingCommands().Count > 0;
                    Add(rb, "HasNewCommand", hasNew ? "1" : "0");
                    msg = string.Format("Cpu {0} Disk {1} Memory {2} HasNewCommand {3}", Text(body, "Cpu"), Text(body, "Disk"), Text(body, "Memory"), hasNew ? 1 : 0);
                    break;
                default:
                    string text = body.InnerXml;
                    Console.WriteLine("  {0}: {1}", term.Name, text.Length > 300 ? text.Substring(0, 300) + "..." : text);
                    msg = "accepted";
                    break;
            }
            return SUCCESS;
        }

        int Register(XmlNode body, XmlElement rb, out string msg)
        {
            string mark = Text(body, "Mark");
            Terminal term = m_Terminals.FirstOrDefault(t => t.Mark == mark);
            if (term == null)
            {
                if (m_Terminals.Count >= m_MaxTerminals)
                {
                    msg = "terminal limit " + m_MaxTerminals + " reached";
                    return MAX_REGCOUNT;
                }
                term = new Terminal { Mark = mark, RegisterCode = Guid.NewGuid().ToString("N"), Name = "Terminal-" + (m_Terminals.Count + 1) };
                m_Terminals.Add(term);
                SaveState();
            }
            Add(rb, "RegisterCode", term.RegisterCode);
            msg = term.Name + " Mark " + mark;
            return SUCCESS;
        }

        int Login(XmlNode head, XmlNode body, XmlElement rb, out string msg)
        {
            string code = Text(body, "RegisterCode");
            Terminal term = m_Terminals.FirstOrDefault(t => t.RegisterCode == code);
            if (term == null)
            {
                msg = "register code unknown";
                return LOGIN_REGISTER_CODE_NOT_EXISTS;
            }
            if (Text(body, "ValidCode") != Md5(Text(head, "SendTime") + code + term.Mark))
            {
                msg = "valid code wrong";
                return LOGIN_MD5_ERROR;
            }
            string sessionId = Guid.NewGuid().ToString("N");
            m_Sessions[sessionId] = term;
            Add(rb, "SessionId", sessionId);
            Add(rb, "TerminalName", term.Name);
            msg = term.Name + " logged in";
            return SUCCESS;
        }

        /// <summary>
        /// Answers each Body/Screens/Screen/Guid with its channel from content/screens.xml
        /// (Screens/Screen{Guid, ChannelId}); an unlisted screen gets channel 1.
        /// </summary>
        void Screens(XmlNode body, XmlElement rb)
        {
            XmlDocument settings = new XmlDocument();
            string file = Path.Combine(m_ContentDir, "screens.xml");
            if (File.Exists(file)) settings.Load(file);
            XmlElement screens = Add(rb, "Screens", null);
            foreach (XmlNode s in body.SelectNodes("Screens/Screen"))
            {
                string guid = Text(s, "Guid");
                string channel = "1";
                foreach (XmlNode set in settings.SelectNodes("/Screens/Screen"))
                    if (Text(set, "Guid") == guid) channel = Text(set, "ChannelId");
                XmlElement one = Add(screens, "Screen", null);
                Add(one, "Guid", guid);
                Add(one, "ChannelId", channel);
            }
        }

        /// <summary>
        /// content/cmd/cmd-&lt;SeqNo&gt;.xml not yet reported executed, by SeqNo, with the Order
        /// of the file's Command/Head/Order or else its place in SeqNo order.
        /// </summary>
        List<KeyValuePair<long, short>> PendingCommands()
        {
            List<KeyValuePair<long, short>> list = new List<KeyValuePair<long, short>>();
            List<long> seqNos = new List<long>();
            foreach (string f in Directory.GetFiles(Path.Combine(m_ContentDir, "cmd"), "cmd-*.xml"))
            {
                long seqNo;
                string name = Path.GetFileNameWithoutExtension(f);
                if (long.TryParse(name.Substring(4), out seqNo) && !m_Executed.Contains(seqNo)) seqNos.Add(seqNo);
            }
            seqNos.Sort();
            for (int i = 0; i < seqNos.Count; i++)
            {
                short order = (short)(i + 1);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Path.Combine(m_ContentDir, "cmd", "cmd-" + seqNos[i] + ".xml"));
                    XmlNode o = doc.SelectSingleNode("/*/Command/Head/Order");
                    short fileOrder;
                    if (o != null && short.TryParse(o.InnerText, out fileOrder)) order = fileOrder;
                }
                catch (XmlException) { }
                list.Add(new KeyValuePair<long, short>(seqNos[i], order));
            }
            return list;
        }

        void SaveState()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = Add(doc, "State", null);
            XmlElement terms = Add(root, "Terminals", null);
            foreach (Terminal t in m_Terminals)
            {
                XmlElement e = Add(terms, "Terminal", null);
                Add(e, "Mark", t.Mark);
                Add(e, "RegisterCode", t.RegisterCode);
                Add(e, "Name", t.Name);
            }
            XmlElement executed = Add(root, "Executed", null);
            foreach (long s in m_Executed.OrderBy(s => s))
                Add(executed, "SeqNo", s.ToString());
            doc.Save(m_StateFile);
        }

        static string Md5(string s)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
        }

        static string Text(XmlNode parent, string name)
        {
            XmlNode n = parent == null ? null : parent[name];
            return n == null ? string.Empty : n.InnerText;
        }

        static XmlElement Add(XmlNode parent, string name, string text)
        {
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            XmlElement e = doc.CreateElement(name);
            if (text != null) e.InnerText = text;
            parent.AppendChild(e);
            return e;
        }
    }
}

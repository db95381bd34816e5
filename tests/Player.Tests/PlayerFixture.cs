using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Player.Common;
using Player.Player;
using Player.Protocol;
using Xunit;

namespace Player.Tests
{
    [CollectionDefinition("Player")]
    public class PlayerCollection : ICollectionFixture<PlayerFixture> { }

    /// <summary>
    /// One MainForm running its own message loop on a UI thread, as Program.Main runs it, with the
    /// channels and programmes of the tests written where the Player reads them, and a listener on
    /// the service pipe standing in for the service.
    /// </summary>
    public class PlayerFixture : IDisposable
    {
        public const string ServicePipe = @"\\.\pipe\ValsatoPipeServer7758521\";
        public MainForm Form;
        public readonly List<string> StartPages = new List<string>();
        public readonly BlockingCollection<XmlDocument> ServiceInbox = new BlockingCollection<XmlDocument>();

        public PlayerFixture()
        {
            // Own socket folder for the pipe stand-in, away from a service running on this machine.
            Environment.SetEnvironmentVariable("WIN32_PIPE_DIR", Path.Combine(Path.GetTempPath(), "player-tests-pipes"));
            DateTime now = DateTime.Now, d3 = now.AddDays(-3);
            Itm(9201, 4, 0, 0);
            Itm(9202, 100, 100);
            Chn(9001, Step(now.AddHours(-1), now.AddHours(1), 9201, 9202));
            Chn(9002);
            Chn(9003, Step(d3.AddMinutes(-3), d3.AddMinutes(-2), 9202), Step(d3.AddMinutes(-1), d3.AddMinutes(1), 9201));
            Chn(9004, Step(now.AddHours(-1), now.AddHours(1), 9299, 9202));
            new Thread(Listen) { IsBackground = true }.Start();

            // The startup folder is the test host's, shared with other tests: the settings are set
            // here rather than read from its AppConfig.xml.
            m_CfgBefore = File.Exists(CfgFile) ? File.ReadAllText(CfgFile) : null;
            AppConfig cfg = AppConfig.Instace();
            cfg.SimplePipeName = "PlayerPipeTests";
            cfg.ChanelId = 9001;
            cfg.ShowSet = string.Empty;
            cfg.ADTime = 1;
            cfg.ADTime1 = 1;
            cfg.MessageType = 1;
            cfg.WebBrowserType = 2;
            ManualResetEvent loaded = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                Form = new MainForm();
                Form.Load += (s, e) => loaded.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            loaded.WaitOne();
            // The pages shown until the schedule has taken over.
            for (int i = 0; i < 60 && StartPages.Count < 3; i++)
            {
                string url = Url;
                if (url != null && (StartPages.Count == 0 || StartPages[StartPages.Count - 1] != url))
                    StartPages.Add(url);
                Thread.Sleep(100);
            }
        }

        private static readonly string CfgFile = Path.Combine(Application.StartupPath, "AppConfig.xml");
        private readonly string m_CfgBefore;

        public T Ui<T>(Func<T> f) { return (T)Form.Invoke(f); }
        public void Ui(Action a) { Form.Invoke(a); }

        public static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>The address the browser was last sent to.</summary>
        public string Url
        {
            get
            {
                object browser = Field(Field(Form, "MainPlayerPanelEx"), "m_WebBrowser1");
                return Ui(() => (string)browser.GetType().GetProperty("Url").GetValue(browser));
            }
        }

        public CurrProjectInfo Current { get { return Ui(() => (CurrProjectInfo)Field(Form, "fCurrentProject")); } }

        /// <summary>The (programme, page) of the schedule now playing.</summary>
        public string Playing
        {
            get
            {
                return Ui(() =>
                {
                    NormalProjectInfo n = ((CurrProjectInfo)Field(Form, "fCurrentProject")).CurrNormalProjectInfo;
                    return n.ProjectInfo.ItemId + "/" + n.CurrScreenItem.Id;
                });
            }
        }

        /// <summary>
        /// Back to the network schedule (menu 播放网络节目) and to this channel through the form's own
        /// update command handler.
        /// </summary>
        public void SwitchChannel(long chanelId)
        {
            MethodInfo online = typeof(MainForm).GetMethod("butOnline_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            Ui(() => online.Invoke(Form, new object[] { null, null }));
            ProjectUpdateResp resp = new ProjectUpdateResp();
            resp.ChanelId = chanelId;
            resp.PipeName = @"\\.\pipe\nobody\";
            Ui(() => Form.ProjectUpdate(resp));
        }

        public static bool WaitFor(Func<bool> cond, int ms)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(50))
                if (cond()) return true;
            return cond();
        }

        public static string ReadLog(string dir)
        {
            string file = Path.Combine(Application.StartupPath, dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            using (StreamReader r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return r.ReadToEnd();
        }

        /// <summary>The next message on the service pipe with this Tid (heartbeats and others are skipped).</summary>
        public XmlDocument Receive(int tid, int ms)
        {
            XmlDocument doc;
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); ServiceInbox.TryTake(out doc, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds));)
                if (ProtocolReceiveBase.GetTid(doc) == tid) return doc;
            return null;
        }

        /// <summary>Sends a command as the service does: Head/PipeName is the service's pipe.</summary>
        public void Send(int tid, string body, string pipe = null)
        {
            Command cmd = new Command(tid, body);
            cmd.PipeName = ServicePipe;
            Assert.True(ClassPipe.SendProData(pipe ?? AppConfig.Instace().PipeName, cmd));
        }

        class Command : ProtocolSendBase
        {
            private readonly string m_Body;
            public Command(int tid, string body) { Tid = tid; m_Body = body; }
            public override XmlDocument ObjectToXml()
            {
                XmlDocument doc = base.ObjectToXml();
                XmlNode body = ToolFuns.AddChildNode(ToolFuns.GetRootNode(doc), "Body");
                body.InnerXml = m_Body;
                return doc;
            }
        }

        [DllImport("libkernel32.so")] static extern IntPtr CreateNamedPipe(string name, uint openMode, uint pipeMode, uint maxInstances, uint outSize, uint inSize, uint timeout, IntPtr security);
        [DllImport("libkernel32.so", SetLastError = true)] static extern bool ConnectNamedPipe(IntPtr pipe, IntPtr overlapped);
        [DllImport("libkernel32.so")] static extern bool ReadFile(IntPtr pipe, byte[] buffer, uint size, ref uint read, IntPtr overlapped);
        [DllImport("libkernel32.so")] static extern bool DisconnectNamedPipe(IntPtr pipe);

        /// <summary>The service's end of the pipe: one framed XML message per connection.</summary>
        void Listen()
        {
            IntPtr pipe = CreateNamedPipe(ServicePipe, 3, 0, 2, 65536, 65536, 150, IntPtr.Zero);
            while (true)
            {
                // 535 ERROR_PIPE_CONNECTED, 232 ERROR_NO_DATA: a client that came first.
                if (!ConnectNamedPipe(pipe, IntPtr.Zero) && Marshal.GetLastWin32Error() != 535 && Marshal.GetLastWin32Error() != 232) continue;
                byte[] len = new byte[4], data;
                uint read = 0;
                if (ReadFile(pipe, len, 4, ref read, IntPtr.Zero) && read == 4)
                {
                    data = new byte[BitConverter.ToInt32(len, 0)];
                    if (ReadFile(pipe, data, (uint)data.Length, ref read, IntPtr.Zero) && read == data.Length)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(new MemoryStream(data));
                        ServiceInbox.Add(doc);
                    }
                }
                DisconnectNamedPipe(pipe);
            }
        }

        static string Step(DateTime begin, DateTime end, params long[] items)
        {
            StringBuilder sb = new StringBuilder();
            foreach (long id in items) sb.AppendFormat("<Item><ItemId>{0}</ItemId></Item>", id);
            return string.Format("<Step><BeginTime>{0}</BeginTime><EndTime>{1}</EndTime><Items>{2}</Items></Step>",
                ToolFuns.TimeToStringOwn(begin), ToolFuns.TimeToStringOwn(end), sb);
        }

        static void Chn(long id, params string[] steps)
        {
            File.WriteAllText(string.Format("{0}chn-{1}.xml", GlobeVar.ChnRootPath, id),
                "<Dsis><Channel><Steps>" + string.Concat(steps) + "</Steps></Channel></Dsis>");
        }

        /// <summary>A programme with one page per play time, page ids {id}1, {id}2 ...</summary>
        static void Itm(long id, int playTime, params int[] pageTimes)
        {
            StringBuilder pages = new StringBuilder();
            for (int i = 0; i < pageTimes.Length; i++)
                pages.AppendFormat("<Page><Id>{0}{1}</Id><FileName>p{1}.html</FileName><PlayTime>{2}</PlayTime></Page>", id, i + 1, pageTimes[i]);
            string dir = string.Format("{0}itm-{1}", GlobeVar.ItemRootPath, id);
            Directory.CreateDirectory(dir);
            File.WriteAllText(string.Format("{0}/itm-{1}.xml", dir, id), string.Format(
                "<Dsis><HtmlItem><Version>1</Version><Timestamp>2026-01-01 08:00:00</Timestamp><ItemId>{0}</ItemId>" +
                "<ItemName>P{0}</ItemName><PlayTime>{1}</PlayTime><DefaultResolution>1024x768</DefaultResolution>" +
                "<SupportResolutions><Resolution>1024x768</Resolution></SupportResolutions><Pages>{2}</Pages></HtmlItem></Dsis>",
                id, playTime, pages));
        }

        public void Dispose()
        {
            Ui(() => Form.Close());
            // The form saves its settings (SaveCfg) into the runner's folder, shared with other tests.
            if (m_CfgBefore != null) File.WriteAllText(CfgFile, m_CfgBefore);
            else File.Delete(CfgFile);
        }
    }
}

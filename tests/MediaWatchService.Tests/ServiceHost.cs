using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using MediaWatchService.Engine;
using MediaWatchService.ServerProtocol;
using Xunit;

// The service's singletons are shared by every test: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaWatchService.Tests
{
    /// <summary>
    /// The service as Program.Main joins it: GlobeInstances built and the pipe listening on a UI
    /// thread of its own; tests run code there with Run. xunit.runner.json keeps the tests in the
    /// default AppDomain (the SendMessage stand-in calls Windows Forms there) and unshadowed (the
    /// stand-in .so files sit beside the exe).
    /// </summary>
    public static class ServiceHost
    {
        private static Control s_Ui;

        static ServiceHost()
        {
            AppConfig.Instance().PipeName = string.Format(@"\\.\pipe\ServiceTests{0}\", System.Diagnostics.Process.GetCurrentProcess().Id);
            // The thread must not touch this class's statics while this constructor waits.
            Control ui = null;
            Exception error = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                try
                {
                    GlobeInstances.InitGlobeInstance();
                    GlobeInstances.PipeInstance().Listened = true;
                    ui = GlobeInstances.MessageDealInstance();
                }
                catch (Exception e)
                {
                    error = e;
                }
                ready.Set();
                if (error == null)
                    Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            if (error != null)
                throw error;
            s_Ui = ui;
        }

        /// <summary>
        /// Nothing to do: the first call runs the static constructor.
        /// </summary>
        public static void Start()
        {
        }

        public static T Run<T>(Func<T> fun)
        {
            return (T)s_Ui.Invoke(fun);
        }

        public static bool WaitFor(Func<bool> cond, int ms)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(100))
                if (cond()) return true;
            return cond();
        }

        /// <summary>
        /// A registered terminal: HardWare.xml with this machine's code and screens.
        /// </summary>
        public static void Registered(string uuid)
        {
            List<ScreenInfo> screens = null;
            CommonTools.SysScreenSeriNos(ref screens);
            HardWareCache.Instance().UUID = uuid;
            HardWareCache.Instance().MachineCode = CommonTools.MachineCode();
            HardWareCache.Instance().ScreenCodes = screens.Select(s => new HardWareCache.HardScreenInfo
                { ScreenCode = s.Guid, ScreenName = s.ScreenName, Resolution = s.Resolution, ColorDepth = s.ColorDepth }).ToList();
            HardWareCache.Instance().SaveCfg();
            GlobeInstances.PlayerSessionInstance().InitSessionPlayer();
        }

        /// <summary>
        /// The server side of a whole login: register, login (checks the MD5 valid code),
        /// download servers, screens → channel 7; any other Tid gets RespCode 0.
        /// </summary>
        public static string LoginAnswer(FakeServer server, XmlDocument req)
        {
            int tid = FakeServer.Tid(req);
            XmlNode body = req.SelectSingleNode("/Sgds/Body");
            switch (tid)
            {
                case 10001:
                    return FakeServer.Reply(tid, 0, "<RegisterCode>reg-1</RegisterCode>");
                case 10002:
                    string valid = CommonTools.ToMd5HashString(req.SelectSingleNode("/Sgds/Head/SendTime").InnerText
                        + body["RegisterCode"].InnerText + CommonTools.MachineCode());
                    if (body["ValidCode"].InnerText != valid)
                        return FakeServer.Reply(tid, 1003, "");
                    return FakeServer.Reply(tid, 0, "<SessionId>sess-9</SessionId><TerminalName>Hall-1</TerminalName>");
                case 11003:
                    return FakeServer.Reply(tid, 0, string.Format("<Servers><Server><Priority>1</Priority><Url>{0}</Url></Server></Servers>", server.Url.TrimEnd('/')));
                case 11002:
                    StringBuilder sb = new StringBuilder("<Screens>");
                    foreach (XmlNode guid in body.SelectNodes("Screens/Screen/Guid"))
                        sb.AppendFormat("<Screen><Guid>{0}</Guid><ChannelId>7</ChannelId></Screen>", guid.InnerText);
                    return FakeServer.Reply(tid, 0, sb.Append("</Screens>").ToString());
            }
            return FakeServer.Reply(tid, 0, "");
        }

        public static List<int> Tids(FakeServer server)
        {
            lock (server.Requests)
                return server.Requests.Select(FakeServer.Tid).ToList();
        }
    }
}

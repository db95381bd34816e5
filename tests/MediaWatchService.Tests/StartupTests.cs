/*
 * Tests of the service's startup: the main window, first registration, login, the heartbeat tick,
 * the error codes of a server request and the player heartbeat over the named pipe. The
 * constructor calls ServiceHost.Start, which on first use builds the service's singletons and its
 * pipe on a UI thread of their own. Window and list reads go through ServiceHost.Run so they
 * execute on that thread. Most tests start a FakeServer on a port of their own, point AppConfig at
 * it, and choose the server's reply by the request's Tid, often through ServiceHost.LoginAnswer.
 * Checks read the singletons in GlobeInstances and the files the service writes under the runner's
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using MediaWatchService.Engine;
using MediaWatchService.ServerProtocol;
using Xunit;

namespace MediaWatchService.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// The runner's folder, where the service writes HardWare.xml, AppConfig.xml and the Log
        /// folder that the tests read back.
        /// </summary>
        private static string App { get { return Application.StartupPath; } }

        public StartupTests()
        {
            // Only the first call has an effect, running ServiceHost's static constructor; later
            // calls return at once.
            ServiceHost.Start();
        }

        /// <summary>
        /// Each test passes its own port. The service sends its requests to AppConfig.ServerUrl, so
        /// pointing it here sends them to this server.
        /// </summary>
        private static FakeServer Server(int port)
        {
            FakeServer server = new FakeServer(port);
            AppConfig.Instance().ServerUrl = server.Url;
            return server;
        }

        // Job 1: the window stores its handle, shows the login steps and a player's refresh
        // command sent over the service pipe; the log is written under Log/.
        [Fact]
        public void Start_WindowShowsLoginStepsAndPipeCommands()
        {
            // This test creates no FakeServer; it checks the window, the heartbeat flag and the
            // pipe, not any server reply.
            AppConfig.Instance().ServerUrl = "http://127.0.0.1:18099/";
            // The form is created and shown on the service's UI thread, so its handle and controls
            // belong to the thread that later reads them through Run.
            FrmMain frm = ServiceHost.Run(() => { FrmMain f = new FrmMain(); f.Show(); return f; });
            try
            {
                Assert.Equal(frm.Handle, MessageInfoClass.MainHandle);
                Assert.True(GlobeInstances.HeartDealerInstance().HeartEnabled);
                // The form's first control holds tab pages, each with a ListBox as its first
                // control. lists[0] is checked for login steps and lists[3] for pipe commands, so
                // these indexes follow the tab order.
                ListBox[] lists = ServiceHost.Run(() => frm.Controls[0].Controls.Cast<TabPage>().Select(p => (ListBox)p.Controls[0]).ToArray());
                // WaitFor polls every 100 ms for up to 10 s; each count is read on the UI thread.
                Assert.True(ServiceHost.WaitFor(() => ServiceHost.Run(() => lists[0].Items.Count) > 0, 10000));

                XmlDocument cmd = new XmlDocument();
                // Tid 1009 with MsgType 1 is the same refresh message the Player sends for hotkey
                // 12.
                cmd.LoadXml("<BrataDexClient><Head><Tid>1009</Tid><SendPerson>1</SendPerson></Head><Body><MsgType>1</MsgType><MsgInfo/></Body></BrataDexClient>");
                Assert.True(ClassPipe.SendData(AppConfig.Instance().PipeName, cmd));
                // Exactly one entry is expected, the command sent just above.
                Assert.True(ServiceHost.WaitFor(() => ServiceHost.Run(() => lists[3].Items.Count) == 1, 5000));
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(App, "Log"), "*.log", SearchOption.AllDirectories));
            }
            finally
            {
                // The heartbeat, the form and MainHandle are reset even when an assert fails,
                // because the singletons are shared by the tests that follow.
                GlobeInstances.HeartDealerInstance().HeartEnabled = false;
                ServiceHost.Run(() => { frm.Dispose(); return 0; });
                MessageInfoClass.MainHandle = IntPtr.Zero;
            }
        }

        // Job 2: without a UUID the terminal registers and keeps the code, machine code and screens.
        [Fact]
        public void FirstStart_RegistersAndSavesHardware()
        {
            using (FakeServer server = Server(18092))
            {
                // Register (10001) gets reg-1 from LoginAnswer, but login (10002) is refused with
                // 1005, so the test ends with the hardware saved and LoginFlag at FailConnected.
                server.Answer = req => FakeServer.Tid(req) == 10002 ? FakeServer.Reply(10002, 1005, "") : ServiceHost.LoginAnswer(server, req);
                // With no UUID, login first sends the register request.
                HardWareCache.Instance().UUID = null;
                LoginDealer.LoginDelaerFun();

                XmlDocument hw = new XmlDocument();
                hw.Load(Path.Combine(App, "HardWare.xml"));
                Assert.Equal("reg-1", hw.SelectSingleNode("/Cfg/UUID").InnerText);
                Assert.Equal(CommonTools.MachineCode(), hw.SelectSingleNode("/Cfg/MachineCode").InnerText);
                // The first request the server received is expected to be the register; its Mark
                // carries the machine code.
                XmlNode reg = server.Requests[0].SelectSingleNode("/Sgds/Body");
                Assert.Equal(CommonTools.MachineCode(), reg["Mark"].InnerText);
                // The screen GUIDs saved in HardWare.xml must match those sent at registration, in
                // the same order.
                Assert.Equal(reg.SelectNodes("Screens/Screen/Guid").Cast<XmlNode>().Select(n => n.InnerText),
                    hw.SelectNodes("/Cfg/ScreenCodes/ScreenCode/ScreenCode").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Equal(SessionData.LoginState.FailConnected, GlobeInstances.SessionDataInstance().LoginFlag);
            }
        }

        // Jobs 4, 5: login with the MD5 valid code, then download servers, channels and strategy.
        [Fact]
        public void Login_KeepsSessionAndLoadsChannelsAndStrategy()
        {
            // AppConfig.xml under the runner's folder is put back afterwards (the Player's tests read it too).
            string cfgFile = Path.Combine(App, "AppConfig.xml");
            // A null snapshot means the file did not exist, so the finally block deletes the file
            // that login writes.
            string cfgBefore = File.Exists(cfgFile) ? File.ReadAllText(cfgFile) : null;
            // Cleared so that the "Hall-1" found in AppConfig.xml can only come from the login
            // reply.
            AppConfig.Instance().TerminalName = string.Empty;
            using (FakeServer server = Server(18093))
            try
            {
                server.Answer = req => ServiceHost.LoginAnswer(server, req);
                // The strategy is served under the UUID, reg-1; its Id 5 is checked as
                // CurrentStrategy.StrategyId.
                server.Files["/Stg/reg-1.xml"] = "<Sgds><Strategy><Body><Id>5</Id><StartupTime>08:00</StartupTime></Body></Strategy></Sgds>";
                ServiceHost.Registered("reg-1");
                LoginDealer.LoginDelaerFun();
                GlobeInstances.CommandCacheInstance().TimerEnabled = false;

                SessionData session = GlobeInstances.SessionDataInstance();
                Assert.Equal(SessionData.LoginState.Logined, session.LoginFlag);
                Assert.Equal("sess-9", session.SessionId);
                // The one download server in the 11003 reply becomes the address in use.
                Assert.Equal(server.Url.TrimEnd('/'), session.UseFulDownUrl);
                Assert.Equal(5, session.CurrentStrategy.StrategyId);
                // LoginAnswer gives channel 7 to every screen in the 11002 request, so every
                // player must show 7.
                Assert.All(GlobeInstances.PlayerSessionInstance().GetPlayInfos(), p => Assert.Equal(7, p.ChanelId));
                XmlDocument cfg = new XmlDocument();
                cfg.Load(cfgFile);
                Assert.Equal("Hall-1", cfg.SelectSingleNode("/AppConfig/TerminalName").InnerText);
                // Takes the most recently written cmd--*.xml in the command folder and expects
                // channel 7 in its body.
                string cmdFile = new DirectoryInfo(GlobeVar.CmdRootPath).GetFiles("cmd--*.xml").OrderBy(f => f.LastWriteTime).Last().FullName;
                XmlDocument cmd = new XmlDocument();
                cmd.Load(cmdFile);
                Assert.Equal("7", cmd.SelectSingleNode("/Sgds/Command/Body/ChannelId").InnerText);
            }
            finally
            {
                // The Player's tests also read AppConfig.xml, so its earlier content is restored.
                if (cfgBefore == null)
                    File.Delete(cfgFile);
                else
                    File.WriteAllText(cfgFile, cfgBefore);
            }
        }

        // Job 3: a running player is a mono process; it is found by its exe path, so login does
        // not start it twice.
        [Fact]
        public void FindProcess_FindsAMonoProcessByItsExePath()
        {
            System.Diagnostics.Process proc = null;
            // The test runner's own executable is a running process, so it must be found; a path
            // in a NoPlayer folder matches no process.
            Assert.True(CommonTools.FindProcess(Application.ExecutablePath, ref proc));
            Assert.False(CommonTools.FindProcess(Path.Combine(App, "NoPlayer", "Player.exe"), ref proc));
        }

        // A refused register code (1002/1003) clears the UUID so the next start registers again.
        [Fact]
        public void Login_RefusedCode_ClearsUuid()
        {
            using (FakeServer server = Server(18094))
            {
                // Every request is refused with 1002, so the stored code "old-code" must be
                // dropped.
                server.Answer = req => FakeServer.Reply(FakeServer.Tid(req), 1002, "");
                ServiceHost.Registered("old-code");
                LoginDealer.LoginDelaerFun();

                Assert.Equal(SessionData.LoginState.FailConnected, GlobeInstances.SessionDataInstance().LoginFlag);
                XmlDocument hw = new XmlDocument();
                hw.Load(Path.Combine(App, "HardWare.xml"));
                // The UUID element is still written, but it is empty.
                Assert.Equal("", hw.SelectSingleNode("/Cfg/UUID").InnerText);
            }
        }

        // Job 6: a heartbeat tick after a failed login logs in again, uploads the player state and
        // the load, and on the new-command flag fetches the todo list and the command file.
        [Fact]
        public void Heartbeat_ReloginsUploadsStateAndFetchesCommands()
        {
            using (FakeServer server = Server(18095))
            {
                // 11006 (load upload) answers that a new command is waiting, 11004 lists SeqNo 42,
                // and every other Tid gets the normal login answers.
                server.Answer = req =>
                {
                    int tid = FakeServer.Tid(req);
                    if (tid == 11006) return FakeServer.Reply(tid, 0, "<HasNewCommand>1</HasNewCommand>");
                    if (tid == 11004) return FakeServer.Reply(tid, 0, "<ValidCommands><Command><SeqNo>42</SeqNo><Order>1</Order></Command></ValidCommands>");
                    return ServiceHost.LoginAnswer(server, req);
                };
                // The server serves the command file; the local copy is deleted below, so its
                // presence at the end shows it was downloaded.
                server.Files["/cmd/cmd-42.xml"] = "<Sgds><Command><Head><Cid>1013</Cid><SeqNo>42</SeqNo></Head><Body/></Command></Sgds>";
                ServiceHost.Registered("reg-1");
                string screen = HardWareCache.Instance().ScreenCodes[0].ScreenCode;
                // Gives the first screen a player line, so the 11008 state upload carries that
                // screen's GUID.
                GlobeInstances.PlayerSessionInstance().SetPlayerLineInfo(screen, "", "p", "s", DateTime.Now, DateTime.Now, 3, 4, "");
                File.Delete(GlobeVar.CmdRootPath + "cmd-42.xml");
                // FailConnected makes the tick log in again first, which is why 10002 must come
                // before the other Tids.
                GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.FailConnected;
                // The name the server gives: AppConfig.xml is not rewritten here.
                AppConfig.Instance().TerminalName = "Hall-1";

                // Calls the private tick handler once by reflection, with null sender and
                // arguments, so the test does not wait for the timer.
                typeof(ServerHeartDealer).GetMethod("DeleHeartDealer", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(GlobeInstances.HeartDealerInstance(), new object[] { null, null });
                GlobeInstances.CommandCacheInstance().TimerEnabled = false;

                List<int> tids = ServiceHost.Tids(server);
                Assert.True(tids.IndexOf(10002) < tids.IndexOf(11008) && tids.IndexOf(11008) < tids.IndexOf(11006) && tids.IndexOf(11006) < tids.IndexOf(11004), string.Join(",", tids));
                XmlDocument state = server.Requests.First(r => FakeServer.Tid(r) == 11008);
                Assert.Equal(screen, state.SelectSingleNode("/Sgds/Body/Screens/Screen/Guid").InnerText);
                XmlNode load = server.Requests.First(r => FakeServer.Tid(r) == 11006).SelectSingleNode("/Sgds/Body");
                // Each of Cpu, Disk and Memory is sent as a percentage.
                Assert.All(new[] { "Cpu", "Disk", "Memory" }, n => Assert.EndsWith("%", load[n].InnerText));
                Assert.True(File.Exists(GlobeVar.CmdRootPath + "cmd-42.xml"));
            }
        }

        // The reply Tid picks the response class; an unknown Tid, a reply that is not XML and a
        // server that cannot be reached each have their own return value.
        [Fact]
        public void Request_UnknownTidBadXmlNoServer()
        {
            using (FakeServer server = Server(18096))
            {
                ProtocolRespBase resp = null;
                // Reply Tid 19999 maps to no response class, so the call returns -3. The next
                // reply, "<Sgds><Head>", is not well-formed XML and returns -2.
                server.Answer = req => FakeServer.Reply(19999, 0, "");
                Assert.Equal(-3, HttpRequestService.ReqHttpXmlPack(new DownLoadServerReq(), ref resp));
                server.Answer = req => "<Sgds><Head>";
                Assert.Equal(-2, HttpRequestService.ReqHttpXmlPack(new DownLoadServerReq(), ref resp));
            }
            ProtocolRespBase none = null;
            // This call runs after the using block has disposed the server on 18096, so nothing
            // answers and it returns -1.
            Assert.Equal(-1, HttpRequestService.ReqHttpXmlPack(new DownLoadServerReq(), ref none));
        }

        // The terminal limit (2003) reaches RegisterProc as the return value itself, other codes give 0.
        [Fact]
        public void Request_TerminalLimitReturnsRespCode()
        {
            using (FakeServer server = Server(18097))
            {
                ProtocolRespBase resp = null;
                // RespCode 2003 comes back as the return value. With 1005 the call returns 0, and
                // the code can only be read from the response object.
                server.Answer = req => FakeServer.Reply(10001, 2003, "");
                Assert.Equal(2003, HttpRequestService.ReqHttpXmlPack(new TerminalRegisterReq(), ref resp));
                server.Answer = req => FakeServer.Reply(10001, 1005, "");
                Assert.Equal(0, HttpRequestService.ReqHttpXmlPack(new TerminalRegisterReq(), ref resp));
                Assert.Equal(1005, ((TerminalRegisterResp)resp).RespCode);
            }
        }
    
        /// <summary>
        /// The process id in the name keeps this pipe apart from the pipes of any other test run.
        /// </summary>
        private static readonly string PlayerPipe = string.Format(@"\\.\pipe\PlayerPipeTests{0}\", System.Diagnostics.Process.GetCurrentProcess().Id);

        /// <summary>
        /// Sends a player heartbeat to the service pipe and returns the reply the service sends to
        /// the player's pipe (read with ClassPipe's own kernel32 calls).
        /// </summary>
        private static XmlDocument PlayerHeartbeat(string screenCode)
        {
            // ClassPipe's kernel32 calls are private static methods, so they are reached by
            // reflection.
            BindingFlags f = BindingFlags.NonPublic | BindingFlags.Static;
            Func<string, object[], object> call = (name, args) => typeof(ClassPipe).GetMethod(name, f).Invoke(null, args);
            // Win32 CreateNamedPipe argument order: open mode 3, pipe mode 0, at most 2 instances,
            // 64 KiB out and in buffers, 150 ms default timeout, no security attributes.
            IntPtr pipe = (IntPtr)call("CreateNamedPipe", new object[] { PlayerPipe, 3u, 0u, 2u, 65536u, 65536u, 150u, IntPtr.Zero });
            XmlDocument reply = null;
            // Waits for the service to connect, reads a 4-byte length, then reads that many bytes
            // as the reply XML.
            Thread reader = new Thread(() =>
            {
                call("ConnectNamedPipe", new object[] { pipe, null });
                // MethodInfo.Invoke writes by-ref arguments back into this array, and the byte
                // array is filled in place. The first four bytes give the length; for example
                // bytes 2C 01 00 00 give 300 on a little-endian machine.
                object[] len = { pipe, new byte[4], 4u, 0u, IntPtr.Zero };
                call("ReadFile", len);
                object[] data = { pipe, new byte[BitConverter.ToInt32((byte[])len[1], 0)], 0u, 0u, IntPtr.Zero };
                // The number of bytes to read is set to the buffer's full length.
                data[2] = (uint)((byte[])data[1]).Length;
                call("ReadFile", data);
                reply = new XmlDocument();
                reply.Load(new MemoryStream((byte[])data[1]));
            });
            reader.IsBackground = true;
            // The reader is started before the heartbeat is sent, so the pipe is already waiting
            // when the service connects to reply.
            reader.Start();
            XmlDocument beat = new XmlDocument();
            beat.LoadXml(string.Format("<BrataDexClient><Head><Tid>1001</Tid><SendPerson>1</SendPerson><SendTime>{0}</SendTime><PipeName>{1}</PipeName>"
                + "<ScreenCode>{2}</ScreenCode></Head><Body><CurrentProjectName>p</CurrentProjectName><ItemId>3</ItemId><CurrentSecneName>s</CurrentSecneName>"
                + "<PageId>4</PageId><InsertMsg/><ProjectBegPlayTime/><SecneBegPlayTime/></Body></BrataDexClient>",
                CommonTools.TimeToStringOwn(DateTime.Now), PlayerPipe, screenCode));
            Assert.True(ClassPipe.SendData(AppConfig.Instance().PipeName, beat));
            // Waits at most 5 s. If no reply came, reply stays null and Assert.NotNull fails after
            // the handle has been closed.
            reader.Join(5000);
            call("CloseHandle", new object[] { pipe });
            Assert.NotNull(reply);
            return reply;
        }

        // Job 7: a player heartbeat over the pipe updates its session and gets ReturnCode 0; a
        // player that stops beating goes offline after a minute.
        [Fact]
        public void PlayerHeartbeat_UpdatesSessionThenGoesOffline()
        {
            ServiceHost.Registered("reg-1");
            string screen = HardWareCache.Instance().ScreenCodes[0].ScreenCode;
            XmlDocument reply = PlayerHeartbeat(screen);

            // The service answers under the SoltaNex root, with ReturnCode 0 for a screen listed
            // in HardWare.xml.
            Assert.Equal("0", reply.SelectSingleNode("/SoltaNex/Body/ReturnCode").InnerText);
            PlayerSession.PlayerInfo info = GlobeInstances.PlayerSessionInstance().GetLinePlayInfo(screen);
            Assert.Equal(PlayerPipe, info.PipeName);
            Assert.Equal(3, info.ItemId);
            // The last heartbeat is moved 61 s into the past, past the one-minute limit. WaitFor
            // then gives the service up to 7 s to mark the player offline.
            info.LastHeartTime = DateTime.Now.AddSeconds(-61);
            Assert.True(ServiceHost.WaitFor(() => !info.IsOnline, 7000));
        }

        // A heartbeat from a screen that is not in HardWare.xml is answered with -1.
        [Fact]
        public void PlayerHeartbeat_UnknownScreenGetsMinusOne()
        {
            ServiceHost.Registered("reg-1");
            XmlDocument reply = PlayerHeartbeat("no-such-screen");
            Assert.Equal("-1", reply.SelectSingleNode("/SoltaNex/Body/ReturnCode").InnerText);
            // The unknown screen gets no player entry in the session.
            Assert.Null(GlobeInstances.PlayerSessionInstance().GetLinePlayInfo("no-such-screen"));
        }
    }
}

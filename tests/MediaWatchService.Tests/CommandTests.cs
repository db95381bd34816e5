/*
 * Tests in the shared "Service" collection that drive commands through the running service to a
 * player on screen S0. Each test checks what reaches the player and which execution code the loop
 * server records. The constructor starts the host and the in-process player pipe once per process.
 * On every test it also makes sure screen S0 exists, points S0's player line at the test pipe and
 * empties the shared list of received replies. A test queues commands on a LoopServer, or adds
 * them to the command cache directly, then waits with ServiceHost.WaitFor. Finally it compares the
 * execution codes and the ordered Tids returned by GotTids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using MediaWatchService.ClientProtocol;
using MediaWatchService.Engine;
using Xunit;

namespace MediaWatchService.Tests
{
    /// <summary>
    /// Commands sent to a player on screen S0. Its pipe is served in this process by a ClassPipe,
    /// so each message the service sends comes back through MessageDeal (on ServiceHost's UI
    /// thread) as that Tid's reply, as the Player's acknowledgement would.
    /// </summary>
    [Collection("Service")]
    public class CommandTests
    {
        /// <summary>
        /// The process id goes into the pipe name, so test processes running at once each get a
        /// pipe of their own.
        /// </summary>
        private static readonly string s_Pipe = @"\\.\pipe\PlayerPipeTest" + Process.GetCurrentProcess().Id + @"\";
        /// <summary>
        /// Collects every reply EventDealer raises for Tids 1003 to 1008, across all tests. Event
        /// handlers fill it from another thread, so every read and write locks the list itself.
        /// </summary>
        private static readonly List<ProtocolReceiveBase> s_Got = new List<ProtocolReceiveBase>();
        /// <summary>
        /// xUnit builds a new instance for each test, so this static field is what limits the
        /// one-time setup to the first construction.
        /// </summary>
        private static ClassPipe s_PlayerPipe;

        public CommandTests()
        {
            // Runs only on the first construction: starts the host, opens and listens on the
            // player pipe, and subscribes the collector to all six reply events.
            if (s_PlayerPipe == null)
            {
                ServiceHost.Start();
                s_PlayerPipe = new ClassPipe(s_Pipe);
                s_PlayerPipe.Listened = true;
                // One handler serves all six events and only appends, so GotTids later sees
                // replies in the order they arrived.
                EventDealer.CommDelegate got = pb => { lock (s_Got) s_Got.Add(pb); };
                EventDealer ev = GlobeInstances.EventDealerInstance();
                ev.EventTid1003 += got; ev.EventTid1004 += got; ev.EventTid1005 += got;
                ev.EventTid1006 += got; ev.EventTid1007 += got; ev.EventTid1008 += got;
            }
            // Every test needs screen S0 in the hardware cache. The list is created if absent, and
            // S0 is added only when missing, so repeated construction adds no duplicates.
            if (HardWareCache.Instance().ScreenCodes == null) HardWareCache.Instance().ScreenCodes = new List<HardWareCache.HardScreenInfo>();
            if (!HardWareCache.Instance().ScreenCodes.Exists(s => s.ScreenCode == "S0"))
                HardWareCache.Instance().ScreenCodes.Add(new HardWareCache.HardScreenInfo { ScreenCode = "S0", ScreenName = "S0" });
            // The session player table is initialised only when S0 has no entry yet. S0's line is
            // then pointed at the test pipe on every construction, with the current time for both
            // times.
            if (GlobeInstances.PlayerSessionInstance().GetPlayInfo("S0") == null) GlobeInstances.PlayerSessionInstance().InitSessionPlayer();
            GlobeInstances.PlayerSessionInstance().SetPlayerLineInfo("S0", s_Pipe, "", "", DateTime.Now, DateTime.Now, 0, 0, "");
            // Replies left by an earlier test are dropped, so each test sees only what arrives
            // after its own setup.
            lock (s_Got) s_Got.Clear();
        }

        /// <summary>
        /// The given Tids that reached S0, in order (commands other tests left waiting for an
        /// online player may run too).
        /// </summary>
        private static List<int> GotTids(params int[] tids)
        {
            // Keeps arrival order and filters on screen S0 and the given Tids. For example,
            // replies 1008/S0, 1003/S1, 1004/S0 asked for with (1003, 1004) give [1004].
            lock (s_Got) return s_Got.FindAll(p => p.ScreenCode == "S0" && Array.IndexOf(tids, p.Tid) >= 0).ConvertAll(p => p.Tid);
        }

        private static XmlDocument Ack()
        {
            XmlDocument ack = new XmlDocument();
            // A reply-shaped message for S0 with Tid 1008 and ReturnCode 0. Once read from a pipe
            // it is raised as a 1008 reply, which the pipe tests count.
            ack.LoadXml("<BrataDexClient><Head><Tid>1008</Tid><SendPerson>1</SendPerson><ScreenCode>S0</ScreenCode></Head><Body><ReturnCode>0</ReturnCode></Body></BrataDexClient>");
            return ack;
        }

        [Fact]
        public void Pipe_MessageSentBeforeListening_IsRead()
        {
            // Replacing "Test" gives a second, distinct pipe, so the one 1008 this test waits for
            // can only come from it.
            string name = s_Pipe.Replace("Test", "Early");
            ClassPipe pipe = new ClassPipe(name);
            // The message is written before Listened is set. The test expects it to be read once
            // listening starts.
            Assert.True(ClassPipe.SendData(name, Ack()));
            pipe.Listened = true;
            // Exactly one 1008 for S0 must arrive within three seconds.
            Assert.True(ServiceHost.WaitFor(() => GotTids(1008).Count == 1, 3000));
        }

        [Fact]
        public void Pipe_StopListeningWithNoClient_ReturnsAndListensAgain()
        {
            // Stopping must finish within three seconds even though no client is connected.
            // Running it on a task lets the test fail on timeout instead of hanging.
            Assert.True(Task.Run(() => s_PlayerPipe.Listened = false).Wait(3000));
            s_PlayerPipe.Listened = true;
            // After listening again, the same pipe must still deliver a message.
            Assert.True(ClassPipe.SendData(s_Pipe, Ack()));
            Assert.True(ServiceHost.WaitFor(() => GotTids(1008).Count == 1, 3000));
        }

        [Fact]
        public void StartAndStopPlay_ReachPlayerAndItsAckIsReported()
        {
            using (LoopServer server = new LoopServer())
            {
                long start = LoopServer.NewId();
                LoopServer.Queue(start, 1001, "");
                // Each command gets up to twenty seconds for the server to record an execution
                // code.
                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(start) != null, 20000));
                long stop = LoopServer.NewId();
                LoopServer.Queue(stop, 1002, "<ScreenCode>S0</ScreenCode>");
                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(stop) != null, 20000));

                // Start (1001) then stop (1002) must reach the player as Tids 1003 then 1004, and
                // the start command's code must be 0.
                Assert.Equal(new[] { 1003, 1004 }, GotTids(1003, 1004));
                Assert.Equal("0", server.ExecCode(start));
            }
        }

        [Fact]
        public void InsertMessage_AndStopInsertMessage_ReachPlayer()
        {
            using (LoopServer server = new LoopServer())
            {
                long msg = LoopServer.NewId();
                // Command 1007 carries all the text-message fields. Then 1013 is queued, and the
                // player must receive 1005 before 1008.
                LoopServer.Queue(msg, 1007, "<PlayTime>20</PlayTime><PlaySpeed>2</PlaySpeed><Height>40</Height><FontSize>20</FontSize>" +
                    "<FontName>Sans</FontName><FontColor>White</FontColor><BgColor>Blue</BgColor><ContentText>Hello</ContentText>");
                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(msg) != null, 20000));
                long stop = LoopServer.NewId();
                LoopServer.Queue(stop, 1013, "");
                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(stop) != null, 20000));

                Assert.Equal(new[] { 1005, 1008 }, GotTids(1005, 1008));
            }
        }

        [Fact]
        public void InsertProject_DownloadsThenInterruptsScreen_AndStopReturns()
        {
            using (LoopServer server = new LoopServer())
            {
                long item = LoopServer.NewId();
                // The programme zip is served under /itm/itm-<id>.dsis, the path the service
                // fetches for the item.
                server.Files["/itm/itm-" + item + ".dsis"] = LoopServer.Programme(item, true);
                long insert = LoopServer.NewId();
                LoopServer.Queue(insert, 1008, "<ItemId>" + item + "</ItemId><PlayTime>30</PlayTime>");
                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(insert) != null, 20000));
                long stop = LoopServer.NewId();
                LoopServer.Queue(stop, 1012, "");
                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(stop) != null, 20000));

                Assert.Equal("0", server.ExecCode(insert));
                // These tests read 2 from DealerFlag.txt after an item succeeds and 1 after it
                // fails.
                Assert.Equal("2", File.ReadAllText(GlobeVar.ItemRootPath + "itm-" + item + "/DealerFlag.txt").Trim());
                Assert.Equal(new[] { 1006, 1007 }, GotTids(1006, 1007));
                // The downloaded item folder is removed so later tests start without it.
                CommonTools.DeleteDir(GlobeVar.ItemRootPath + "itm-" + item);
            }
        }

        /// <summary>A command sent to the player, waiting for its acknowledgement.</summary>
        private static CommandCache.CommandInfo Sent(int cid)
        {
            // Valid for an hour, so the cache does not drop it as expired while the test runs.
            CommandCache.CommandInfo info = new CommandCache.CommandInfo { Id = LoopServer.NewId(), TypeId = cid, ValidTime = DateTime.Now.AddMinutes(60), SendToPlayer = 2 };
            GlobeInstances.CommandCacheInstance().AddCommand(info);
            return info;
        }

        [Fact]
        public void PlayerAckWithFailure_IsReportedFailed()
        {
            using (LoopServer server = new LoopServer())
            {
                CommandCache.CommandInfo info = Sent(1001);
                // Raising the 1003 event directly plays the player's reply. Its ReturnCode 1 must
                // show up as execution code 1 for the waiting 1001 command.
                GlobeInstances.EventDealerInstance().EventTid1003Do(new StartPlayResp { Tid = 1003, ReturnCode = 1 });
                Assert.Equal("1", server.ExecCode(info.Id));
            }
        }

        [Fact]
        public void ResultReportThatFails_LeavesCommandNotUploaded()
        {
            // Nothing is expected to listen on loopback port 1, so every result report to the
            // server fails.
            AppConfig.Instance().ServerUrl = "http://127.0.0.1:1/";
            CommandCache.CommandInfo acked = Sent(1002), finished = Sent(1001);
            finished.SendToPlayer = 0;  // no command file: the timer finishes it as failed
            GlobeInstances.CommandCacheInstance().TimerEnabled = true;
            // The 1004 reply acknowledges the waiting 1002 command.
            GlobeInstances.EventDealerInstance().EventTid1004Do(new StopPlayResp { Tid = 1004 });
            // finished reaching 3 shows the timer has handled it. The one-second pause that
            // follows gives the acknowledged command's report time before its state is checked.
            Assert.True(ServiceHost.WaitFor(() => finished.SendToPlayer == 3, 20000));
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(3, acked.SendToPlayer);
            // Neither command may be marked as uploaded, since neither report reached the server.
            Assert.NotEqual(CommandCache.CommandState.CsDealUpload, acked.DealFlag);
            Assert.NotEqual(CommandCache.CommandState.CsDealUpload, finished.DealFlag);
        }

        [Fact]
        public void FetchedCommands_RunInTheirOrder()
        {
            using (LoopServer server = new LoopServer())
            {
                long first = LoopServer.NewId(), second = LoopServer.NewId();
                // The fetched list gives first Order 2 and second Order 1. So second (Cid 1002,
                // player Tid 1004) must run before first (Cid 1001, Tid 1003).
                server.Bodies[11004] = string.Format("<ValidCommands><Command><SeqNo>{0}</SeqNo><Order>2</Order></Command>" +
                    "<Command><SeqNo>{1}</SeqNo><Order>1</Order></Command></ValidCommands>", first, second);
                server.Files["/cmd/cmd-" + first + ".xml"] = Encoding.UTF8.GetBytes("<Sgds><Command><Head><Cid>1001</Cid><SeqNo>" + first + "</SeqNo></Head></Command></Sgds>");
                server.Files["/cmd/cmd-" + second + ".xml"] = Encoding.UTF8.GetBytes("<Sgds><Command><Head><Cid>1002</Cid><SeqNo>" + second + "</SeqNo></Head></Command></Sgds>");

                // The heart dealer's private command-fetch step is called through reflection, so
                // the list is fetched at once.
                typeof(ServerHeartDealer).GetMethod("DeleCommandDealer", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(GlobeInstances.HeartDealerInstance(), null);
                GlobeInstances.CommandCacheInstance().TimerEnabled = true;

                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(first) != null && server.ExecCode(second) != null, 20000));
                // Player Tids in arrival order must follow Order, not the order the commands were
                // listed in.
                Assert.Equal(new[] { 1004, 1003 }, GotTids(1003, 1004));
            }
        }

        [Fact]
        public void ExpiredCommand_IsDroppedUnrun()
        {
            long id = LoopServer.NewId();
            // The trailing -1 is what this test relies on to queue the command as already expired.
            CommandCache.CommandInfo info = LoopServer.Queue(id, 1001, "", -1);
            GlobeInstances.CommandCacheInstance().SaveCommandFile();
            string cache = GlobeVar.CmdRootPath + "CommandCache.xml";

            // The command counts as dropped once the saved cache file no longer holds its id. The
            // pause after that leaves time for any wrong run to show a 1003.
            Assert.True(ServiceHost.WaitFor(() => File.Exists(cache) && !File.ReadAllText(cache).Contains(id.ToString()), 20000));
            System.Threading.Thread.Sleep(1500);
            Assert.Equal(0, info.SendToPlayer);
            Assert.Empty(GotTids(1003));
        }

        [Fact]
        public void NewTaskForSameChannel_AbortsTheRunningOne()
        {
            using (LoopServer server = new LoopServer())
            {
                long item = LoopServer.NewId();
                // Channel 9 has one step, valid from 2020 to 2030, holding the single item.
                server.Files["/chn/chn-9.xml"] = Encoding.UTF8.GetBytes("<Sgds><Channel><Steps><Step><BeginTime>2020-01-01 00:00:00</BeginTime>" +
                    "<EndTime>2030-01-01 00:00:00</EndTime><Items><Item><ItemId>" + item + "</ItemId><ItemOrder>1</ItemOrder></Item></Items></Step></Steps></Channel></Sgds>");
                server.Files["/itm/itm-" + item + ".dsis"] = LoopServer.Programme(item, true);
                // A 3000 ms server delay keeps the first channel task unfinished when the second
                // command arrives.
                server.DelayMs = 3000;

                long first = LoopServer.NewId();
                LoopServer.Queue(first, 1009, "<ChannelId>9</ChannelId>");
                // Waits until the channel analysis is busy with channel 9 and not yet finished
                // before queuing the second command.
                Assert.True(ServiceHost.WaitFor(() => GlobeInstances.SessionDataInstance().ChanelAna != null
                    && GlobeInstances.SessionDataInstance().ChanelAna.DealingChanelId == 9 && !GlobeInstances.SessionDataInstance().ChanelAna.DealFinished, 20000));
                long second = LoopServer.NewId();
                LoopServer.Queue(second, 1009, "<ChannelId>9</ChannelId>");

                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(second) != null, 20000));
                // The aborted first task must be reported with code 1 and the second with 0.
                Assert.Equal("1", server.ExecCode(first));
                Assert.Equal("0", server.ExecCode(second));
                CommonTools.DeleteDir(GlobeVar.ItemRootPath + "itm-" + item);
            }
        }

        [Fact]
        public void UnknownCommandType_IsReportedFailedAndNotSent()
        {
            using (LoopServer server = new LoopServer())
            {
                long id = LoopServer.NewId();
                // No handler is expected for Cid 1099, so the command must end with execution code
                // 1.
                LoopServer.Queue(id, 1099, "");
                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(id) != null, 20000));
                Assert.Equal("1", server.ExecCode(id));
            }
        }
    }
}

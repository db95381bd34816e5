/*
 * Tests of content download and cleanup. Channel and item commands pull programme zips and media
 * from a LoopServer. The segmented HTTP and resumable FTP downloaders are exercised, along with
 * pruning of their download logs and ClearItem's removal of programmes and media that no channel
 * uses. The FTP tests run their own minimal loopback server: FtpServe accepts connections and
 * starts one FtpSession thread per connection. Sessions serve a file map and one shared
 * modification time, which a test can change between downloads. Most item folders and files the
 * tests create are deleted again, so later tests in the shared collection start from a known
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using MediaWatchService.Engine;
using Xunit;

namespace MediaWatchService.Tests
{
    /// <summary>
    /// The same xUnit collection as CommandTests, so these tests never run in parallel with those.
    /// </summary>
    [Collection("Service")]
    public class DownloadTests
    {
        /// <summary>
        /// Builds one channel step valid from 2020 to 2030 listing the given items, each with
        /// ItemOrder 1. For example, Step(80) lists item 80 alone, and Step() gives an empty Items
        /// element.
        /// </summary>
        private static string Step(params long[] items)
        {
            StringBuilder sb = new StringBuilder("<Step><BeginTime>2020-01-01 00:00:00</BeginTime><EndTime>2030-01-01 00:00:00</EndTime><Items>");
            foreach (long item in items) sb.Append("<Item><ItemId>" + item + "</ItemId><ItemOrder>1</ItemOrder></Item>");
            return sb.Append("</Items></Step>").ToString();
        }

        /// <summary>
        /// Runs once with no extra step and once with an item-less step first, which must be passed
        /// over.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("<!-- no items --><Step/>")]
        public void ChannelUpdate_DownloadsProgrammesMediaAndPublishesChannel(string otherSteps)
        {
            using (LoopServer server = new LoopServer())
            {
                server.Files["/chn/chn-17.xml"] = Encoding.UTF8.GetBytes("<Sgds><Channel><Steps>" + otherSteps + Step(70) + "</Steps></Channel></Sgds>");
                // Programme 70 lists the share path /raw/t7/a.txt, which must land under the raw
                // root as t7/a.txt.
                server.Files["/itm/itm-70.dsis"] = LoopServer.Programme(70, true, "/raw/t7/a.txt");
                server.Files["/raw/t7/a.txt"] = Encoding.UTF8.GetBytes("media");
                // A folder for item 70 left by an earlier run is removed, so the download really
                // takes place.
                CommonTools.DeleteDir(GlobeVar.ItemRootPath + "itm-70");

                long id = LoopServer.NewId();
                LoopServer.Queue(id, 1009, "<ChannelId>17</ChannelId>");

                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(id) != null, 20000));
                Assert.Equal("0", server.ExecCode(id));
                // Flag 2 marks the item as handled successfully, as in the other item tests.
                Assert.Equal("2", File.ReadAllText(GlobeVar.ItemRootPath + "itm-70/DealerFlag.txt").Trim());
                Assert.True(File.Exists(GlobeVar.ItemRootPath + "itm-70/p.html"));
                Assert.Equal("media", File.ReadAllText(GlobeVar.RawRootPath + "t7/a.txt"));
                // The channel file published under the channel root must list item 70.
                Assert.Contains("<ItemId>70</ItemId>", File.ReadAllText(GlobeVar.ChnRootPath + "chn-17.xml"));
                // At least one request with Tid 11007 must have reached the server.
                Assert.NotEmpty(server.Received(11007));
            }
        }

        [Fact]
        public void DownloadFile_JoinsRangedSegmentsAndReportsSpeed()
        {
            using (LoopServer server = new LoopServer())
            {
                // Just over six MiB of random bytes; seed 1 makes the content the same on every
                // run.
                byte[] big = new byte[6 * 1024 * 1024 + 3];
                new Random(1).NextBytes(big);
                // A fresh id in the path keeps this run's entries in the resume log apart from
                // those of earlier runs.
                string path = "/raw/big" + LoopServer.NewId() + ".bin";
                server.Files[path] = big;
                List<int> types = new List<int>();
                List<string> speeds = new List<string>();
                string local = Path.Combine(Application.StartupPath, "big.bin");

                HttpDownLoadEx down = new HttpDownLoadEx();
                down.Init(Path.Combine(Application.StartupPath, "HttpTemp"));
                // Both lists are filled under one lock, so each callback's type stays paired with
                // its speed.
                Assert.True(down.DownloadFile(server.Url + path, local, (type, url, size, speed, done) =>
                {
                    lock (types) { types.Add(type); speeds.Add(speed); }
                }));

                Assert.Equal(big, File.ReadAllBytes(local));
                // Leaving out the repeated type 2, the callback types must be 1, 3 and 4 in that
                // order.
                Assert.Equal(new[] { 1, 3, 4 }, types.FindAll(t => t != 2));
                // At least one progress report must give a speed ending in Kb/s.
                Assert.Contains(speeds, s => s != null && s.EndsWith("Kb/s"));
                File.Delete(local);
                // The segments stay for a resume; this run's are of no further use.
                string dir = GlobeInstances.ContineDownXmlInstance().GetTempLocalDir();
                XmlDocument log = new XmlDocument();
                log.Load(GlobeInstances.ContineDownXmlInstance().GetLogTempFileName());
                // Each log entry whose URL is this download names a segment file in the temp
                // folder, and that file is deleted. The URL is quoted with single quotes in the
                // XPath; it holds none.
                foreach (XmlNode one in log.SelectNodes("//OneDown[UrlName/@TextValue='" + server.Url + path + "']"))
                    File.Delete(Path.Combine(dir, one["FileName"].GetAttribute("TextValue")));
            }
        }

        [Fact]
        public void DownloadFile_WithoutContentLength_StillFetchesTheFile()
        {
            // The server is set to answer in chunks, leaving the downloader no length to go by.
            using (LoopServer server = new LoopServer { Chunked = true })
            {
                string path = "/raw/nolen" + LoopServer.NewId() + ".txt";
                server.Files[path] = Encoding.UTF8.GetBytes("no length");
                string local = Path.Combine(Application.StartupPath, "nolen.txt");

                HttpDownLoadEx down = new HttpDownLoadEx();
                down.Init(Path.Combine(Application.StartupPath, "HttpTemp"));
                // A null progress callback must be accepted.
                Assert.True(down.DownloadFile(server.Url + path, local, null));
                Assert.Equal("no length", File.ReadAllText(local));
                File.Delete(local);
            }
        }

        [Theory]
        [InlineData(false, "/raw/a.txt")]
        [InlineData(true, "&")]  // the programme file is no well-formed XML
        public void InsertProject_ZipWithoutReadableProgrammeFile_EndsUnsuccessful(bool withXml, string raw)
        {
            using (LoopServer server = new LoopServer())
            {
                // The two cases are a zip without a programme file, and one whose programme file
                // is not well-formed.
                server.Files["/itm/itm-71.dsis"] = LoopServer.Programme(71, withXml, raw);
                CommonTools.DeleteDir(GlobeVar.ItemRootPath + "itm-71");

                // StartItemTask returns the analysis object at once, and its DealFinished is then
                // polled.
                InsertProjectAnalysis ana = InsertProjectAnalysis.StartItemTask(
                    new InsertProjectAnalysis.InsertProjectInfo { ItemId = 71, ScreenCode = "none", PlayTime = 10 });

                Assert.True(ServiceHost.WaitFor(() => ana.DealFinished, 20000));
                Assert.False(ana.DealSuccessed);
                // A failed item leaves 1 in its flag file, not 2.
                Assert.Equal("1", File.ReadAllText(GlobeVar.ItemRootPath + "itm-71/DealerFlag.txt").Trim());
            }
        }

        // A share path leaving the shared folder (beside the startup folder) is not downloaded.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ShareRawOutsideTheSharedFolder_IsNotWritten(bool insert)
        {
            using (LoopServer server = new LoopServer())
            {
                long item = LoopServer.NewId(), id = LoopServer.NewId();
                // name climbs out of the shared folder, and outside is where that file would land.
                // The server holds it at name without its leading "/..": /../x5.txt is served as
                // /x5.txt.
                string name = "/../x" + item + ".txt", outside = Application.StartupPath + "/.." + name;
                server.Files[name.Substring(3)] = Encoding.UTF8.GetBytes("x");
                server.Files["/chn/chn-18.xml"] = Encoding.UTF8.GetBytes("<Sgds><Channel><Steps>" + Step(item) + "</Steps></Channel></Sgds>");
                // The escaping path is listed before a normal one, so the test also shows that the
                // normal one is still fetched.
                server.Files["/itm/itm-" + item + ".dsis"] = LoopServer.Programme(item, true, name, "/raw/t7/b.txt");
                server.Files["/raw/t7/b.txt"] = Encoding.UTF8.GetBytes("b");

                // insert true runs the item task directly. False instead queues a command for
                // channel 18, whose step lists the item.
                InsertProjectAnalysis ana = insert ? InsertProjectAnalysis.StartItemTask(new InsertProjectAnalysis.InsertProjectInfo { ItemId = item, ScreenCode = "none" }) : null;
                if (!insert) LoopServer.Queue(id, 1009, "<ChannelId>18</ChannelId>");

                Assert.True(ServiceHost.WaitFor(() => insert ? ana.DealFinished : server.ExecCode(id) != null, 20000));
                Assert.Equal("2", File.ReadAllText(GlobeVar.ItemRootPath + "itm-" + item + "/DealerFlag.txt").Trim());
                // Existence is read before the delete, so a stray file is cleaned up even when the
                // assertion then fails.
                bool written = File.Exists(outside);
                File.Delete(outside);
                Assert.False(written);
                Assert.Equal("b", File.ReadAllText(GlobeVar.RawRootPath + "t7/b.txt"));
                CommonTools.DeleteDir(GlobeVar.ItemRootPath + "itm-" + item);
            }
        }

        /// <summary>
        /// Makes sure at least one screen exists, and makes the server's 11002 reply put screen S0
        /// on channel 8. The clear tests write the channel-8 file that ClearFun reads.
        /// </summary>
        private static void ClearScreenOnChannel8(LoopServer server)
        {
            if (HardWareCache.Instance().ScreenCodes == null) HardWareCache.Instance().ScreenCodes = new List<HardWareCache.HardScreenInfo>();
            if (HardWareCache.Instance().ScreenCodes.Count == 0)
                HardWareCache.Instance().ScreenCodes.Add(new HardWareCache.HardScreenInfo { ScreenCode = "S0", ScreenName = "S0" });
            server.Bodies[11002] = "<Screens><Screen><Guid>S0</Guid><ChannelId>8</ChannelId></Screen></Screens>";
        }

        [Fact]
        public void ClearFun_DeletesUnusedProgrammesAndMediaOnly()
        {
            using (LoopServer server = new LoopServer())
            {
                ClearScreenOnChannel8(server);
                // Channel 8 uses item 80 and localTest.xml names item 81. Item 82 is referenced
                // nowhere, so only its folder may go.
                File.WriteAllText(GlobeVar.ChnRootPath + "chn-8.tmp", "<Sgds><Channel><Steps>" + Step(80) + "</Steps></Channel></Sgds>");
                File.WriteAllText(GlobeVar.ChnRootPath + "localTest.xml", "<Dsis><Item><ItemId>81</ItemId></Item></Dsis>");
                foreach (int item in new[] { 80, 81, 82 }) Directory.CreateDirectory(GlobeVar.ItemRootPath + "itm-" + item);
                // Item 80's programme lists keep.txt as a share path, so keep.txt stays while
                // drop.txt, listed by nothing, is deleted.
                File.WriteAllText(GlobeVar.ItemRootPath + "itm-80/itm-80.xml", "<Dsis><HtmlItem><ShareRaws><R>/raw/c8/keep.txt</R></ShareRaws></HtmlItem></Dsis>");
                Directory.CreateDirectory(GlobeVar.RawRootPath + "c8");
                File.WriteAllText(GlobeVar.RawRootPath + "c8/keep.txt", "k");
                File.WriteAllText(GlobeVar.RawRootPath + "c8/drop.txt", "d");

                // ClearFun has finished by the time it returns, since the assertions follow with
                // no wait.
                ClearItem.Instance().ClearFun(null);

                Assert.True(ClearItem.Instance().isClearFinish);
                Assert.True(Directory.Exists(GlobeVar.ItemRootPath + "itm-80"));
                Assert.True(Directory.Exists(GlobeVar.ItemRootPath + "itm-81"));
                Assert.False(Directory.Exists(GlobeVar.ItemRootPath + "itm-82"));
                Assert.True(File.Exists(GlobeVar.RawRootPath + "c8/keep.txt"));
                Assert.False(File.Exists(GlobeVar.RawRootPath + "c8/drop.txt"));
                File.Delete(GlobeVar.ChnRootPath + "localTest.xml");
            }
        }

        [Fact]
        public void DownloadLogs_ArePrunedWithTheirEntries()
        {
            // The same oversized log is pruned once by FtpDownLoadEx.Init and once by constructing
            // ContineDownXml.
            foreach (bool ftp in new[] { false, true })
            {
                string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(dir);
                StringBuilder xml = new StringBuilder("<FtpDownList>");
                // 1001 entries: entry 0 carries the current time and the other 1000 a time far in
                // the past. Only entry 0 must survive.
                for (int i = 0; i <= 1000; i++)
                    xml.AppendFormat("<OneDown><FileName TextValue='{0}.tmp'/><UrlName TextValue='http://h/{0}'/><DownTime TextValue='{1}'/></OneDown>",
                        i, i == 0 ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : "2000-01-01 00:00:00");
                File.WriteAllText(Path.Combine(dir, "DownFileNameLog.xml"), xml.Append("</FtpDownList>").ToString());

                if (ftp) new FtpDownLoadEx().Init(dir); else new ContineDownXml(dir);

                XmlDocument log = new XmlDocument();
                log.Load(Path.Combine(dir, "DownFileNameLog.xml"));
                Assert.Equal(1, log.SelectNodes("//OneDown").Count);
                Assert.Equal("0.tmp", log.SelectSingleNode("//OneDown/FileName/@TextValue").Value);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FtpDownloadFile_RequestsThePathAsGiven()
        {
            // The key keeps its capital L, so the download succeeds only if the path is sent with
            // its case unchanged.
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]> { { "raw/Logo.txt", Encoding.UTF8.GetBytes("logo") } };
            string url = FtpServe(files, new[] { DateTime.UtcNow.AddDays(-1) });

            Assert.Equal("logo", FtpGet(url + "raw/Logo.txt"));
        }

        [Fact]
        public void FtpDownloadFile_StartsAgainWhenTheCachedFileWasReplaced()
        {
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]> { { "raw/a.txt", Encoding.UTF8.GetBytes("old-content") } };
            // An array shared with the session thread, so a time the test writes later is what
            // MDTM reports.
            DateTime[] modified = { DateTime.UtcNow.AddDays(-1) };
            string url = FtpServe(files, modified) + "raw/a.txt";
            FtpDownLoadEx down = new FtpDownLoadEx();
            down.Init(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            // The first download fills the downloader's cache with the old content.
            Assert.Equal("old-content", FtpGet(url, down));

            files["raw/a.txt"] = Encoding.UTF8.GetBytes("new-content");
            modified[0] = DateTime.UtcNow.AddSeconds(1);  // replaced after that download (MDTM counts whole seconds)

            // The newer MDTM time must make the downloader fetch the whole file again rather than
            // reuse or resume the cached copy.
            Assert.Equal("new-content", FtpGet(url, down));
        }

        private static string FtpGet(string url, FtpDownLoadEx down = null)
        {
            // Without a given downloader, a new one is set up on a fresh temp folder, so no resume
            // state is shared between calls.
            if (down == null) (down = new FtpDownLoadEx()).Init(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            string local = Path.GetTempFileName();
            bool done = down.DownloadFile(null, null, url, local, null);
            string text = File.ReadAllText(local);
            File.Delete(local);
            // The text is returned only when DownloadFile reports success; otherwise the result is
            // null.
            return done ? text : null;
        }

        /// <summary>A loopback FTP server for FtpDownLoadEx: files by path (case kept), SIZE, MDTM (modified[0], UTC), REST, RETR.</summary>
        private static string FtpServe(Dictionary<string, byte[]> files, DateTime[] modified)
        {
            // Port 0 lets the system pick a free port, which is read back for the returned URL.
            System.Net.Sockets.TcpListener ctl = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            ctl.Start();
            // The accept loop runs on a background thread, so it does not keep the test process
            // alive. Each connection gets its own session thread.
            new System.Threading.Thread(() =>
            {
                while (true)
                {
                    System.Net.Sockets.TcpClient c = ctl.AcceptTcpClient();
                    new System.Threading.Thread(() => FtpSession(c, files, modified)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return "ftp://127.0.0.1:" + ((System.Net.IPEndPoint)ctl.LocalEndpoint).Port + "/";
        }

        private static void FtpSession(System.Net.Sockets.TcpClient c, Dictionary<string, byte[]> files, DateTime[] modified)
        {
            StreamReader r = new StreamReader(c.GetStream());
            StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            System.Net.Sockets.TcpListener pasv = null;
            // REST offset for the next RETR. Nothing resets it, so it also applies to later
            // transfers on the same connection.
            int rest = 0;
            byte[] data;
            w.WriteLine("220 ready");
            for (string line; (line = r.ReadLine()) != null && !line.StartsWith("QUIT"); )
            {
                // arg is the text after the first space, or empty when there is none. For example,
                // "RETR raw/a.txt" gives RETR and raw/a.txt, and "PASV" gives an empty arg.
                string cmd = line.Split(' ')[0], arg = line.Substring(Math.Min(line.Length, cmd.Length + 1));
                // Every command's argument is looked up as a file path; only SIZE, MDTM and RETR
                // use the result.
                bool found = files.TryGetValue(arg, out data);
                if (cmd == "PASV")
                {
                    pasv = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                    pasv.Start();
                    int port = ((System.Net.IPEndPoint)pasv.LocalEndpoint).Port;
                    // The reply splits the port into high and low bytes: port 50000 gives 195,80,
                    // since 195 × 256 + 80 = 50000.
                    w.WriteLine("227 Entering Passive Mode (127,0,0,1,{0},{1})", port / 256, port % 256);
                }
                else if (cmd == "RETR" && found)
                {
                    w.WriteLine("150 sending");
                    // Sends from the REST offset to the end over the passive connection, then
                    // stops that listener, so each transfer needs a fresh PASV.
                    using (System.Net.Sockets.TcpClient d = pasv.AcceptTcpClient()) d.GetStream().Write(data, rest, data.Length - rest);
                    pasv.Stop();
                    w.WriteLine("226 done");
                }
                else if (cmd == "SIZE" || cmd == "MDTM" || cmd == "RETR")
                    w.WriteLine(!found ? "550 not found" : cmd == "SIZE" ? "213 " + data.Length : "213 " + modified[0].ToString("yyyyMMddHHmmss"));
                else if (cmd == "REST") { rest = int.Parse(arg); w.WriteLine("350 ok"); }
                else w.WriteLine(cmd == "USER" ? "331 ok" : cmd == "PASS" ? "230 ok" : cmd == "PWD" ? "257 \"/\"" : "200 ok");
            }
            c.Close();
        }

        // A step without items and an unreadable programme file are passed over.
        [Theory]
        [InlineData("<!-- no items --><Step/>", "<Dsis/>", true)]
        [InlineData("", "<Dsis><HtmlItem>", true)]
        [InlineData("<Step>", "<Dsis/>", false)]  // an unreadable channel file stops the run before deleting
        public void ClearFun_PassesOverStepWithoutItemsAndUnreadableProgramme(string otherSteps, string itm83, bool finished)
        {
            using (LoopServer server = new LoopServer())
            {
                ClearScreenOnChannel8(server);
                // otherSteps comes before the step listing item 83, so an item-less step, or an
                // unclosed Step that spoils the file, is met first.
                File.WriteAllText(GlobeVar.ChnRootPath + "chn-8.tmp", "<Sgds><Channel><Steps>" + otherSteps + Step(83) + "</Steps></Channel></Sgds>");
                foreach (int item in new[] { 83, 84 }) Directory.CreateDirectory(GlobeVar.ItemRootPath + "itm-" + item);
                File.WriteAllText(GlobeVar.ItemRootPath + "itm-83/itm-83.xml", itm83);

                ClearItem.Instance().ClearFun(null);

                // After a finished run the unused item 84 is gone. When the channel file cannot be
                // read, nothing is deleted and 84 stays.
                Assert.Equal(finished, ClearItem.Instance().isClearFinish);
                // Item 83 is kept in every case, even when its programme file cannot be read.
                Assert.True(Directory.Exists(GlobeVar.ItemRootPath + "itm-83"));
                Assert.NotEqual(finished, Directory.Exists(GlobeVar.ItemRootPath + "itm-84"));
            }
        }
    }
}

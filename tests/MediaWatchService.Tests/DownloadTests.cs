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
    [Collection("Service")]
    public class DownloadTests
    {
        private static string Step(params long[] items)
        {
            StringBuilder sb = new StringBuilder("<Step><BeginTime>2020-01-01 00:00:00</BeginTime><EndTime>2030-01-01 00:00:00</EndTime><Items>");
            foreach (long item in items) sb.Append("<Item><ItemId>" + item + "</ItemId><ItemOrder>1</ItemOrder></Item>");
            return sb.Append("</Items></Step>").ToString();
        }

        [Fact]
        public void ChannelUpdate_DownloadsProgrammesMediaAndPublishesChannel()
        {
            using (LoopServer server = new LoopServer())
            {
                server.Files["/chn/chn-17.xml"] = Encoding.UTF8.GetBytes("<Sgds><Channel><Steps>" + Step(70) + "</Steps></Channel></Sgds>");
                server.Files["/itm/itm-70.dsis"] = LoopServer.Programme(70, true, "/raw/t7/a.txt");
                server.Files["/raw/t7/a.txt"] = Encoding.UTF8.GetBytes("media");
                CommonTools.DeleteDir(GlobeVar.ItemRootPath + "itm-70");

                long id = LoopServer.NewId();
                LoopServer.Queue(id, 1009, "<ChannelId>17</ChannelId>");

                Assert.True(ServiceHost.WaitFor(() => server.ExecCode(id) != null, 20000));
                Assert.Equal("0", server.ExecCode(id));
                Assert.Equal("2", File.ReadAllText(GlobeVar.ItemRootPath + "itm-70/DealerFlag.txt").Trim());
                Assert.True(File.Exists(GlobeVar.ItemRootPath + "itm-70/p.html"));
                Assert.Equal("media", File.ReadAllText(GlobeVar.RawRootPath + "t7/a.txt"));
                Assert.Contains("<ItemId>70</ItemId>", File.ReadAllText(GlobeVar.ChnRootPath + "chn-17.xml"));
                Assert.NotEmpty(server.Received(11007));
            }
        }

        [Fact]
        public void DownloadFile_JoinsRangedSegmentsAndReportsSpeed()
        {
            using (LoopServer server = new LoopServer())
            {
                byte[] big = new byte[6 * 1024 * 1024 + 3];
                new Random(1).NextBytes(big);
                string path = "/raw/big" + LoopServer.NewId() + ".bin";
                server.Files[path] = big;
                List<int> types = new List<int>();
                List<string> speeds = new List<string>();
                string local = Path.Combine(Application.StartupPath, "big.bin");

                HttpDownLoadEx down = new HttpDownLoadEx();
                down.Init(Path.Combine(Application.StartupPath, "HttpTemp"));
                Assert.True(down.DownloadFile(server.Url + path, local, (type, url, size, speed, done) =>
                {
                    lock (types) { types.Add(type); speeds.Add(speed); }
                }));

                Assert.Equal(big, File.ReadAllBytes(local));
                Assert.Equal(new[] { 1, 3, 4 }, types.FindAll(t => t != 2));
                Assert.Contains(speeds, s => s != null && s.EndsWith("Kb/s"));
                File.Delete(local);
                // The segments stay for a resume; this run's are of no further use.
                string dir = GlobeInstances.ContineDownXmlInstance().GetTempLocalDir();
                XmlDocument log = new XmlDocument();
                log.Load(GlobeInstances.ContineDownXmlInstance().GetLogTempFileName());
                foreach (XmlNode one in log.SelectNodes("//OneDown[UrlName/@TextValue='" + server.Url + path + "']"))
                    File.Delete(Path.Combine(dir, one["FileName"].GetAttribute("TextValue")));
            }
        }

        [Fact]
        public void DownloadFile_WithoutContentLength_StillFetchesTheFile()
        {
            using (LoopServer server = new LoopServer { Chunked = true })
            {
                string path = "/raw/nolen" + LoopServer.NewId() + ".txt";
                server.Files[path] = Encoding.UTF8.GetBytes("no length");
                string local = Path.Combine(Application.StartupPath, "nolen.txt");

                HttpDownLoadEx down = new HttpDownLoadEx();
                down.Init(Path.Combine(Application.StartupPath, "HttpTemp"));
                Assert.True(down.DownloadFile(server.Url + path, local, null));
                Assert.Equal("no length", File.ReadAllText(local));
                File.Delete(local);
            }
        }

        [Fact]
        public void InsertProject_ZipWithoutProgrammeFile_EndsUnsuccessful()
        {
            using (LoopServer server = new LoopServer())
            {
                server.Files["/itm/itm-71.dsis"] = LoopServer.Programme(71, false);
                CommonTools.DeleteDir(GlobeVar.ItemRootPath + "itm-71");

                InsertProjectAnalysis ana = InsertProjectAnalysis.StartItemTask(
                    new InsertProjectAnalysis.InsertProjectInfo { ItemId = 71, ScreenCode = "none", PlayTime = 10 });

                Assert.True(ServiceHost.WaitFor(() => ana.DealFinished, 20000));
                Assert.False(ana.DealSuccessed);
                Assert.Equal("1", File.ReadAllText(GlobeVar.ItemRootPath + "itm-71/DealerFlag.txt").Trim());
            }
        }

        [Fact]
        public void ClearFun_DeletesUnusedProgrammesAndMediaOnly()
        {
            using (LoopServer server = new LoopServer())
            {
                if (HardWareCache.Instance().ScreenCodes == null) HardWareCache.Instance().ScreenCodes = new List<HardWareCache.HardScreenInfo>();
                if (HardWareCache.Instance().ScreenCodes.Count == 0)
                    HardWareCache.Instance().ScreenCodes.Add(new HardWareCache.HardScreenInfo { ScreenCode = "S0", ScreenName = "S0" });
                server.Bodies[11002] = "<Screens><Screen><Guid>S0</Guid><ChannelId>8</ChannelId></Screen></Screens>";
                File.WriteAllText(GlobeVar.ChnRootPath + "chn-8.tmp", "<Sgds><Channel><Steps>" + Step(80) + "</Steps></Channel></Sgds>");
                File.WriteAllText(GlobeVar.ChnRootPath + "localTest.xml", "<Dsis><Item><ItemId>81</ItemId></Item></Dsis>");
                foreach (int item in new[] { 80, 81, 82 }) Directory.CreateDirectory(GlobeVar.ItemRootPath + "itm-" + item);
                File.WriteAllText(GlobeVar.ItemRootPath + "itm-80/itm-80.xml", "<Dsis><HtmlItem><ShareRaws><R>/raw/c8/keep.txt</R></ShareRaws></HtmlItem></Dsis>");
                Directory.CreateDirectory(GlobeVar.RawRootPath + "c8");
                File.WriteAllText(GlobeVar.RawRootPath + "c8/keep.txt", "k");
                File.WriteAllText(GlobeVar.RawRootPath + "c8/drop.txt", "d");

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
    }
}

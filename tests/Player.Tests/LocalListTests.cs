/*
 * Drives MainForm's local-programme features through reflection: importing packages, the local
 * list and its tree, the local menu handlers, and reading a single programme file. Handlers writes
 * programme folders and zip packages to disk and invokes private form methods. It reads back three
 * views of the list: the in-memory list, the AdTreeLocal nodes, and the saved list that a fresh
 * LocalXmlDeal loads. All tests share one PlayerFixture, so programmes imported by earlier tests
 * can stay in the list. Import runs on the calling thread, so a test that expects a modal box
 * starts it on a worker thread and closes the box from the test thread.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevComponents.AdvTree;
using ICSharpCode.SharpZipLib.Zip;
using Player.Common;
using Player.Player;
using Xunit;

namespace Player.Tests
{
    /// <summary>MainForm's private menu handlers, and what its modal dialogs leave open.</summary>
    public static class Handlers
    {
        /// <summary>
        /// Looks the method up by name among instance members, public or not, and invokes it inside
        /// f.Ui, so it runs on the form's UI thread. With no arguments it passes two nulls, which
        /// fit the (sender, EventArgs) signature of a click handler. Any other method needs its
        /// arguments given explicitly. An unknown name leaves m null, and the call then fails
        /// inside Ui.
        /// </summary>
        public static object Call(PlayerFixture f, string name, params object[] args)
        {
            MethodInfo m = typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            // Returns whatever the method returns, which is null for a void handler.
            return f.Ui(() => m.Invoke(f.Form, args.Length > 0 ? args : new object[] { null, null }));
        }

        /// <summary>
        /// Fires a handler by name with null sender and event arguments and drops the result.
        /// </summary>
        public static void Click(PlayerFixture f, string name) { Call(f, name); }

        /// <summary>Waits for the message box the code shows, closes it and returns its text (Mono keeps it in msgbox_text).</summary>
        public static string CloseMessageBox(PlayerFixture f)
        {
            string text = null;
            // Polls every 50 ms for up to 5 s, with each poll on the UI thread, where
            // Application.OpenForms and Close belong. If no box appears in time, the false from
            // WaitFor is ignored and null is returned.
            PlayerFixture.WaitFor(() => f.Ui(() =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    // A form counts as the message box only if its type has a private instance
                    // field msgbox_text and it is visible. The first such form is closed and the
                    // poll succeeds.
                    FieldInfo fi = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (fi != null && form.Visible)
                    {
                        text = (string)fi.GetValue(form);
                        form.Close();
                        return true;
                    }
                }
                return false;
            }), 5000);
            return text;
        }

        /// <summary>
        /// Reads the form's private field of that name and casts it, so a field of another type
        /// throws.
        /// </summary>
        public static AdvTree Tree(PlayerFixture f, string name) { return (AdvTree)PlayerFixture.Field(f.Form, name); }

        /// <summary>
        /// Item ids of the in-memory local list in list order, read on the UI thread.
        /// </summary>
        public static long[] LocalIds(PlayerFixture f)
        {
            return f.Ui(() => GlobeInstances.LocalXmlDealInstance().LocalProjectList.Select(p => p.ItemId).ToArray());
        }

        public static long[] LocalNodeIds(PlayerFixture f)
        {
            // Nodes[0] is the tree's root, and its children are the programme nodes whose Tag
            // holds a ProjectPropertyInfo. This throws if the tree has no root.
            return f.Ui(() => Tree(f, "AdTreeLocal").Nodes[0].Nodes.Select(n => ((ProjectPropertyInfo)n.Tag).ItemId).ToArray());
        }

        /// <summary>A programme folder itm-{id} (one page per play time) under dir.</summary>
        public static void Itm(string dir, long id, int playTime, params int[] pageTimes)
        {
            // Pages are numbered from 1 in the order of pageTimes. "${{RESOLUTION}}" in the format
            // string writes a literal ${RESOLUTION} into the file name, which loading fills in.
            // For example, pageTimes 4, 5 give p1 playing 4 s and p2 playing 5 s, read back as
            // p1_800x600.html and p2_800x600.html.
            string pages = string.Concat(pageTimes.Select((t, i) => string.Format("<Page><Id>{0}</Id><FileName>p{0}_${{RESOLUTION}}.html</FileName><PlayTime>{1}</PlayTime></Page>", i + 1, t)));
            Directory.CreateDirectory(Path.Combine(dir, "itm-" + id));
            // Writes itm-{id}/itm-{id}.xml with item name L{id} and 800x600 as both the default
            // and the only supported resolution, overwriting any earlier file.
            File.WriteAllText(Path.Combine(dir, string.Format("itm-{0}/itm-{0}.xml", id)), string.Format(
                "<Dsis><HtmlItem><Version>2</Version><Timestamp>2026-02-03 04:05:06</Timestamp><ItemId>{0}</ItemId><ItemName>L{0}</ItemName>" +
                "<PlayTime>{1}</PlayTime><DefaultResolution>800x600</DefaultResolution><SupportResolutions><Resolution>800x600</Resolution>" +
                "</SupportResolutions><Pages>{2}</Pages></HtmlItem></Dsis>", id, playTime, pages));
        }

        /// <summary>Runs the import worker on a package of itm/itm-{id}/ folders (none: a package without programmes).</summary>
        public static void Import(PlayerFixture f, params long[] ids)
        {
            // The package source is rebuilt in a fixed temp folder on every call, so folders from
            // the previous import do not leak into this one.
            string src = Path.Combine(Path.GetTempPath(), "player-tests-pkg");
            if (Directory.Exists(src)) Directory.Delete(src, true);
            // other/readme.txt puts a non-programme entry beside itm/, so even a call with no ids
            // zips at least one file.
            Directory.CreateDirectory(Path.Combine(src, "other"));
            File.WriteAllText(Path.Combine(src, "other/readme.txt"), "-");
            // Each programme lasts 1 s and has one page of 1 s, which keeps the local-play tests
            // short.
            foreach (long id in ids) Itm(Path.Combine(src, "itm"), id, 1, 1);
            string zip = src + ".dsis";
            // Zips the whole src tree recursively, with no file filter, into src.dsis.
            new FastZip().CreateZip(zip, src, true, null);
            // ImportItmDeal is invoked directly on the calling thread, not through Ui, so it runs
            // off the UI thread. Import_StartsPlayOnTheUiThread relies on this.
            MethodInfo m = typeof(MainForm).GetMethod("ImportItmDeal", BindingFlags.NonPublic | BindingFlags.Instance);
            m.Invoke(f.Form, new object[] { zip });
        }
    }

    /// <summary>
    /// The "Player" collection gives every class the one PlayerFixture and keeps its tests from
    /// running in parallel.
    /// </summary>
    [Collection("Player")]
    public class LocalListTests
    {
        private readonly PlayerFixture f;
        public LocalListTests(PlayerFixture fixture) { f = fixture; }

        [Fact]
        public void Import_ReplacesTheSameProgramme_MarksItDealt_PlaysTheFirst_AndOnlineGoesBack()
        {
            // The second package brings 501 again plus 502. The list must still hold 501 once, so
            // importing a known id replaces the entry instead of adding a second one.
            Handlers.Import(f, 501);
            Handlers.Import(f, 501, 502);
            Assert.Equal(1, Handlers.LocalIds(f).Count(id => id == 501));
            Assert.Equal(1, Handlers.LocalNodeIds(f).Count(id => id == 502));
            // The imported folder gets a DealerFlag.txt whose trimmed content is 2.
            Assert.Equal("2", File.ReadAllText(GlobeVar.ItemRootPath + "itm-501/DealerFlag.txt").Trim());
            // After an import the current mode Type is 3, and butOnline_Click sets it back to 1 at
            // the end.
            Assert.Equal(3, f.Current.Type);
            long playing = f.Current.CurrLocalProjectInfo.ProjectInfo.ItemId;
            // Which of the two programmes plays first depends on the folder order in the package,
            // so either one is accepted.
            Assert.Contains(playing, new long[] { 501, 502 });
            // The URL holds the first page with ${RESOLUTION} replaced by 800x600, after a
            // backslash separator.
            Assert.Contains("itm-" + playing + @"\p1_800x600.html", f.Url);
            // A fresh LocalXmlDeal loads the saved list, so equality with the in-memory list shows
            // the import was persisted, in the same order.
            Assert.Equal(Handlers.LocalIds(f), new LocalXmlDeal().LocalProjectList.Select(p => p.ItemId).ToArray());
            Handlers.Click(f, "butOnline_Click");
            Assert.Equal(1, f.Current.Type);
        }

        [Fact]
        public void Import_OfAPackageWithoutProgrammes_ShowsTheMessage()
        {
            // The call does not return while the modal box is open, so it runs on a worker thread
            // while this thread waits for the box and closes it.
            Thread worker = new Thread(() => Handlers.Import(f));
            worker.Start();
            // The exact message text expected for a package without programmes.
            Assert.Equal("导入节目文件分析出错！", Handlers.CloseMessageBox(f));
            // Join waits until the import has returned after the box closed, so the button check
            // sees its final state.
            worker.Join();
            // The import button is enabled again after the failed import.
            Assert.True(f.Ui(() => ((ToolStripItem)PlayerFixture.Field(f.Form, "butImportItm")).Enabled));
        }

        [Fact]
        public void Import_StartsPlayOnTheUiThread()
        {
            // The browser control inside the main player panel. Its TextChanged event serves as a
            // probe for the thread that drives it.
            Control browser = (Control)PlayerFixture.Field(PlayerFixture.Field(f.Form, "MainPlayerPanelEx"), "m_WebBrowser1");
            bool crossThread = false;
            // Latches true if any TextChanged fires on a thread other than the control's own,
            // which is what InvokeRequired reports.
            System.EventHandler seen = (s, e) => crossThread |= browser.InvokeRequired;
            browser.TextChanged += seen;
            Handlers.Import(f, 509);
            // Unhooked so that later tests do not keep feeding this test's flag.
            browser.TextChanged -= seen;
            Assert.Contains(@"itm-509\", f.Url);
            Assert.False(crossThread);
        }

        [Fact]
        public void LocalPlay_WalksTheListOnce_ThenReturnsToTheSchedule()
        {
            // The package's first folder plays (folder order), then the list goes on from there.
            Handlers.Import(f, 503, 504);
            // Earlier tests leave programmes in the shared list, so only the last two ids are this
            // import's. For example, a list of 501, 502, 509, 503, 504 gives 503, 504.
            long[] ids = Handlers.LocalIds(f).Skip(Handlers.LocalIds(f).Length - 2).ToArray();
            Assert.Contains("itm-" + ids[0] + @"\", f.Url);
            // Each imported programme lasts 1 s, so the second one should appear, and the schedule
            // (Type 1) return, well within 5 s.
            Assert.True(PlayerFixture.WaitFor(() => f.Url.Contains("itm-" + ids[1] + @"\"), 5000));
            Assert.True(PlayerFixture.WaitFor(() => f.Current.Type == 1, 5000));
        }

        [Fact]
        public void LocalMenu_PlaysStopsAndDeletes_AndAChannelProgrammeIsAddedOnce()
        {
            // Channel 9001 is loaded first so that AdTree holds its steps for the add-to-local
            // part below.
            f.SwitchChannel(9001);
            Handlers.Import(f, 505);
            // Back to the schedule before a local programme is picked from the menu.
            Handlers.Click(f, "butOnline_Click");
            // The last child of the local root is taken as the programme just imported. The URL
            // check after playing confirms it is 505.
            Node local = f.Ui(() => Handlers.Tree(f, "AdTreeLocal").Nodes[0].Nodes.Last());
            f.Ui(() => Handlers.Tree(f, "AdTreeLocal").SelectedNode = local);
            Handlers.Click(f, "播放节目ToolStripMenuItem_Click");
            Assert.Equal(3, f.Current.Type);
            Assert.Contains(@"itm-505\", f.Url);
            Handlers.Click(f, "停止播放ToolStripMenuItem_Click");
            Assert.Equal(1, f.Current.Type);
            // Deleting must remove 505 from all three views: the in-memory list, the tree and the
            // saved file.
            Handlers.Click(f, "删除节目ToolStripMenuItem_Click");
            Assert.DoesNotContain(505L, Handlers.LocalIds(f));
            Assert.DoesNotContain(505L, Handlers.LocalNodeIds(f));
            Assert.DoesNotContain(505L, new LocalXmlDeal().LocalProjectList.Select(p => p.ItemId));

            // The AdTree path is root, first step, then that step's first programme. With channel
            // 9001 this is 9201.
            Node channel = f.Ui(() => Handlers.Tree(f, "AdTree").Nodes[0].Nodes[0].Nodes[0]);
            f.Ui(() => Handlers.Tree(f, "AdTree").SelectedNode = channel);
            long chnId = ((ProjectPropertyInfo)channel.Tag).ItemId;
            // Added twice, but it must appear once in the local list, and adding also starts local
            // play (Type 3, its URL).
            Handlers.Click(f, "添加到本地播放ToolStripMenuItem_Click");
            Handlers.Click(f, "添加到本地播放ToolStripMenuItem_Click");
            Assert.Equal(1, Handlers.LocalIds(f).Count(id => id == chnId));
            Assert.Equal(3, f.Current.Type);
            Assert.Contains("itm-" + chnId + @"\", f.Url);
            // Stopped so that the next test starts from the schedule.
            Handlers.Click(f, "停止播放ToolStripMenuItem_Click");
        }

        [Fact]
        public void OpenedProgramme_IsReadFromItsFile_WithTheResolutionFilledIn()
        {
            // A temp folder outside the player's item root, so LoadItm reads an arbitrary path.
            string dir = Path.Combine(Path.GetTempPath(), "player-tests-open");
            Handlers.Itm(dir, 506, 9, 4, 5);
            ProjectPropertyInfo p = GlobeInstances.LocalXmlDealInstance().LoadItm(Path.Combine(dir, "itm-506/itm-506.xml"));
            Assert.Equal(506, p.ItemId);
            Assert.Equal(new[] { "p1_800x600.html", "p2_800x600.html" }, p.ScreenItemList.Select(s => s.FileName).ToArray());
            // A missing file yields a programme with an empty page list rather than an exception.
            Assert.Empty(GlobeInstances.LocalXmlDealInstance().LoadItm(Path.Combine(dir, "none.xml")).ScreenItemList);
        }
    }
}

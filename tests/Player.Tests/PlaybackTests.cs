/*
 * Tests startup and schedule playback in the shared MainForm: the window layout, the start pages
 * the fixture recorded, and step and programme order from the fixture's channel files. It also
 * covers skipping empty programmes and the floating message strip of PlayerPanelEx. Playback is
 * observed by polling f.Playing ("programme/page"), f.Url and the day's log files, with waits
 * sized from the programmes' play times. The message tests build or reach a PlayerPanelEx and read
 * its private fields to check position, release of resources and redrawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Player.Common;
using Player.UI;
using Xunit;
using Node = DevComponents.AdvTree.Node;

namespace Player.Tests
{
    [Collection("Player")]
    public class PlaybackTests
    {
        private readonly PlayerFixture f;
        public PlaybackTests(PlayerFixture fixture) { f = fixture; }

        [Fact]
        public void Start_ShowsOneFullScreenWindowWithTreesAndPanel_AndListens()
        {
            // Full screen: borderless, side panels hidden, maximised (the window manager's part).
            Assert.True(f.Ui(() => f.Form.Visible && f.Form.FormBorderStyle == FormBorderStyle.None
                && !((Control)PlayerFixture.Field(f.Form, "PanelLeft")).Visible));
            // Only checks that these private control fields are set.
            Assert.NotNull(PlayerFixture.Field(f.Form, "ribbonBar1"));
            Assert.NotNull(PlayerFixture.Field(f.Form, "AdTree"));
            Assert.NotNull(PlayerFixture.Field(f.Form, "AdTreeLocal"));
            Assert.True(f.Ui(() => ((Control)PlayerFixture.Field(f.Form, "MainPanel")).Controls.Count > 0));
            // The shared pipe instance is listening once startup is done.
            Assert.True(GlobeInstances.PipeInstance().Listened);
        }

        [Fact]
        public void Start_ShowsWelcomeThenDefaultPageThenTheSchedule()
        {
            // The fixture records up to three distinct URLs in its first 6 s: the welcome page,
            // the default page and the first schedule page.
            Assert.Equal(3, f.StartPages.Count);
            Assert.EndsWith(@"default\HomeProject\HomeProject.html", f.StartPages[0]);
            Assert.EndsWith(@"default\default\default.1024x768.html", f.StartPages[1]);
            Assert.Contains(@"itm-9201\p1.html", f.StartPages[2]);
        }

        [Fact]
        public void Schedule_PlaysTheStepsProgrammesAndTheirPagesInOrder_LogsAndMarksThem()
        {
            // Channel 9001 has one step from an hour ago to an hour ahead holding 9201 then 9202.
            f.SwitchChannel(9001);
            List<string> seen = new List<string>();
            // Records each change of programme/page, skipping the idle "0/0" and repeats, until
            // 9202's first page plays. It gives up after 8 s.
            PlayerFixture.WaitFor(() =>
            {
                string p = f.Playing;
                if (p != "0/0" && (seen.Count == 0 || seen[seen.Count - 1] != p)) seen.Add(p);
                return p == "9202/92021";
            }, 8000);
            // Programme 9201 (4 s) loops its two pages until its time is up, then 9202 follows.
            Assert.Equal(new[] { "9201/92011", "9201/92012", "9201/92011", "9202/92021" }, seen);
            // The browser ends on 9202's first page.
            Assert.EndsWith(@"itm-9202\p1.html", f.Url);
            string log = PlayerFixture.ReadLog("PlayLog");
            Assert.Contains("播放节目第一个场景,ID：92011", log);
            Assert.Contains("切换到:p2.html", log);
            Assert.Contains("从节目9201切换到节目9202", log);
            // Within the first step, child 1 is 9202, the programme now playing, and it must be
            // shown with red text.
            Color mark = f.Ui(() =>
            {
                Node step = ((DevComponents.AdvTree.AdvTree)PlayerFixture.Field(f.Form, "AdTree")).Nodes[0].Nodes[0];
                return step.Nodes[1].Style.TextColor;
            });
            Assert.Equal(Color.Red, mark);
        }

        [Fact]
        public void StepChoice_ReplaysOldDatedStepsAtTheirTimeOfDay()
        {
            // Channel 9003 has two steps three days old. The later one spans a minute either side
            // of now's time of day and holds 9201, while the earlier one ended two minutes before
            // now and holds 9202. Getting 9201 shows the step is matched by time of day.
            f.SwitchChannel(9003);
            Assert.True(PlayerFixture.WaitFor(() => f.Playing != "0/0", 4000));
            Assert.Equal("9201/92011", f.Playing);
        }

        [Fact]
        public void ChannelWithoutSteps_LoadsEmpty_AndNothingIsScheduled()
        {
            // Channel 9002's file has no steps, so both lists load empty and after 1.7 s nothing
            // plays ("0/0").
            LoadChnItm chn = new LoadChnItm(9002);
            Assert.Empty(chn.ChnStepList);
            Assert.Empty(chn.ProjectList);
            f.SwitchChannel(9002);
            System.Threading.Thread.Sleep(1700);
            Assert.Equal("0/0", f.Playing);
        }

        [Fact]
        public void ProgrammeWithoutPages_IsSkippedForTheNextOne()
        {
            LoadChnItm chn = new LoadChnItm(9004);
            // ProjectList is keyed by long ids. The fixture writes no folder for 9299, so its page
            // list is empty and the schedule moves on to 9202 and logs the skip.
            Assert.Empty(((ProjectPropertyInfo)chn.ProjectList[9299L]).ScreenItemList);
            f.SwitchChannel(9004);
            Assert.True(PlayerFixture.WaitFor(() => f.Playing == "9202/92021", 5000));
            Assert.Contains("节目,ID：9299为空或场景为空", PlayerFixture.ReadLog("PlayLog"));
        }

        [Fact]
        public void FloatingMessage_SitsOnThePanelsBottomEdge_AlsoAfterAResize()
        {
            // The message form's top-left should sit at the panel's bottom minus the message
            // height of 40. For a panel at y 40 with height 300 that is 40+300-40 = 300, and after
            // resizing to 200 it is 200, at x 30, in host coordinates turned to screen.
            Point[] r = f.Ui(() =>
            {
                using (Form host = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = new Point(100, 100), Size = new Size(600, 400) })
                {
                    PlayerPanelEx panel = new PlayerPanelEx(PlayerPanelEx.MessagePanelType.MessForm, PlayerPanelEx.WebBrowserType.BrowserUnknow) { Location = new Point(30, 40), Size = new Size(400, 300) };
                    host.Controls.Add(panel);
                    host.Show();
                    Form msg = (Form)PlayerFixture.Field(panel, "m_MessageForm");
                    panel.StartMessage(30, "normal", "Hi", "DejaVu Sans", 12, "FFFFFF", "0000FF", 40);
                    Point started = msg.Location;
                    panel.Height = 200;
                    Point resized = msg.Location;
                    panel.StopMessage();
                    msg.Dispose();
                    return new[] { host.PointToScreen(new Point(30, 300)), started, host.PointToScreen(new Point(30, 200)), resized };
                }
            });
            Assert.Equal(r[0], r[1]);
            Assert.Equal(r[2], r[3]);
        }

        [Fact]
        public void Message_StopReleasesItsBufferAndTimer_AndStartsAgain()
        {
            PlayerPanelEx panel = (PlayerPanelEx)PlayerFixture.Field(f.Form, "MainPlayerPanelEx");
            object strip = PlayerFixture.Field(panel, "m_MessagePanel");
            // Reads a private field of the message strip on the UI thread.
            Func<string, object> field = name => f.Ui(() => PlayerFixture.Field(strip, name));
            bool timerDisposed = false;
            f.Ui(() =>
            {
                panel.StartMessage(30, "normal", "Hi", "DejaVu Sans", 12, "FFFFFF", "0000FF", 40);
                ((Timer)PlayerFixture.Field(strip, "fTimer")).Disposed += (s, e) => timerDisposed = true;
            });
            // The buffer and its Graphics exist only after the strip has started drawing, so the
            // test waits for them.
            Assert.True(PlayerFixture.WaitFor(() => field("fRendGraphics") != null, 3000));
            Bitmap bmp = (Bitmap)field("fBufferBitmap");
            Graphics g = (Graphics)field("fRendGraphics");
            f.Ui(() => panel.StopMessage());
            Assert.True(timerDisposed);
            // A disposed GDI+ Bitmap or Graphics throws ArgumentException when used, which shows
            // both were released.
            Assert.Throws<ArgumentException>(() => bmp.Width);
            Assert.Throws<ArgumentException>(() => g.VisibleClipBounds);

            f.Ui(() => panel.StartMessage(30, "normal", "Hi", "DejaVu Sans", 12, "FFFFFF", "00FF00", 40));
            // Restarting with background 00FF00 must redraw the buffer, with pixel (0,0) reaching
            // Color.Lime's ARGB value.
            Assert.True(PlayerFixture.WaitFor(() => f.Ui(() => ((Bitmap)PlayerFixture.Field(strip, "fBufferBitmap")).GetPixel(0, 0).ToArgb()) == Color.Lime.ToArgb(), 3000));
            Assert.False(f.Ui(() => panel.MessageOvered));
            f.Ui(() => panel.StopMessage());
        }
    }
}

/*
 * Tests the named-pipe link between the player and the service, with the fixture's listener on
 * ServicePipe acting as the service. Send plays the service sending a command with a Tid. Receive
 * picks the player's reply with that Tid out of ServiceInbox and skips other messages such as
 * heartbeats. The last tests check the pipe name derived without a settings file, and ClassPipe's
 * behaviour when commands arrive early or listening is switched off.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Player.Common;
using Xunit;

namespace Player.Tests
{
    [Collection("Player")]
    public class PipeTests
    {
        private readonly PlayerFixture f;
        public PipeTests(PlayerFixture fixture) { f = fixture; }

        private static string Body(XmlDocument doc, string name)
        {
            // Text of the child element named `name` under the root's Body element.
            return ToolFuns.ReadChildNodeText(ToolFuns.FindChildNode(ToolFuns.GetRootNode(doc), "Body"), name);
        }

        [Fact]
        public void Heartbeat_ReportsTheCurrentProgrammeAndPage_AndTheReplyIsLogged()
        {
            f.SwitchChannel(9004);
            // Waits until 9202's first page plays, so the heartbeat reports a known programme and
            // page.
            Assert.True(PlayerFixture.WaitFor(() => f.Playing == "9202/92021", 5000));
            // Drains earlier messages so Receive sees a heartbeat sent after the switch.
            while (f.ServiceInbox.TryTake(out _)) { }
            XmlDocument beat = f.Receive(1001, 3000);
            Assert.NotNull(beat);
            Assert.Equal("P9202", Body(beat, "CurrentProjectName"));
            Assert.Equal("9202", Body(beat, "ItemId"));
            Assert.Equal("92021", Body(beat, "PageId"));
            // Answers the heartbeat with return code 0, and the player then logs the reply in
            // Log/all.
            f.Send(1001, "<ReturnCode>0</ReturnCode>");
            Assert.True(PlayerFixture.WaitFor(() => PlayerFixture.ReadLog("Log/all").Contains("收到心跳监控回包"), 3000));
        }

        [Fact]
        public void ServiceCommands_RunAndEachIsAnswered()
        {
            // Command 1002 carries a channel id. The reply code is 0 and the config's ChanelId
            // becomes 9004.
            f.Send(1002, "<ChanelId>9004</ChanelId>");
            Assert.Equal("0", Body(f.Receive(1002, 3000), "ReturnCode"));
            Assert.Equal(9004, AppConfig.Instace().ChanelId);

            // Command 1005 starts a floating message with the given time, speed, height, font,
            // colours and text. MessageOvered is false after it and true after 1008.
            f.Send(1005, "<PlayTime>30</PlayTime><PlaySpeed>normal</PlaySpeed><Height>40</Height><FontSize>20</FontSize>" +
                "<FontName>DejaVu Sans</FontName><FontColor>FFFFFF</FontColor><BgColor>0000FF</BgColor><ContentText>Hi</ContentText>");
            Assert.NotNull(f.Receive(1005, 3000));
            Assert.False(f.Ui(() => ((UI.PlayerPanelEx)PlayerFixture.Field(f.Form, "MainPlayerPanelEx")).MessageOvered));
            f.Send(1008, "");
            Assert.NotNull(f.Receive(1008, 3000));
            Assert.True(f.Ui(() => ((UI.PlayerPanelEx)PlayerFixture.Field(f.Form, "MainPlayerPanelEx")).MessageOvered));

            // Command 1006 plays programme 9201 for 30 s in mode Type 2, and 1007 returns to Type
            // 1.
            f.Send(1006, "<PlayTime>30</PlayTime><ProjectId>9201</ProjectId>");
            Assert.NotNull(f.Receive(1006, 3000));
            Assert.Equal(2, f.Current.Type);
            Assert.Contains(@"itm-9201\p1.html", f.Url);
            f.Send(1007, "");
            Assert.NotNull(f.Receive(1007, 3000));
            Assert.Equal(1, f.Current.Type);

            // After 1004 the default page is shown, and after 1003 the schedule reaches 9202's
            // first page again.
            f.Send(1004, "");
            Assert.NotNull(f.Receive(1004, 3000));
            Assert.EndsWith("default.1024x768.html", f.Url);
            f.Send(1003, "");
            Assert.NotNull(f.Receive(1003, 3000));
            Assert.True(PlayerFixture.WaitFor(() => f.Playing == "9202/92021", 5000));
        }

        [Fact]
        public void WithoutASettingsFile_ThePipeIsStillNamedAfterTheStartupFolder()
        {
            // The settings file is moved aside and put back in finally, so other tests keep it.
            string cfg = Path.Combine(Application.StartupPath, "AppConfig.xml"), aside = cfg + ".aside";
            bool had = File.Exists(cfg);
            if (had) File.Move(cfg, aside);
            try
            {
                // The name is "PlayerPipe" plus the last segment of the startup folder. A folder
                // ending in bin/Debug, for example, gives PlayerPipeDebug.
                Assert.Equal("PlayerPipe" + Path.GetFileName(Application.StartupPath), new AppConfig().SimplePipeName);
            }
            finally
            {
                if (had) File.Move(aside, cfg);
            }
        }

        [Fact]
        public void Pipe_CommandSentBeforeListening_IsRead()
        {
            // A pipe name of its own, apart from the form's pipe.
            string name = @"\\.\pipe\PlayerPipeEarly\";
            ClassPipe pipe = new ClassPipe(name);
            // The command is sent before Listened is set. The reply shows it was still read once
            // listening started.
            f.Send(1008, "", name);
            pipe.Listened = true;
            Assert.NotNull(f.Receive(1008, 3000));
        }

        [Fact]
        public void Pipe_StopListeningWithNoClient_ReturnsAndListensAgain()
        {
            // Switching listening off with no client connected must return within 3 s. Task.Run
            // lets the wait time out instead of hanging the test.
            Assert.True(Task.Run(() => GlobeInstances.PipeInstance().Listened = false).Wait(3000));
            // Listening is resumed, and an answered 1008 proves the pipe serves again.
            GlobeInstances.PipeInstance().Listened = true;
            f.Send(1008, "");
            Assert.NotNull(f.Receive(1008, 3000));
        }
    }
}

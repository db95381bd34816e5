/*
 * Tests two dialogs reached from MainForm's menus, the play-settings FrmInsertProject and the
 * programme-info FrmShowProject. It also tests the update button, which starts AutoUpdate.exe from
 * the folder above the startup folder. The dialogs are built and driven on the UI thread through
 * f.Ui, their private controls are read with PlayerFixture.Field, and the save handler is invoked
 * by reflection. The settings test restores and saves the values it changed, so later tests on the
 * shared fixture see the originals.
 */
using System;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Player.Common;
using Player.Player;
using Xunit;

namespace Player.Tests
{
    [Collection("Player")]
    public class MenuTests
    {
        private readonly PlayerFixture f;
        public MenuTests(PlayerFixture fixture) { f = fixture; }

        [Fact]
        public void PlaySettings_ShowAndSaveTheConfig_ProgrammeInfoShowsItsData()
        {
            // AppConfig.Instace() returns the shared settings object. ADTime and MessageType are
            // kept so they can be restored once the save has been checked.
            AppConfig cfg = AppConfig.Instace();
            int adTime = cfg.ADTime, messageType = cfg.MessageType;
            string shown = f.Ui(() =>
            {
                using (FrmInsertProject frm = new FrmInsertProject())
                {
                    // The dialog's initial values are captured before the edits. The ADTime box
                    // must show the config value, and rbWebBrowserType2 must be checked exactly
                    // when WebBrowserType is 2.
                    string text = ((NumericUpDown)PlayerFixture.Field(frm, "nudADTime")).Value + ";" + ((RadioButton)PlayerFixture.Field(frm, "rbWebBrowserType2")).Checked;
                    ((NumericUpDown)PlayerFixture.Field(frm, "nudADTime")).Value = 7;
                    ((RadioButton)PlayerFixture.Field(frm, "rbMessageType2")).Checked = true;
                    // The save handler is invoked directly with null sender and arguments, as a
                    // click would call it.
                    typeof(FrmInsertProject).GetMethod("butSave_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, new object[] { null, null });
                    return text;
                }
            });
            Assert.Equal(adTime + ";" + (cfg.WebBrowserType == 2), shown);
            XmlDocument doc = new XmlDocument();
            // Loading the file at CfgFileName checks that the save reached disk, not just the
            // object in memory.
            doc.Load(cfg.CfgFileName);
            Assert.Equal("7", doc.SelectSingleNode("/AppConfig/ADTime").InnerText);
            Assert.Equal("2", doc.SelectSingleNode("/AppConfig/MessageType").InnerText);
            cfg.ADTime = adTime;
            cfg.MessageType = messageType;
            // Saving again writes the restored values back to the file for later tests.
            cfg.SaveCfg();

            string dir = Path.Combine(Path.GetTempPath(), "player-tests-open");
            // Programme 508 has play time 9 and two pages of 4 s and 5 s, in the same temp folder
            // the local-list test uses.
            Handlers.Itm(dir, 508, 9, 4, 5);
            ProjectPropertyInfo p = GlobeInstances.LocalXmlDealInstance().LoadItm(Path.Combine(dir, "itm-508/itm-508.xml"));
            string[] info = f.Ui(() =>
            {
                using (FrmShowProject frm = new FrmShowProject(p))
                    return new[] { ((Control)PlayerFixture.Field(frm, "labelInfo")).Text }
                        .Concat(((ListView)PlayerFixture.Field(frm, "lvPages")).Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + "/" + i.SubItems[2].Text)).ToArray();
            });
            Assert.Contains("节目ID：508", info[0]);
            Assert.Contains("时间戳：2026-02-03 04:05:06", info[0]);
            Assert.Equal(new[] { "p1_800x600.html/4", "p2_800x600.html/5" }, info.Skip(1).ToArray());
        }

        [Fact]
        public void Update_StartsTheUpdaterBesideTheInstall_WhenPresent()
        {
            // The updater path is AutoUpdate.exe in the parent of the startup folder. It and the
            // mark file are deleted so the first click runs with no updater present.
            string updater = Path.GetFullPath(Path.Combine(Application.StartupPath, "../AutoUpdate.exe"));
            string mark = Path.Combine(Path.GetTempPath(), "player-tests-updated");
            File.Delete(updater);
            File.Delete(mark);
            // With no updater present the click must simply return.
            Handlers.Click(f, "butUpdate_Click");
            // CSharpCodeProvider compiles a small executable at the updater path whose Main writes
            // "run" to the mark file, so a launch becomes visible.
            CompilerParameters cp = new CompilerParameters { GenerateExecutable = true, OutputAssembly = updater };
            string src = "class U { static void Main() { System.IO.File.WriteAllText(@\"" + mark + "\", \"run\"); } }";
            try
            {
                Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(cp, src).Errors);
                // No mark yet shows that neither compiling nor the first click ran the program.
                Assert.False(File.Exists(mark));
                Handlers.Click(f, "butUpdate_Click");
                // The second click must launch it, and the mark can appear late because the
                // process starts asynchronously.
                Assert.True(PlayerFixture.WaitFor(() => File.Exists(mark), 10000));
            }
            finally
            {
                // The updater is removed even when an assertion fails, so it is not left beside
                // the install.
                File.Delete(updater);
            }
        }
    }
}

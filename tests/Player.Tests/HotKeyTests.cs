/*
 * Tests of the Player's hotkeys and of its hotkey dialog, both using the main form that
 * PlayerFixture shares across the "Player" collection. A key press is simulated by passing a
 * WM_HOTKEY message (0x0312), with the hotkey id as wParam, to the form's private WndProc. The
 * test then checks the form's state or the message the Player sends to the service. The dialog
 * test edits the seventh hotkey, saves it, and reloads it from the file through a new HotKeySet.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Player.Common;
using Player.Player;
using Xunit;

namespace Player.Tests
{
    [Collection("Player")]
    public class HotKeyTests
    {
        private readonly PlayerFixture f;
        public HotKeyTests(PlayerFixture fixture) { f = fixture; }

        private void Press(int id)
        {
            MethodInfo wndProc = typeof(MainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            // WndProc is protected, so it is reached by reflection; the call runs on the form's UI
            // thread through f.Ui.
            f.Ui(() => wndProc.Invoke(f.Form, new object[] { Message.Create(f.Form.Handle, 0x0312, (IntPtr)id, IntPtr.Zero) }));
        }

        private bool LeftPanelShown { get { return f.Ui(() => ((Control)PlayerFixture.Field(f.Form, "PanelLeft")).Visible); } }

        [Fact]
        public void HotKeys_RunTheirCommands()
        {
            // Hotkey 7 toggles TopMost and the "√ " mark on the menu item, so a second press
            // restores both.
            Press(7);
            Assert.True(f.Ui(() => f.Form.TopMost));
            Assert.Equal("√ 窗口置顶(&T)", f.Ui(() => ((ToolStripItem)PlayerFixture.Field(f.Form, "butTopScreen")).Text));
            Press(7);
            Assert.False(f.Ui(() => f.Form.TopMost));
            Assert.Equal("窗口置顶(&T)", f.Ui(() => ((ToolStripItem)PlayerFixture.Field(f.Form, "butTopScreen")).Text));
            // Hotkey 6 shows the left panel and hotkey 5 hides it.
            Press(6);
            Assert.True(LeftPanelShown);
            Press(5);
            Assert.False(LeftPanelShown);
            // Hotkey 12 sends the service a 1009 message with MsgType 1; Receive waits up to 3 s
            // for it.
            Press(12);
            XmlDocument cmd = f.Receive(1009, 3000);
            Assert.Equal("1", cmd.SelectSingleNode("//Body/MsgType").InnerText);
            // After this import the current item has Type 3, and hotkey 11 must change it to 1.
            Handlers.Import(f, 507);
            Assert.Equal(3, f.Current.Type);
            Press(11);
            Assert.Equal(1, f.Current.Type);
        }

        private static object Member(object o, string name, params object[] args)
        {
            // Runs a private method with this name if one exists, otherwise returns the private
            // field with that name, so handlers and controls are reached the same way.
            MethodInfo m = o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
            return m != null ? m.Invoke(o, args) : PlayerFixture.Field(o, name);
        }

        /// <summary>Opens the dialog, selects the "窗口置顶" row (cmd 7), runs the action on it, saves.</summary>
        private string[] EditCmd7(Action<FrmHotKeySet> action)
        {
            // The dialog is built, used and disposed on the UI thread.
            return f.Ui(() =>
            {
                using (FrmHotKeySet frm = new FrmHotKeySet())
                {
                    frm.Show();
                    ((ListView)Member(frm, "lvHotKey")).Items[6].Selected = true;
                    HotKey before = GlobeInstances.HotKeySetInstance().HotKeyList[6];
                    string keyBefore = before.strKey;
                    action(frm);
                    // Read from the shared HotKey object before saving; the first assert shows a
                    // key press does not change it until Save.
                    string unsaved = before.strKey;
                    Member(frm, "butSave_Click", null, EventArgs.Empty);
                    return new[] { keyBefore, unsaved, ((Control)Member(frm, "tbKey")).Text };
                }
            });
        }

        [Fact]
        public void HotKeyDialog_TakesThePressedKeys_SavesThemToTheFile_AndResetsToTheDefault()
        {
            // Keys.T is 84, so the saved entry keeps the modifiers, the key code and the key name
            // apart, while the text box shows them joined.
            string[] r = EditCmd7(frm => Member(frm, "tbKey_KeyDown", null, new KeyEventArgs(Keys.Control | Keys.Alt | Keys.T)));
            Assert.Equal(r[0], r[1]);
            Assert.Equal("Ctrl+Alt+T", r[2]);
            HotKey saved = new HotKeySet().HotKeyList[6];
            Assert.Equal(new[] { "Ctrl+Alt", "84", "T" }, new[] { saved.strCombokey, saved.strKey, saved.strKeyValue });

            // After Default and Save, the reloaded entry has no modifiers and no key.
            EditCmd7(frm => Member(frm, "butDefault_Click", null, EventArgs.Empty));
            saved = new HotKeySet().HotKeyList[6];
            Assert.Equal(new[] { "", "" }, new[] { saved.strCombokey, saved.strKey });
        }
    }
}

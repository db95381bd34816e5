/*
 * Lets the user rebind the hot keys in a modal dialog that edits copies, not the shared entries.
 * The constructor copies each entry of HotKeySet.HotKeyList into EditList and adds one list row at
 * the same index. Key presses in the read-only box, Clear and Default change the selected copy,
 * and RefreshItem redraws its row. Save copies every entry back by index, writes the file and
 * returns OK. ShowFrmHotKeySet then re-registers the keys on the form that was active when the
 * dialog opened.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Player.Common;

namespace Player.Player
{
    /// <summary>
    /// 快捷键设置：修改 HotKeySet.HotKeyList 的组合键和按键，保存到 HotKeySet.xml
    /// </summary>
    public class FrmHotKeySet : Office2007Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView lvHotKey;
        private DevComponents.DotNetBar.LabelX labelX1;
        private DevComponents.DotNetBar.Controls.TextBoxX tbKey;
        private DevComponents.DotNetBar.ButtonX butClear;
        private DevComponents.DotNetBar.ButtonX butDefault;
        private DevComponents.DotNetBar.ButtonX butSave;
        //编辑中的副本，保存时写回 HotKeyList
        private List<HotKey> EditList = new List<HotKey>();

        public FrmHotKeySet()
        {
            InitializeComponent();
            foreach (HotKey item in GlobeInstances.HotKeySetInstance().HotKeyList)
            {
                // Because these are copies, closing without Save leaves HotKeyList untouched. The
                // row is added blank first because RefreshItem writes into an existing row at the
                // same index.
                EditList.Add(CopyHotKey(item, new HotKey()));
                lvHotKey.Items.Add(new ListViewItem(new string[] { "", "", "" }));
                RefreshItem(EditList.Count - 1);
            }
        }

        /// <summary>
        /// 显示快捷键设置；保存后在主窗体上重新注册热键
        /// </summary>
        public static void ShowFrmHotKeySet(bool isTopMost)
        {
            // ActiveForm is taken before the dialog opens, so it is the calling form and not this
            // dialog. If no form of the application is active it is null, and the keys are then
            // saved but not re-registered.
            Form owner = Form.ActiveForm;
            FrmHotKeySet frm = new FrmHotKeySet();
            frm.TopMost = isTopMost;
            if (frm.ShowDialog() == DialogResult.OK && owner != null)
            {
                // This runs only after an OK result; Cancel or closing the window leaves the
                // registrations as they were.
                GlobeInstances.HotKeySetInstance().UHotKey(owner.Handle);
                GlobeInstances.HotKeySetInstance().RHotKey(owner.Handle);
            }
            frm.Dispose();
        }

        private static HotKey CopyHotKey(HotKey src, HotKey dst)
        {
            dst.strCmd = src.strCmd;
            dst.strCombokey = src.strCombokey;
            dst.strKey = src.strKey;
            dst.strDescribe = src.strDescribe;
            dst.strKeyValue = src.strKeyValue;
            return dst;
        }

        private void RefreshItem(int index)
        {
            HotKey item = EditList[index];
            ListViewItem lvi = lvHotKey.Items[index];
            lvi.SubItems[0].Text = item.strDescribe;
            lvi.SubItems[1].Text = item.strCombokey;
            lvi.SubItems[2].Text = item.strKeyValue;
            // The box shows the binding as, e.g., "Ctrl+Alt+F5", or just "F5" when there is no
            // combination key.
            if (index == SelectedIndex)
                tbKey.Text = string.IsNullOrEmpty(item.strCombokey) ? item.strKeyValue : item.strCombokey + "+" + item.strKeyValue;
        }

        private int SelectedIndex
        {
            // Returns -1 when nothing is selected; with MultiSelect off there is at most one
            // selected index.
            get { return lvHotKey.SelectedIndices.Count > 0 ? lvHotKey.SelectedIndices[0] : -1; }
        }

        private void lvHotKey_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = SelectedIndex;
            // SelectedIndexChanged also fires when the selection is cleared, which gives -1 and
            // must not be used as an index.
            if (index >= 0)
                RefreshItem(index);
        }

        private void tbKey_KeyDown(object sender, KeyEventArgs e)
        {
            // Setting both flags stops the key from being typed or processed further, so each
            // press is only recorded as a binding.
            e.SuppressKeyPress = true;
            e.Handled = true;
            int index = SelectedIndex;
            // 按下的组合键：Ctrl、Alt、Shift 按 HotKeySet 认可的写法组合，如 "Ctrl+Alt"
            if (index < 0 || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.Menu)
                return;
            // A modifier pressed alone returned early above, so the binding comes from the first
            // other key, taken with the modifiers held at that moment. Example: holding Ctrl and
            // Shift and pressing F5 gives strCombokey "Ctrl+Shift", strKey "116" and strKeyValue
            // "F5".
            List<string> mods = new List<string>();
            if (e.Control) mods.Add("Ctrl");
            if (e.Alt) mods.Add("Alt");
            if (e.Shift) mods.Add("Shift");
            EditList[index].strCombokey = string.Join("+", mods.ToArray());
            // strKey keeps the numeric Keys value, and strKeyValue keeps its name for display.
            EditList[index].strKey = ((int)e.KeyCode).ToString();
            EditList[index].strKeyValue = e.KeyCode.ToString();
            RefreshItem(index);
        }

        private void butClear_Click(object sender, EventArgs e)
        {
            int index = SelectedIndex;
            if (index < 0)
                return;
            // Emptying all three fields leaves the command with no key, and its row shows blank
            // key columns.
            EditList[index].strCombokey = string.Empty;
            EditList[index].strKey = string.Empty;
            EditList[index].strKeyValue = string.Empty;
            RefreshItem(index);
        }

        private void butDefault_Click(object sender, EventArgs e)
        {
            int index = SelectedIndex;
            if (index < 0)
                return;
            // The default is matched by strCmd, not by index. If no default has the same command,
            // the entry stays as it was.
            foreach (HotKey item in GlobeInstances.HotKeySetInstance().HotKeyDefultList)
            {
                if (item.strCmd == EditList[index].strCmd)
                    CopyHotKey(item, EditList[index]);
            }
            RefreshItem(index);
        }

        private void butSave_Click(object sender, EventArgs e)
        {
            HotKeySet hotKeySet = GlobeInstances.HotKeySetInstance();
            for (int i = 0; i < EditList.Count; i++)
            {
                // The copy goes by index into the existing shared objects, so EditList must still
                // be in HotKeyList's order and the same length.
                CopyHotKey(EditList[i], hotKeySet.HotKeyList[i]);
            }
            hotKeySet.SaveHotKey();
            // Setting DialogResult closes the modal dialog and lets ShowFrmHotKeySet re-register
            // the keys.
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lvHotKey = new System.Windows.Forms.ListView();
            this.labelX1 = new DevComponents.DotNetBar.LabelX();
            this.tbKey = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.butClear = new DevComponents.DotNetBar.ButtonX();
            this.butDefault = new DevComponents.DotNetBar.ButtonX();
            this.butSave = new DevComponents.DotNetBar.ButtonX();
            this.SuspendLayout();
            // 
            // lvHotKey
            // 
            this.lvHotKey.Columns.Add("功能", 120);
            this.lvHotKey.Columns.Add("组合键", 100);
            this.lvHotKey.Columns.Add("按键", 100);
            this.lvHotKey.FullRowSelect = true;
            this.lvHotKey.HideSelection = false;
            this.lvHotKey.Location = new System.Drawing.Point(8, 8);
            this.lvHotKey.MultiSelect = false;
            this.lvHotKey.Name = "lvHotKey";
            this.lvHotKey.Size = new System.Drawing.Size(340, 250);
            this.lvHotKey.TabIndex = 0;
            this.lvHotKey.View = System.Windows.Forms.View.Details;
            this.lvHotKey.SelectedIndexChanged += new System.EventHandler(this.lvHotKey_SelectedIndexChanged);
            // 
            // labelX1
            // 
            this.labelX1.Location = new System.Drawing.Point(8, 266);
            this.labelX1.Name = "labelX1";
            this.labelX1.Size = new System.Drawing.Size(160, 23);
            this.labelX1.TabIndex = 1;
            this.labelX1.Text = "选中一项后在右框按下新键";
            // 
            // tbKey
            // 
            this.tbKey.Border.Class = "TextBoxBorder";
            this.tbKey.Location = new System.Drawing.Point(172, 266);
            this.tbKey.Name = "tbKey";
            this.tbKey.ReadOnly = true;
            this.tbKey.Size = new System.Drawing.Size(176, 21);
            this.tbKey.TabIndex = 2;
            this.tbKey.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbKey_KeyDown);
            // 
            // butClear
            // 
            this.butClear.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.butClear.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.butClear.Location = new System.Drawing.Point(178, 296);
            this.butClear.Name = "butClear";
            this.butClear.Size = new System.Drawing.Size(50, 23);
            this.butClear.TabIndex = 3;
            this.butClear.Text = "清除";
            this.butClear.Click += new System.EventHandler(this.butClear_Click);
            // 
            // butDefault
            // 
            this.butDefault.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.butDefault.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.butDefault.Location = new System.Drawing.Point(238, 296);
            this.butDefault.Name = "butDefault";
            this.butDefault.Size = new System.Drawing.Size(50, 23);
            this.butDefault.TabIndex = 4;
            this.butDefault.Text = "默认";
            this.butDefault.Click += new System.EventHandler(this.butDefault_Click);
            // 
            // butSave
            // 
            this.butSave.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.butSave.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.butSave.Location = new System.Drawing.Point(298, 296);
            this.butSave.Name = "butSave";
            this.butSave.Size = new System.Drawing.Size(50, 23);
            this.butSave.TabIndex = 5;
            this.butSave.Text = "保存";
            this.butSave.Click += new System.EventHandler(this.butSave_Click);
            // 
            // FrmHotKeySet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(356, 328);
            this.Controls.Add(this.butSave);
            this.Controls.Add(this.butDefault);
            this.Controls.Add(this.butClear);
            this.Controls.Add(this.tbKey);
            this.Controls.Add(this.labelX1);
            this.Controls.Add(this.lvHotKey);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmHotKeySet";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "快捷键设置";
            this.ResumeLayout(false);
        }
    }
}

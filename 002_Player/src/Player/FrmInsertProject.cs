/*
 * Edits the playback settings of the shared AppConfig instance in a modal dialog. The settings are
 * the window set string, two page durations in seconds, and two choices stored as 1 or 2. The
 * constructor loads the current values into the controls. Save writes every field back and then
 * saves the configuration once.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Player.Common;

namespace Player.Player
{
    /// <summary>
    /// 播放设置：编辑 AppConfig 的播放参数并保存到 AppConfig.xml
    /// </summary>
    public class FrmInsertProject : Office2007Form
    {
        private System.ComponentModel.IContainer components = null;
        private DevComponents.DotNetBar.LabelX labelX1;
        private DevComponents.DotNetBar.Controls.TextBoxX tbShowSet;
        private DevComponents.DotNetBar.LabelX labelX2;
        private System.Windows.Forms.NumericUpDown nudADTime;
        private DevComponents.DotNetBar.LabelX labelX3;
        private System.Windows.Forms.NumericUpDown nudADTime1;
        private DevComponents.DotNetBar.LabelX labelX4;
        private System.Windows.Forms.Panel panelMessageType;
        private System.Windows.Forms.RadioButton rbMessageType1;
        private System.Windows.Forms.RadioButton rbMessageType2;
        private DevComponents.DotNetBar.LabelX labelX5;
        private System.Windows.Forms.Panel panelWebBrowserType;
        private System.Windows.Forms.RadioButton rbWebBrowserType1;
        private System.Windows.Forms.RadioButton rbWebBrowserType2;
        private DevComponents.DotNetBar.ButtonX butSave;

        public FrmInsertProject()
        {
            InitializeComponent();
            AppConfig cfg = AppConfig.Instace();
            tbShowSet.Text = cfg.ShowSet;
            // Negative configured values are clamped to 0 because the controls' Minimum is 0, and
            // NumericUpDown rejects a Value below its Minimum.
            nudADTime.Value = Math.Max(0, cfg.ADTime);
            nudADTime1.Value = Math.Max(0, cfg.ADTime1);
            // Any value other than 2 selects the first option, so an unset or unknown value is
            // saved back as 1.
            rbMessageType1.Checked = cfg.MessageType != 2;
            rbMessageType2.Checked = cfg.MessageType == 2;
            rbWebBrowserType1.Checked = cfg.WebBrowserType != 2;
            rbWebBrowserType2.Checked = cfg.WebBrowserType == 2;
        }

        /// <summary>
        /// 显示播放设置
        /// </summary>
        public static void ShowFrmInsertProject(bool isTopMost)
        {
            FrmInsertProject frm = new FrmInsertProject();
            frm.TopMost = isTopMost;
            frm.ShowDialog();
            frm.Dispose();
        }

        private void butSave_Click(object sender, EventArgs e)
        {
            // 消息类型和浏览器类型在下次启动时生效
            AppConfig cfg = AppConfig.Instace();
            // ShowSet is stored exactly as typed. If it is left empty, ToolFuns.SetScreenPosition
            // can fill it with a whole screen's bounds when the player is not on the primary
            // screen.
            cfg.ShowSet = tbShowSet.Text;
            // The cast loses nothing: the controls show no decimals and stay between 0 and 86400.
            cfg.ADTime = (int)nudADTime.Value;
            cfg.ADTime1 = (int)nudADTime1.Value;
            cfg.MessageType = rbMessageType2.Checked ? 2 : 1;
            cfg.WebBrowserType = rbWebBrowserType2.Checked ? 2 : 1;
            // Saving comes after all fields are assigned, so the file gets the whole edited set at
            // once.
            cfg.SaveCfg();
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
            this.labelX1 = new DevComponents.DotNetBar.LabelX();
            this.tbShowSet = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.labelX2 = new DevComponents.DotNetBar.LabelX();
            this.nudADTime = new System.Windows.Forms.NumericUpDown();
            this.labelX3 = new DevComponents.DotNetBar.LabelX();
            this.nudADTime1 = new System.Windows.Forms.NumericUpDown();
            this.labelX4 = new DevComponents.DotNetBar.LabelX();
            this.panelMessageType = new System.Windows.Forms.Panel();
            this.rbMessageType1 = new System.Windows.Forms.RadioButton();
            this.rbMessageType2 = new System.Windows.Forms.RadioButton();
            this.labelX5 = new DevComponents.DotNetBar.LabelX();
            this.panelWebBrowserType = new System.Windows.Forms.Panel();
            this.rbWebBrowserType1 = new System.Windows.Forms.RadioButton();
            this.rbWebBrowserType2 = new System.Windows.Forms.RadioButton();
            this.butSave = new DevComponents.DotNetBar.ButtonX();
            this.SuspendLayout();
            // 
            // labelX1
            // 
            this.labelX1.Location = new System.Drawing.Point(8, 10);
            this.labelX1.Name = "labelX1";
            this.labelX1.Size = new System.Drawing.Size(120, 23);
            this.labelX1.TabIndex = 0;
            this.labelX1.Text = "窗口(标志;x,y;宽;高)";
            // 
            // tbShowSet
            // 
            this.tbShowSet.Border.Class = "TextBoxBorder";
            this.tbShowSet.Location = new System.Drawing.Point(130, 10);
            this.tbShowSet.Name = "tbShowSet";
            this.tbShowSet.Size = new System.Drawing.Size(160, 21);
            this.tbShowSet.TabIndex = 1;
            // 
            // labelX2
            // 
            this.labelX2.Location = new System.Drawing.Point(8, 40);
            this.labelX2.Name = "labelX2";
            this.labelX2.Size = new System.Drawing.Size(120, 23);
            this.labelX2.TabIndex = 2;
            this.labelX2.Text = "欢迎页时长(秒)";
            // 
            // nudADTime
            // 
            this.nudADTime.Location = new System.Drawing.Point(130, 40);
            this.nudADTime.Maximum = new decimal(new int[] { 86400, 0, 0, 0 });
            this.nudADTime.Name = "nudADTime";
            this.nudADTime.Size = new System.Drawing.Size(160, 21);
            this.nudADTime.TabIndex = 3;
            // 
            // labelX3
            // 
            this.labelX3.Location = new System.Drawing.Point(8, 70);
            this.labelX3.Name = "labelX3";
            this.labelX3.Size = new System.Drawing.Size(120, 23);
            this.labelX3.TabIndex = 4;
            this.labelX3.Text = "默认页时长(秒)";
            // 
            // nudADTime1
            // 
            this.nudADTime1.Location = new System.Drawing.Point(130, 70);
            this.nudADTime1.Maximum = new decimal(new int[] { 86400, 0, 0, 0 });
            this.nudADTime1.Name = "nudADTime1";
            this.nudADTime1.Size = new System.Drawing.Size(160, 21);
            this.nudADTime1.TabIndex = 5;
            // 
            // labelX4
            // 
            this.labelX4.Location = new System.Drawing.Point(8, 100);
            this.labelX4.Name = "labelX4";
            this.labelX4.Size = new System.Drawing.Size(120, 23);
            this.labelX4.TabIndex = 6;
            this.labelX4.Text = "消息显示方式";
            // 
            // panelMessageType
            // 
            this.rbMessageType1.Location = new System.Drawing.Point(0, 0);
            this.rbMessageType1.Size = new System.Drawing.Size(70, 22);
            this.rbMessageType1.Text = "停靠";
            this.rbMessageType2.Location = new System.Drawing.Point(80, 0);
            this.rbMessageType2.Size = new System.Drawing.Size(70, 22);
            this.rbMessageType2.Text = "浮动";
            this.panelMessageType.Controls.Add(this.rbMessageType1);
            this.panelMessageType.Controls.Add(this.rbMessageType2);
            this.panelMessageType.Location = new System.Drawing.Point(130, 100);
            this.panelMessageType.Name = "panelMessageType";
            this.panelMessageType.Size = new System.Drawing.Size(160, 22);
            this.panelMessageType.TabIndex = 7;
            // 
            // labelX5
            // 
            this.labelX5.Location = new System.Drawing.Point(8, 130);
            this.labelX5.Name = "labelX5";
            this.labelX5.Size = new System.Drawing.Size(120, 23);
            this.labelX5.TabIndex = 8;
            this.labelX5.Text = "浏览器类型";
            // 
            // panelWebBrowserType
            // 
            this.rbWebBrowserType1.Location = new System.Drawing.Point(0, 0);
            this.rbWebBrowserType1.Size = new System.Drawing.Size(70, 22);
            this.rbWebBrowserType1.Text = "IE";
            this.rbWebBrowserType2.Location = new System.Drawing.Point(80, 0);
            this.rbWebBrowserType2.Size = new System.Drawing.Size(70, 22);
            this.rbWebBrowserType2.Text = "GECKO";
            this.panelWebBrowserType.Controls.Add(this.rbWebBrowserType1);
            this.panelWebBrowserType.Controls.Add(this.rbWebBrowserType2);
            this.panelWebBrowserType.Location = new System.Drawing.Point(130, 130);
            this.panelWebBrowserType.Name = "panelWebBrowserType";
            this.panelWebBrowserType.Size = new System.Drawing.Size(160, 22);
            this.panelWebBrowserType.TabIndex = 9;
            // 
            // butSave
            // 
            this.butSave.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.butSave.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.butSave.Location = new System.Drawing.Point(240, 162);
            this.butSave.Name = "butSave";
            this.butSave.Size = new System.Drawing.Size(50, 23);
            this.butSave.TabIndex = 10;
            this.butSave.Text = "保存";
            this.butSave.Click += new System.EventHandler(this.butSave_Click);
            // 
            // FrmInsertProject
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(298, 194);
            this.Controls.Add(this.butSave);
            this.Controls.Add(this.panelWebBrowserType);
            this.Controls.Add(this.labelX5);
            this.Controls.Add(this.panelMessageType);
            this.Controls.Add(this.labelX4);
            this.Controls.Add(this.nudADTime1);
            this.Controls.Add(this.labelX3);
            this.Controls.Add(this.nudADTime);
            this.Controls.Add(this.labelX2);
            this.Controls.Add(this.tbShowSet);
            this.Controls.Add(this.labelX1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmInsertProject";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "播放设置";
            this.ResumeLayout(false);
        }
    }
}

/*
 * Shows a modal dialog with the program name and the running version. ShowAbout builds it, shows
 * it and disposes it in one call.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Player.Player
{
    /// <summary>
    /// 关于：程序名称和版本
    /// </summary>
    public class About : Office2007Form
    {
        private System.ComponentModel.IContainer components = null;
        private DevComponents.DotNetBar.LabelX labelX1;
        private DevComponents.DotNetBar.ButtonX butOK;

        public About()
        {
            InitializeComponent();
            // The version is read from the running assembly's version information, so the label
            // follows each build without edits here.
            labelX1.Text = string.Format("WinPlayer\r\n版本：{0}", Application.ProductVersion);
        }

        /// <summary>
        /// 显示关于
        /// </summary>
        public static void ShowAbout(bool isTopMost)
        {
            About frm = new About();
            frm.TopMost = isTopMost;
            frm.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is freed here;
            // the OK button closes it through its DialogResult.
            frm.Dispose();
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
            this.butOK = new DevComponents.DotNetBar.ButtonX();
            this.SuspendLayout();
            // 
            // labelX1
            // 
            this.labelX1.Location = new System.Drawing.Point(12, 10);
            this.labelX1.Name = "labelX1";
            this.labelX1.Size = new System.Drawing.Size(220, 40);
            this.labelX1.TabIndex = 0;
            this.labelX1.TextAlignment = System.Drawing.StringAlignment.Center;
            // 
            // butOK
            // 
            this.butOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.butOK.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(97, 56);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(50, 23);
            this.butOK.TabIndex = 1;
            this.butOK.Text = "确认";
            // 
            // About
            // 
            this.AcceptButton = this.butOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(244, 88);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.labelX1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "关于WinPlayer";
            this.ResumeLayout(false);
        }
    }
}

/*
 * Shows a read-only summary of one programme in a modal dialog: a text block of its properties and
 * one list row per scene with id, file and seconds. All content is filled once in the constructor
 * from the ProjectPropertyInfo passed in, and nothing is written back.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Player.Common;

namespace Player.Player
{
    /// <summary>
    /// 节目信息：只读显示节目属性及其场景列表
    /// </summary>
    public class FrmShowProject : Office2007Form
    {
        private System.ComponentModel.IContainer components = null;
        private DevComponents.DotNetBar.LabelX labelInfo;
        private System.Windows.Forms.ListView lvPages;
        private DevComponents.DotNetBar.ButtonX butOK;

        public FrmShowProject(ProjectPropertyInfo ppi)
        {
            InitializeComponent();
            string strRes = ppi.DefaultResolution;
            // Extra resolutions are appended in brackets only when the list is not empty, e.g. "A
            // (B, C)"; otherwise only the default is shown.
            if (ppi.ResolutionList.Count > 0)
                strRes += " (" + string.Join(", ", ppi.ResolutionList.ToArray()) + ")";
            labelInfo.Text = string.Format("节目ID：{0}\r\n节目名称：{1}\r\n版本：{2}\r\n时间戳：{3}\r\n播放时长：{4} 秒\r\n分辨率：{5}",
                ppi.ItemId, ppi.ItemName, ppi.Version, ToolFuns.TimeToStringOwn(ppi.Timestamp), ppi.PlayTime, strRes);
            // Rows follow the order of ScreenItemList; an empty list leaves the table empty.
            foreach (ScreenItem item in ppi.ScreenItemList)
            {
                lvPages.Items.Add(new ListViewItem(new string[] { item.Id.ToString(), item.FileName, item.PlayTime.ToString() }));
            }
        }

        /// <summary>
        /// 显示节目信息
        /// </summary>
        public static void ShowFrmShowProject(ProjectPropertyInfo ppi)
        {
            FrmShowProject frm = new FrmShowProject(ppi);
            frm.ShowDialog();
            // Disposed here because a modal form is not disposed when it closes.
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
            this.labelInfo = new DevComponents.DotNetBar.LabelX();
            this.lvPages = new System.Windows.Forms.ListView();
            this.butOK = new DevComponents.DotNetBar.ButtonX();
            this.SuspendLayout();
            // 
            // labelInfo
            // 
            this.labelInfo.Location = new System.Drawing.Point(8, 8);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(400, 100);
            this.labelInfo.TabIndex = 0;
            // 
            // lvPages
            // 
            this.lvPages.Columns.Add("场景ID", 60);
            this.lvPages.Columns.Add("文件", 260);
            this.lvPages.Columns.Add("播放时长(秒)", 76);
            this.lvPages.FullRowSelect = true;
            this.lvPages.Location = new System.Drawing.Point(8, 112);
            this.lvPages.Name = "lvPages";
            this.lvPages.Size = new System.Drawing.Size(400, 150);
            this.lvPages.TabIndex = 1;
            this.lvPages.View = System.Windows.Forms.View.Details;
            // 
            // butOK
            // 
            this.butOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.butOK.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(358, 270);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(50, 23);
            this.butOK.TabIndex = 2;
            this.butOK.Text = "确认";
            // 
            // FrmShowProject
            // 
            this.AcceptButton = this.butOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(416, 300);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.lvPages);
            this.Controls.Add(this.labelInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmShowProject";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "节目信息";
            this.ResumeLayout(false);
        }
    }
}

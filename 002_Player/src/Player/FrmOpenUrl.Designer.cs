namespace Player.Player
{
    partial class FrmOpenUrl
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.labelX1 = new DevComponents.DotNetBar.LabelX();
            this.tbURL = new DevComponents.DotNetBar.Controls.TextBoxX();
            this.butOK = new DevComponents.DotNetBar.ButtonX();
            this.SuspendLayout();
            // 
            // labelX1
            // 
            this.labelX1.Location = new System.Drawing.Point(2, 10);
            this.labelX1.Name = "labelX1";
            this.labelX1.Size = new System.Drawing.Size(53, 23);
            this.labelX1.TabIndex = 0;
            this.labelX1.Text = "URL地址";
            this.labelX1.TextAlignment = System.Drawing.StringAlignment.Center;
            // 
            // tbURL
            // 
            this.tbURL.Border.Class = "TextBoxBorder";
            this.tbURL.Location = new System.Drawing.Point(54, 9);
            this.tbURL.Name = "tbURL";
            this.tbURL.Size = new System.Drawing.Size(260, 21);
            this.tbURL.TabIndex = 1;
            // 
            // butOK
            // 
            this.butOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.butOK.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.butOK.Location = new System.Drawing.Point(319, 9);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(50, 23);
            this.butOK.TabIndex = 2;
            this.butOK.Text = "确认";
            this.butOK.Click += new System.EventHandler(this.butOK_Click);
            // 
            // FrmOpenUrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(376, 40);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.tbURL);
            this.Controls.Add(this.labelX1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmOpenUrl";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "打开URL";
            this.ResumeLayout(false);

        }

        #endregion

        private DevComponents.DotNetBar.LabelX labelX1;
        private DevComponents.DotNetBar.Controls.TextBoxX tbURL;
        private DevComponents.DotNetBar.ButtonX butOK;
    }
}

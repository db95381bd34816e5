/*
 * Shows a small modal dialog that asks for a URL. The static ShowFrmOpenUrl returns true and
 * writes the entered text to strUrl only when the dialog ends with OK.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Player.Player
{
    public partial class FrmOpenUrl : Office2007Form
    {
        private string strtbUrl = string.Empty;
        public FrmOpenUrl()
        {
            InitializeComponent();
        }

        public static bool ShowFrmOpenUrl(ref string strUrl, bool isTopMost)
        {
            using (FrmOpenUrl frmOpenUrl = new FrmOpenUrl())
            {
                frmOpenUrl.TopMost = isTopMost;
                if (frmOpenUrl.ShowDialog() == DialogResult.OK)
                {
                    // When the dialog is cancelled or closed, strUrl keeps the value it had.
                    strUrl = frmOpenUrl.strtbUrl;
                    return true;
                }
                return false;
            }
        }

        private void butOK_Click(object sender, EventArgs e)
        {
            // Empty text leaves the dialog open; setting DialogResult otherwise closes the modal
            // dialog.
            if (!string.IsNullOrEmpty(tbURL.Text))
            {
                strtbUrl = tbURL.Text;
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}

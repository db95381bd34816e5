// Stands in for the GeckoFX renderer (Skybound.Gecko with xulrunner), which does not run here.
// The browser control renders no page: it keeps the address it was sent to and paints it, so a
// screenshot shows which page is playing.
using System.Drawing;
using System.Windows.Forms;

namespace Skybound.Gecko
{
    public static class Xpcom
    {
        /// <summary>
        /// Starts XPCOM from the xulrunner folder; nothing to start in the stand-in.
        /// </summary>
        public static void Initialize(string binDirectory)
        {
        }
    }

    public class GeckoWebBrowser : Control
    {
        public GeckoWebBrowser()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;
        }

        /// <summary>
        /// The address last given to Navigate.
        /// </summary>
        public string Url { get; private set; }

        public void Navigate(string url)
        {
            Url = url;
            Text = url;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}

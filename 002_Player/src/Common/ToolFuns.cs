using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Player.HelpTools;

namespace Player.Common
{
    /// <summary>
    /// The Player's own part of ToolFuns; the XML, time, MD5, process and screen-code helpers are
    /// in the shared XmlFuns.cs and CommonTools.cs.
    /// </summary>
    public partial class ToolFuns
    {
        /// <summary>
        /// Puts Player1 and Player2 on their own screens (Player plays on screen 0, Player1 on 1,
        /// Player2 on 2): when no ShowSet is configured, it becomes that screen's rectangle, which
        /// MainForm_Load places the form on and, being a whole screen, shows full screen. The
        /// Player on the primary screen needs nothing.
        /// </summary>
        public static void SetScreenPosition()
        {
            Screen screen = Screen.AllScreens[PlayerScreenIndex()];
            if (!string.IsNullOrEmpty(AppConfig.Instace().ShowSet) || screen.Primary)
                return;
            Rectangle rect = screen.Bounds;
            AppConfig.Instace().ShowSet = string.Format("1;{0},{1};{2};{3}", rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// 解压节目包(.dsis)到目录
        /// </summary>
        public static void UnZipFile(string zipFile, string destDir)
        {
            ZipTools.UnZip(zipFile, destDir);
        }

        /// <summary>
        /// 复制目录，已有文件被覆盖
        /// </summary>
        public static void CopyFolder(string srcDir, string destDir)
        {
            if (!Directory.Exists(destDir))
                Directory.CreateDirectory(destDir);
            foreach (string file in Directory.GetFiles(srcDir))
                File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(srcDir))
                CopyFolder(dir, Path.Combine(destDir, Path.GetFileName(dir)));
        }
    }
}

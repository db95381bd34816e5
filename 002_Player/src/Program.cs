using System;
using System.Windows.Forms;
using System.Threading;
using Player.Common;
using Player.Player;
namespace Player
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Mutex mutex = null;
            bool owned = false;
            // The mutex name is a hash of the executable path, so only copies run from the same
            // path count as duplicates.
            string mutexOnlyName = ToolFuns.ToMd5HashString(Application.ExecutablePath);
           
                try
                {
                    // If the mutex can be opened, another instance holds it; any failure to open
                    // is taken to mean there is no other instance.
                    mutex = Mutex.OpenExisting(mutexOnlyName);
                    MessageBox.Show("已经有一个相同的实例在运行");
                    return;
                }
                catch
                {
                }
            

            //应用程序初始化
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            { 
            // This instance takes ownership of the mutex only when it creates it (a copy started
            // at the same moment ends here), and it is released when the main form closes.
            mutex = new Mutex(true, mutexOnlyName, out owned);
            if (!owned)
                return;
            ToolFuns.SetScreenPosition();
            Application.Run(new MainForm());
            }
            finally
            { 
                if (owned)
                    mutex.ReleaseMutex();
            }
        }
    }
}

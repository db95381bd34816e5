using System;
using System.Windows.Forms;
using System.Threading;
using MediaWatchService.Engine;
namespace Player
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {            
            Mutex mutex = null;
            bool owned = false;
            // The mutex name is a hash of the executable path, so the same exe started from two
            // folders is not treated as a second copy.
            string commonKey = CommonTools.ToMd5HashString(Application.ExecutablePath);
            //要是以前运行过LandeLia 这个实例名称的程序，
            //那么就提示已有实例在运行
            //要是没有运行过的话，就运行另一个实例              
            try
            {
                // OpenExisting throws when no such mutex exists; that exception is the path that
                // starts the application.
                mutex = Mutex.OpenExisting(commonKey);
                MessageBox.Show("已经有一个相当的实例在运行");
            }
            catch
            {
                //设置这个实例的一些属性
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);    
                try
                {
                    // Owned by this thread only when this copy created it, so the finally block
                    // on the same thread may release it; a copy started at the same moment ends.
                    mutex = new Mutex(true, commonKey, out owned);
                    if (!owned)
                        return;
                    GlobeInstances.InitGlobeInstance();
                    // Pipe listening starts only after the global instances exist.
                    GlobeInstances.PipeInstance().Listened = true;
                    Application.Run(new MediaWatchService.FrmMain());
                }
                finally
                {
                    if (owned)
                        mutex.ReleaseMutex();
                }             
            }
        }
    }
}

/*
 * Writes timestamped lines to the console and to a per-day file named yyyy-MM-dd.log in a
 * directory given once through SetLogDir. SetLogDir must succeed first: it creates the directory,
 * deletes expired dated logs and opens an appending writer, and until then WriteLog does nothing.
 * WriteLog checks the date under a lock and switches to a new file when the day changes.
 */
using System;
using System.IO;
using System.Text;

namespace Player.Common
{
    public class PlayLoger
    {
        /// <summary>
        /// Days added to the current time to get the cutoff: with setup at noon, a log named for
        /// the date 30 days back parses to that day's midnight, falls before the cutoff and is
        /// deleted.
        /// </summary>
        private const int VALIDDATE_COUNT = -30;

        private object m_PlayLogerLockObj = null;			                //线程同步锁
        private string m_PlayLogerFileName = System.String.Empty;	        //数据缓冲存储文件名
        private StreamWriter m_PlayLogerSW = null;		                    //用于缓冲数据的输出流对象
        private bool m_IsInited = false;                                    //是否初始化
        private string m_LogDirectory = System.String.Empty;                //日志文件存储目录

        //清理过期日志文件
        private void InitClearFiles(string ClearDir, DateTime ValidDate)
        {
            if (Directory.Exists(ClearDir) ) 
            {
                string[] files = Directory.GetFiles(ClearDir);
                foreach (string fileName in files)
                {
                    if (Path.GetExtension(fileName).ToLower() == ".log")
                    {
                        DateTime dtCheck = DateTime.MinValue;
                        string strFileName = Path.GetFileNameWithoutExtension(fileName);
                        // Names that do not parse as a date are kept, as are files with other
                        // extensions.
                        if ( DateTime.TryParse( strFileName , out dtCheck) )
                        {
                            if (dtCheck < ValidDate)
                            {
                                File.Delete(fileName);
                            }
                        }
                    }
                }
            }
        }

        //设置日志存储目录
        public bool SetLogDir(string Dir)
        {
            // Only the first successful call takes effect; later calls return true and keep the
            // first directory.
            if (m_IsInited) return m_IsInited;

            m_LogDirectory = Dir;
            //创建日志存储目录
            if (!Directory.Exists(m_LogDirectory)) Directory.CreateDirectory(m_LogDirectory);

            if(Directory.Exists( m_LogDirectory))
            {
                // Same path as m_LogDirectory, so it already exists here and the expired-file
                // cleanup runs.
                string playerLogDir = string.Format("{0}", m_LogDirectory);
                //创建播放器日志文件目录
                if (!Directory.Exists(playerLogDir)) Directory.CreateDirectory(playerLogDir);
                else InitClearFiles(playerLogDir, DateTime.Now.AddDays(VALIDDATE_COUNT));

                m_PlayLogerLockObj = new object();
                // WriteLog rebuilds this name from m_LogDirectory and compares; since both use the
                // same path, writes on the setup day keep this writer.
                m_PlayLogerFileName = string.Format("{0}/{1}.log", playerLogDir, DateTime.Now.ToString("yyyy-MM-dd"));

                m_PlayLogerSW = new StreamWriter(m_PlayLogerFileName, true, Encoding.UTF8);
                m_PlayLogerSW.AutoFlush = true;

                m_IsInited = true;
            }
            return m_IsInited;
        }
        public void WriteLog(string Content)
        {
            // Any exception is swallowed and the line is lost; if opening the next day's file
            // fails, the stored name is unchanged, so the next call tries the switch again.
            try
            {
                if (!m_IsInited) return;

                // The timestamp has a fixed 19-character format and is padded to 20 characters so the
                // messages line up in a column.
                string CurTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").PadRight(20);
                // Console output is outside the lock, so its order across threads can differ from
                // the file's.
                Console.WriteLine(CurTime + Content);

                lock (m_PlayLogerLockObj)
                {
                    string fileName = string.Format("{0}/{1}.log", m_LogDirectory , DateTime.Now.ToString("yyyy-MM-dd"));
                    if (fileName != m_PlayLogerFileName)
                    {
                        m_PlayLogerSW.Close();
                        m_PlayLogerSW = new StreamWriter(fileName, true, Encoding.UTF8);
                        m_PlayLogerSW.AutoFlush = true;
                        m_PlayLogerFileName = fileName;
                    }
                    m_PlayLogerSW.WriteLine(CurTime + Content);
                }
            }
            catch
            {
            }
        }
    }
}

using System;
using System.Text;
using System.IO;

#if PLAYER
namespace Player.Common
#else
namespace MediaWatchService.Engine
#endif
{
    /// <summary>
    /// Keeps four daily logs, each in its own subfolder under the log directory: error, waring,
    /// debug and all. Each file is named yyyy-MM-dd.log, and each writer has its own lock.
    /// </summary>
    public class AppLoger
    {
        private object m_ErrorLockObj = null;
        private object m_WaringLockObj = null;
        private object m_DebugLockObj = null;
        private object m_AllLockObj = null;
        private string m_ErrorFileName = string.Empty;
        private string m_WaringFileName = string.Empty;
        private string m_DebugFileName = string.Empty;
        private string m_AllFileName = string.Empty;
        private StreamWriter m_ErrorSW = null;
        private StreamWriter m_WaringSW = null;
        private StreamWriter m_DebugSW = null;
        private StreamWriter m_AllSW = null;
        private bool m_IsInited = false;
        private string m_LogDirectory = string.Empty;
        public LogLevel WriteLevel = LogLevel.LevelInfo;
        /// <summary>
        /// Logs older than 30 days are deleted when SetLogDir runs.
        /// </summary>
        private const int VALIDDATE_COUNT = -30;

        /// <summary>
        /// Deletes .log files whose name parses as a date earlier than ValidDate, and leaves every
        /// other name alone. The cutoff includes the time of day, so a file from exactly 30 days
        /// ago parses as midnight, falls before the cutoff and is deleted. A file from 29 days ago
        /// is kept.
        /// </summary>
        private void InitClearFiles(string ClearDir, DateTime ValidDate)
        {
            if (Directory.Exists(ClearDir))
            {
                string[] files = Directory.GetFiles(ClearDir);
                foreach (string file in files)
                {
                    if (Path.GetExtension(file).ToLower() == ".log")
                    {
                        DateTime dt = DateTime.MinValue;
                        string name = Path.GetFileNameWithoutExtension(file);
                        if (DateTime.TryParse(name, out dt))
                        {
                            if (dt < ValidDate)
                            {
                                File.Delete(file);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first call that finishes takes effect, and later calls return true without
        /// changing the directory. Exceptions from creating directories or opening files propagate
        /// to the caller.
        /// </summary>
        public bool SetLogDir(string Dir)
        {
            if (!m_IsInited)
            {
                m_LogDirectory = Dir;
                if (!Directory.Exists(m_LogDirectory))
                    Directory.CreateDirectory(m_LogDirectory);
                if (Directory.Exists(m_LogDirectory))
                {
                    string ErrPath = string.Format("{0}/error", m_LogDirectory);
                    if (!Directory.Exists(ErrPath))
                        Directory.CreateDirectory(ErrPath);
                    else
                        InitClearFiles(ErrPath, DateTime.Now.AddDays(VALIDDATE_COUNT));
                    m_ErrorLockObj = new object();
                    m_ErrorFileName = string.Format("{0}/{1}.log", ErrPath, DateTime.Now.ToString("yyyy-MM-dd"));
                    // The writer appends in UTF-8, and AutoFlush pushes each line to disk as soon
                    // as it is written.
                    m_ErrorSW = new StreamWriter(m_ErrorFileName, true, System.Text.Encoding.UTF8);
                    m_ErrorSW.AutoFlush = true;
                    string WarPath = string.Format("{0}/waring", m_LogDirectory);
                    if (!Directory.Exists(WarPath))
                        Directory.CreateDirectory(WarPath);
                    else
                        InitClearFiles(WarPath, DateTime.Now.AddDays(VALIDDATE_COUNT));
                    m_WaringLockObj = new object();
                    m_WaringFileName = string.Format("{0}/{1}.log", WarPath, DateTime.Now.ToString("yyyy-MM-dd"));
                    m_WaringSW = new StreamWriter(m_WaringFileName, true, System.Text.Encoding.UTF8);
                    m_WaringSW.AutoFlush = true;
                    string DebPath = string.Format("{0}/debug", m_LogDirectory);
                    if (!Directory.Exists(DebPath))
                        Directory.CreateDirectory(DebPath);
                    else
                        InitClearFiles(DebPath, DateTime.Now.AddDays(VALIDDATE_COUNT));
                    m_DebugLockObj = new object();
                    m_DebugFileName = string.Format("{0}/{1}.log", DebPath, DateTime.Now.ToString("yyyy-MM-dd"));
                    m_DebugSW = new StreamWriter(m_DebugFileName, true, System.Text.Encoding.UTF8);
                    m_DebugSW.AutoFlush = true;
                    string AllPath = string.Format("{0}/all", m_LogDirectory);
                    if (!Directory.Exists(AllPath))
                        Directory.CreateDirectory(AllPath);
                    else
                        InitClearFiles(AllPath, DateTime.Now.AddDays(VALIDDATE_COUNT));
                    m_AllLockObj = new object();
                    m_AllFileName = string.Format("{0}/{1}.log", AllPath, DateTime.Now.ToString("yyyy-MM-dd"));
                    m_AllSW = new StreamWriter(m_AllFileName, true, System.Text.Encoding.UTF8);
                    m_AllSW.AutoFlush = true;
                    // This is set last, so WriteLog does nothing until all four writers and locks
                    // exist.
                    m_IsInited = true;
                }
            }
            return m_IsInited;
        }

        /// <summary>
        /// A message is written only when its enum value is at most WriteLevel. Each level goes to
        /// exactly one file, with Info going to the all folder. Any other level value reaches only
        /// the console. All exceptions are swallowed.
        /// </summary>
        public void WriteLog(LogLevel Level, string Content)
        {
            try
            {
                if (!m_IsInited)
                    return;
                if (Level > WriteLevel)
                    return;
                // The timestamp has a fixed 19-character format and is padded to 20 characters so
                // message text lines up.
                string StrDT = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").PadRight(20);
                Console.WriteLine(StrDT + Content);
                switch (Level)
                {
                    case LogLevel.LevelError:
                        {
                            lock (m_ErrorLockObj)
                            {
                                // The file name is rebuilt on every write, so the first write
                                // after midnight closes the old writer and opens the new day's
                                // file. No old logs are deleted at this point.
                                string FileName = string.Format("{0}/error/{1}.log", m_LogDirectory, DateTime.Now.ToString("yyyy-MM-dd"));
                                if (FileName != m_ErrorFileName)
                                {
                                    m_ErrorSW.Close();
                                    m_ErrorSW = new StreamWriter(FileName, true, System.Text.Encoding.UTF8);
                                    m_ErrorSW.AutoFlush = true;
                                    m_ErrorFileName = FileName;
                                }
                                m_ErrorSW.WriteLine(StrDT + Content);
                            }
                            break;
                        }
                    case LogLevel.LevelWaring:
                        {
                            lock (m_WaringLockObj)
                            {
                                string FileName = string.Format("{0}/waring/{1}.log", m_LogDirectory, DateTime.Now.ToString("yyyy-MM-dd"));
                                if (FileName != m_WaringFileName)
                                {
                                    m_WaringSW.Close();
                                    m_WaringSW = new StreamWriter(FileName, true, System.Text.Encoding.UTF8);
                                    m_WaringSW.AutoFlush = true;
                                    m_WaringFileName = FileName;
                                }
                                m_WaringSW.WriteLine(StrDT + Content);
                            }
                            break;
                        }
                    case LogLevel.LevelDebug:
                        {
                            lock (m_DebugLockObj)
                            {
                                string FileName = string.Format("{0}/debug/{1}.log", m_LogDirectory, DateTime.Now.ToString("yyyy-MM-dd"));
                                if (FileName != m_DebugFileName)
                                {
                                    m_DebugSW.Close();
                                    m_DebugSW = new StreamWriter(FileName, true, System.Text.Encoding.UTF8);
                                    m_DebugSW.AutoFlush = true;
                                    m_DebugFileName = FileName;
                                }
                                m_DebugSW.WriteLine(StrDT + Content);
                            }
                            break;
                        }
                    case LogLevel.LevelInfo:
                        {
                            lock (m_AllLockObj)
                            {
                                string FileName = string.Format("{0}/all/{1}.log", m_LogDirectory, DateTime.Now.ToString("yyyy-MM-dd"));
                                if (FileName != m_AllFileName)
                                {
                                    m_AllSW.Close();
                                    m_AllSW = new StreamWriter(FileName, true, System.Text.Encoding.UTF8);
                                    m_AllSW.AutoFlush = true;
                                    m_AllFileName = FileName;
                                }
                                m_AllSW.WriteLine(StrDT + Content);
                            }
                            break;
                        }
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes to the all file regardless of WriteLevel.
        /// </summary>
        public void WriteLog(string Content)
        {
            try
            {
                if (!m_IsInited)
                    return;
                string StrDT = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").PadRight(20);
                Console.WriteLine(StrDT + Content);
                lock (m_AllLockObj)
                {
                    string FileName = string.Format("{0}/all/{1}.log", m_LogDirectory, DateTime.Now.ToString("yyyy-MM-dd"));
                    if (FileName != m_AllFileName)
                    {
                        m_AllSW.Close();
                        m_AllSW = new StreamWriter(FileName, true, System.Text.Encoding.UTF8);
                        m_AllSW.AutoFlush = true;
                        m_AllFileName = FileName;
                    }
                    m_AllSW.WriteLine(StrDT + Content);
                }
            }
            catch { }
        }
    }
}

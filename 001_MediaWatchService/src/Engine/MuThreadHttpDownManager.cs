/*
 * Downloads one URL over HTTP in up to five parallel byte-range segments and joins them into a
 * local file. DownloadFile has GetThreadTaskItems probe the size and split it, starts one thread
 * per segment through ExecuteThreadTask, and blocks on one ManualResetEvent per segment. Each
 * MuThreadHttpDownItem writes its range to a temp file recorded in the ContineDownXml log from
 * GlobeInstances, so a segment with the same URL, offset and length resumes from what is already
 * on disk. Segment threads report through ItemBack, which sums progress under a lock and forwards
 * it to the caller's callback; when every segment succeeded, Complete concatenates the temp files
 * in segment order. Per-download state lives in fields reset by each DownloadFile call, so calls
 * on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// 多线程下载
    /// </summary>
    public class MuThreadHttpDownManager
    {
        #region 多线程下载处理项
        /// <summary>
        /// 线程任务信息
        /// </summary>
        public class ThreadTaskInfo
        {
            /// <summary>
            /// 文件地址
            /// </summary>
            public string DownURL;
            /// <summary>
            /// 起始位置
            /// </summary>
            public long BegDownIndex;
            /// <summary>
            /// 下载字节数
            /// </summary>
            public long DownLength;
        }
        #endregion

        #region 文件数据保存
        /// <summary>
        /// Running totals for the whole file, passed to the caller's callback on every report; the
        /// same object is updated in place, so a caller that keeps it sees later values.
        /// </summary>
        public class DownProgressInfo
        {
            /// <summary>
            /// 文件地址
            /// </summary>
            public string DownURL;
            /// <summary>
            /// 文件大小
            /// </summary>
            public long TotalSizeInfo;
            /// <summary>
            /// 已下载大小
            /// </summary>
            public long DownedSize;
            /// <summary>
            /// 下载比率
            /// </summary>
            public string PercentInfo;
            /// <summary>
            /// 下载速率
            /// </summary>
            public string SpeedInfo;
            /// <summary>
            /// 线程总数
            /// </summary>
            public int AllThreadCount;
            /// <summary>
            /// 线程剩余数
            /// </summary>
            public int LeftThreadCount;
            /// <summary>
            /// 开始时间
            /// </summary>
            public DateTime BeginTime;
        }
        #endregion

        #region 核心代码
        /// <summary>
        /// Upper bound on segments; GetThreadTaskItems drops it to 1 for small or unknown-size
        /// files.
        /// </summary>
        private const int DOWN_THREADCOUNT = 5;                               //下载线程数
        private object m_LockObj = new object();
        /// <summary>
        /// Temp file paths of finished segments, added in completion order rather than segment
        /// order.
        /// </summary>
        private List<string> _tempFiles;

        private List<ThreadTaskInfo> m_Tasks;                               //多线程任务
        private List<MuThreadHttpDownItem> m_ThreadItems;
        private MuCallBackHttpDownUploadEx m_DealFun;                        //回搞函数
        private DownProgressInfo m_DownProgressInfo;
        private string m_LocalFileAddr;
        /// <summary>
        /// Bytes fetched in this run only, excluding bytes already on disk from earlier runs, so
        /// the speed reflects network transfer.
        /// </summary>
        private long TempDownedSize = 0L;

        // 多线程处理
        private ManualResetEvent[] autoEvents;

        /// <summary>
        /// 生成多线程任务
        /// </summary>
        /// <param name="DownUrl"></param>
        /// <returns></returns>
        private List<ThreadTaskInfo> GetThreadTaskItems(string DownUrl, int ThreadCount)
        {
            List<ThreadTaskInfo> Tasks = new List<ThreadTaskInfo>();

            HttpWebRequest mHttpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(DownUrl));
            // This is a full GET made only to read ContentLength. If the server sends no length,
            // ContentLength is -1: the file is then fetched whole as one segment of length -1.
            HttpWebResponse mHttpWebResponse = (HttpWebResponse)mHttpWebRequest.GetResponse();
            long totalSize = mHttpWebResponse.ContentLength;
            m_DownProgressInfo.TotalSizeInfo = totalSize;

            // Files under 5 MB (5,242,880 bytes), and files of unknown size, are fetched as a
            // single segment, so there is only one temp file and one request.
            if (totalSize < 5 * 1024 * 1024)  //小于5M，线程数设定为1
                ThreadCount = 1;

            // Integer division of the total size; the remainder goes to the last segment. Example:
            // 12,000,003 bytes over 5 threads gives 2,400,000 per segment, with 3 bytes added to
            // the last one. Sizes and offsets stay long, so files over 2 GB split correctly.
            long segsize = totalSize / ThreadCount;
            long lastsize = totalSize % ThreadCount;

            // The probe response is dropped without reading its body; each segment thread issues
            // its own request.
            mHttpWebRequest.Abort();
            mHttpWebResponse.Close();

            // Both counts start equal; ItemBack lowers LeftThreadCount once per finished segment.
            m_DownProgressInfo.AllThreadCount = ThreadCount;
            m_DownProgressInfo.LeftThreadCount = ThreadCount;

            long downSize, begSize;
            for (int i = 0; i < ThreadCount; i++)
            {
                // Segments are contiguous and do not overlap: segment i starts at i * segsize,
                // and only the last one is longer.
                begSize = i * segsize;
                // Only the final segment takes the remainder.
                if (lastsize != 0 && ThreadCount - 1 == i)
                    downSize = segsize + lastsize;
                else
                    downSize = segsize;

                ThreadTaskInfo item = new ThreadTaskInfo();
                item.DownURL = DownUrl;
                item.BegDownIndex = begSize;
                item.DownLength = downSize;

                Tasks.Add(item);
            }
            return Tasks;
        }

        /// <summary>
        /// 回调
        /// </summary>
        /// <param name="InfoType"></param>
        /// <param name="TotalSizeInfo"></param>
        /// <param name="DownedSize"></param>
        /// <param name="tempFiles"></param>
        private void ItemBack(int InfoType, long TotalSizeInfo, long DownedSize, string tempFiles)
        {
            // Called from every segment thread, so all updates to the shared progress object
            // happen under m_LockObj.
            lock (m_LockObj)
            {
                // Type 1 adds bytes already on disk for a resumed segment, type 2 a batch read
                // since the last report, and type 3 the rest, so DownedSize ends at the file size
                // when every segment completes.
                m_DownProgressInfo.DownedSize = m_DownProgressInfo.DownedSize + DownedSize;
                if (InfoType == 2)
                {
                    TempDownedSize += DownedSize;
                    // Percent and speed are computed only for a known size; for example 3,000,000
                    // of 12,000,000 bytes gives "25%", and 2,048,000 bytes fetched this run over
                    // 10 seconds gives 2000 KB / 10 = "200Kb/s".
                    if (m_DownProgressInfo.TotalSizeInfo > 0)
                    {
                        m_DownProgressInfo.PercentInfo = string.Format("{0}%", Math.Round(((double)m_DownProgressInfo.DownedSize / m_DownProgressInfo.TotalSizeInfo) * 100, 2));
                        //计算下载速率
                        double timeuse = new TimeSpan(DateTime.Now.Ticks - m_DownProgressInfo.BeginTime.Ticks).TotalSeconds;
                        // Skips the first hundredth of a second so the rate is not divided by a
                        // near-zero time.
                        if (timeuse > 0.01)
                        {
                            if (m_DealFun != null)
                            {
                                double Speeduse = Math.Round((TempDownedSize / 1024d) / timeuse, 2);
                                m_DownProgressInfo.SpeedInfo = string.Format("{0}Kb/s", Speeduse);

                                m_DealFun(2, m_DownProgressInfo);
                            }
                        }
                    }
                }
                else if (InfoType == 3)
                {
                    // A failed segment never sends type 3, so the count stays above zero and the
                    // completion callback below is not raised for that download.
                    m_DownProgressInfo.LeftThreadCount -= 1;
                    if (tempFiles != string.Empty) _tempFiles.Add(tempFiles);
                }

                // Reached when the last segment reports type 3; this happens before that thread
                // sets its event, so the caller gets type 3 before DownloadFile sends type 4.
                if (m_DownProgressInfo.LeftThreadCount == 0)
                {
                    m_DealFun(3, m_DownProgressInfo);
                }
            }
        }

        /// <summary>
        /// 多线程下载处理
        /// </summary>
        /// <param name="ItemInfo"></param>
        /// <param name="CallBackItem"></param>
        /// <param name="ManEvent"></param>
        /// <returns></returns>
        private MuThreadHttpDownItem ExecuteThreadTask(ThreadTaskInfo ItemInfo, MuThreadHttpDownItem.CallBackHttpDownItem CallBackItem, ManualResetEvent ManEvent)
        {
            // Each segment gets its own thread; the returned item holds the result flag and temp
            // file name that DownloadFile and Complete read after the wait.
            MuThreadHttpDownItem DownItem = new MuThreadHttpDownItem();
            DownItem.ItemInfo = ItemInfo;
            DownItem.CallBack = CallBackItem;
            DownItem.autoReset = ManEvent;
            Thread downThread = new Thread(new ThreadStart(DownItem.DownloadItemFile));
            downThread.Start();

            return DownItem;
        }
        #endregion

        #region 对外开放处理
        /// <summary>
        /// 下载回调
        /// </summary>
        /// <param name="InfoType"></param>
        /// <param name="DownProInfo"></param>
        public delegate void MuCallBackHttpDownUploadEx(int InfoType, DownProgressInfo DownProInfo);
        //文件下载 3：下载成功，2：下载中，1：开始下载  4：全部下载完成处理

        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="DownUrl"></param>
        /// <param name="LocalFileAddr"></param>
        /// <param name="DealFun"></param>
        /// <returns></returns>
        public bool DownloadFile(string DownUrl, string LocalFileAddr, MuCallBackHttpDownUploadEx DealFun)
        {
            // Resets all per-download state; the new progress object means references the caller
            // kept from an earlier call are no longer updated.
            TempDownedSize = 0;
            _tempFiles = new List<string>();
            m_DownProgressInfo = new DownProgressInfo();
            m_DownProgressInfo.DownURL = DownUrl;
            m_DownProgressInfo.BeginTime = DateTime.Now;

            m_LocalFileAddr = LocalFileAddr;
            m_DealFun = DealFun;

            try
            {
                // Any failure of the size probe, such as a bad URL or an HTTP error, ends the
                // download with false before any callback is raised.
                m_Tasks = GetThreadTaskItems(DownUrl, DOWN_THREADCOUNT);
            }
            catch (Exception ex)
            {
                return false;
            }

            // Type 1 reaches the caller before any segment thread starts, with TotalSizeInfo and
            // the thread counts already set.
            m_DealFun(1, m_DownProgressInfo);

            // 多线程处理
            m_ThreadItems = new List<MuThreadHttpDownItem>();
            // A ManualResetEvent stays signaled once set, so WaitAll also returns for segments
            // that finished before the wait began; there are at most five handles, under WaitAll's
            // limit of 64.
            autoEvents = new ManualResetEvent[m_Tasks.Count];
            for (int i = 0; i < m_Tasks.Count; i++)
            {
                autoEvents[i] = new ManualResetEvent(false);
                MuThreadHttpDownItem DownItem = ExecuteThreadTask(m_Tasks[i], new MuThreadHttpDownItem.CallBackHttpDownItem(ItemBack), autoEvents[i]);
                m_ThreadItems.Add(DownItem); 
            }
            // Blocks the calling thread until every segment thread has finished or failed.
            WaitHandle.WaitAll(autoEvents);

            foreach (MuThreadHttpDownItem item in m_ThreadItems)
            {
                // One failed segment fails the whole download: type 4 is not sent and Complete is
                // not run, while the logged temp files stay available for a later attempt.
                if (!item.DownState) return false;
            }

            m_DealFun(4, m_DownProgressInfo);

            Complete();

            return true;
        }

        /// <summary>
        /// 下载完成文件处理
        /// </summary>
        private void Complete()
        {
            // Any existing target file is replaced.
            if (File.Exists(m_LocalFileAddr))
            {
                File.Delete(m_LocalFileAddr);
            }

            Stream CompleteFileStream = new FileStream(m_LocalFileAddr, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(CompleteFileStream);
            // m_ThreadItems is in task order, so the temp files are appended in byte order and
            // rebuild the full file; each is read whole into memory.
            foreach (string tempfile in m_ThreadItems.Select(item => item.TempFileName))
            {
                using (FileStream fileItem = new FileStream(tempfile, FileMode.Open))
                {
                    BinaryReader reader = new BinaryReader(fileItem);
                    writer.Write(reader.ReadBytes((int)fileItem.Length));
                    reader.Close();
                }
            }
            // Closing the writer also closes the target stream; the temp files are left in place
            // here.
            writer.Close();
        }
        #endregion
    }

    #region 单个线程
    /// <summary>
    /// Downloads one segment on its own thread: it reopens or creates its temp file through the
    /// ContineDownXml log, requests only the bytes still missing, appends them and reports to the
    /// manager.
    /// </summary>
    public class MuThreadHttpDownItem
    {
        public MuThreadHttpDownManager.ThreadTaskInfo ItemInfo;

        public delegate void CallBackHttpDownItem(int InfoType, long TotalSizeInfo, long DownedSize, string tempFiles);
        /// <summary>
        /// 回调处理，1 :开始下载获取总的下载地址 2：下载中  3：结束下载
        /// </summary>
        public CallBackHttpDownItem CallBack;

        /// <summary>
        /// Read by DownloadFile after the wait; it becomes true only when the segment was already
        /// complete or its response was read to the end.
        /// </summary>
        public bool DownState = false;

        public ManualResetEvent autoReset;

        /// <summary>
        /// Path of this segment's temp file, read by Complete.
        /// </summary>
        public string TempFileName;

        /// <summary>
        /// 多线程下载
        /// </summary>
        public void DownloadItemFile()
        {
            HttpWebResponse mHttpWebResponse = null;
            FileStream DownFileStream = null;

            // Built only to derive the Key used to find or create the temp file's log entry.
            ContineDownXml.HttpDownXmlInfo xmlInfo = new ContineDownXml.HttpDownXmlInfo();
            xmlInfo.UrlName = ItemInfo.DownURL;
            xmlInfo.BegDownIndex = ItemInfo.BegDownIndex;
            xmlInfo.DownLength = ItemInfo.DownLength;

            string URLStr = ItemInfo.DownURL;
            try
            {
                DownFileStream = DownLocalFileStream(xmlInfo);
                string tempFile = DownFileStream.Name;
                TempFileName = tempFile;
                if (DownFileStream == null) return;
                // A file of unknown size (DownLength -1) cannot be resumed: it is fetched whole again.
                if (ItemInfo.DownLength < 0) DownFileStream.SetLength(0);
                // Bytes already in the temp file from an earlier run; 0 for a new file.
                long begsize = DownFileStream.Length;

                HttpWebRequest mHttpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(URLStr));
                // Example: a segment at 2,400,000 with length 2,400,000 and 1,000,000 bytes
                // already on disk asks for bytes 3,400,000 through 4,799,999, both ends inclusive.
                long SetBegSize = ItemInfo.BegDownIndex + begsize;
                long SetEndSize = ItemInfo.BegDownIndex + ItemInfo.DownLength - 1;

                // A start past the end means the temp file already holds the whole segment, so no
                // request is sent and the full length is reported as done.
                if (ItemInfo.DownLength >= 0 && SetBegSize > SetEndSize)
                {
                    if (DownFileStream != null) DownFileStream.Close();
                    if (CallBack != null) CallBack(3, ItemInfo.DownLength, ItemInfo.DownLength, tempFile);
                    DownState = true;
                    if (autoReset != null)
                    {
                        autoReset.Set();
                    }
                    return;
                }

                // Without a known length no Range header is sent and the full body is read.
                if (ItemInfo.DownLength >= 0) mHttpWebRequest.AddRange(SetBegSize, SetEndSize);
               
                mHttpWebResponse = (HttpWebResponse)mHttpWebRequest.GetResponse();
                // When the server honors the range this is the full segment size, the remaining
                // bytes plus those already on disk; with no Content-Length it is negative, which
                // turns off the type 2 reports below.
                long totalSize = mHttpWebResponse.ContentLength + begsize;

                Stream responseStream = mHttpWebResponse.GetResponseStream();

                // Reads up to 100 KB per call.
                int BufferSize = 102400;
                byte[] buffer = new byte[BufferSize];

                int readcount = 0;
                int fuzhusize = 0;
                int readsize = 0;

                DateTime startdowntime = DateTime.Now;

                // Reports the bytes already on disk so the manager's total includes them.
                if (CallBack != null) CallBack(1, totalSize, begsize, string.Empty);

                readsize = responseStream.Read(buffer, 0, BufferSize);
                fuzhusize = readsize;

                long CurDownSize = 0;
                CurDownSize = readsize;

                while (readsize > 0)
                {
                    readcount = readcount + 1;

                    //输出到文件流
                    DownFileStream.Write(buffer, 0, readsize);

                    // Reports on the first read and then on every fifth read (5, 10, 15 and so
                    // on); CurDownSize holds the bytes since the last report and is reset after
                    // each one.
                    if (totalSize > 0 && (readcount == 1 || readcount % 5 == 0))
                    {
                        CallBack(2, totalSize, CurDownSize, string.Empty);
                        CurDownSize = 0;
                    }

                    readsize = responseStream.Read(buffer, 0, BufferSize);
                    fuzhusize = fuzhusize + readsize;

                    CurDownSize = CurDownSize + readsize;
                }
                //将File关闭
                mHttpWebResponse.Close();
                DownFileStream.Close();
                // Type 3 passes the last batch received after the final type 2 report (all of the
                // segment when its size is unknown), so the downloaded total reaches the full size.
                if (CallBack != null) CallBack(3, totalSize, CurDownSize, tempFile);
                DownState = true;
            }
            catch (Exception ex)
            {
                // Any error leaves DownState false; what was written before the error stays in the
                // temp file, so the next attempt resumes from there.
                if (DownFileStream != null) DownFileStream.Close();
                if (mHttpWebResponse != null) mHttpWebResponse.Close();
            }
            finally
            {
                // Signaled on every exit path, including failures and early returns, so the
                // manager's WaitAll is released.
                autoReset.Set();
            }
        }

        /// <summary>
        /// 生成临时文件
        /// </summary>
        /// <param name="xmlInfo"></param>
        /// <returns></returns>
        private FileStream DownLocalFileStream(ContineDownXml.HttpDownXmlInfo xmlInfo)
        {
            ContineDownXml.HttpDownXmlInfo localItem = null;
            string tempLocalFile = null;
            FileStream fileStream = null;

            // All lookups go through the ContineDownXml object returned by
            // GlobeInstances.ContineDownXmlInstance(), which every segment thread uses.
            string tempLocalDir = GlobeInstances.ContineDownXmlInstance().GetTempLocalDir();
            string logTempFileName = GlobeInstances.ContineDownXmlInstance().GetLogTempFileName();
            localItem = GlobeInstances.ContineDownXmlInstance().GetXmlItemByKey(xmlInfo.Key);

            if (localItem != null)
            {
                tempLocalFile = string.Format("{0}/{1}", tempLocalDir, localItem.FileName);

                // Resume: opens the existing temp file at its end so new bytes are appended; if
                // the logged file is gone, the segment starts again with an empty file.
                if (File.Exists(tempLocalFile))
                {
                    fileStream = File.OpenWrite(tempLocalFile);
                    fileStream.Seek(0, SeekOrigin.End);
                }
                else
                {
                    fileStream = new FileStream(tempLocalFile, FileMode.Create);
                }
            }
            else
            {
                localItem = new ContineDownXml.HttpDownXmlInfo();
                localItem.UrlName = xmlInfo.UrlName;
                localItem.BegDownIndex = xmlInfo.BegDownIndex;
                localItem.DownLength = xmlInfo.DownLength;
                localItem.DownTime = DateTime.Now;
                // A GUID name keeps the temp files of different segments from colliding in the
                // shared directory.
                localItem.FileName = string.Format("{0}.tmp", Guid.NewGuid().ToString());
                tempLocalFile = string.Format("{0}/{1}", tempLocalDir, localItem.FileName);

                // Checked again because another thread may have added the key meanwhile, and
                // Hashtable.Add throws on a duplicate; the entry is logged before its file is
                // created.
                if (GlobeInstances.ContineDownXmlInstance().GetXmlItemByKey(localItem.Key) == null)
                {
                    GlobeInstances.ContineDownXmlInstance().AddItem(localItem);
                    GlobeInstances.ContineDownXmlInstance().SaveFile(localItem);
                }

                // FileMode.Create truncates any file already at this path.
                fileStream = new FileStream(tempLocalFile, FileMode.Create);
            }
            return fileStream;
        }
    }
    #endregion
}

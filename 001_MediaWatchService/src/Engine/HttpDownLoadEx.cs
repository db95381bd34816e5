/*
 * Fetches files over HTTP in two ways: small files are copied whole into a uniquely named
 * temporary file and then written over the target, while large files go to a fresh
 * MuThreadHttpDownManager for each call, with its progress passed on to the caller's flat
 * callback. Init must run first, because it sets the folder that DownloadSmallFile uses for its
 * temporary files. Both methods log a failure as a warning and return false rather than throwing.
 */
using System;
using System.IO;
using System.Net;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// HTTP下载类: 小文件整体下载, 大文件交给多线程断点续传下载(MuThreadHttpDownManager)
    /// </summary>
    public class HttpDownLoadEx
    {
        /// <summary>
        /// 下载回调 1:开始下载 2:下载中 3:全部分段下载成功 4:下载完成; SpeedInfo 为空或"x.xxKb/s"
        /// </summary>
        public delegate void CallBackHttpDownUploadEx(int InfoType, string DownUrl, long TotalSize, string SpeedInfo, long DownedSize);

        /// <summary>
        /// Set only by Init; DownloadSmallFile builds every temporary path inside this folder.
        /// </summary>
        private string m_TempLocalDir = null;

        public void Init(string Dir)
        {
            m_TempLocalDir = Dir;

            // The folder has to exist before the FileStream in DownloadSmallFile can create a
            // temporary file in it.
            if (!Directory.Exists(Dir))
                Directory.CreateDirectory(Dir);
        }

        /// <summary>
        /// 下载小文件(频道、指令、策略文件),每次完整下载到临时文件,成功后再覆盖本地文件
        /// </summary>
        public bool DownloadSmallFile(string DownUrl, string LocalFileAddr)
        {
            // A new Guid for each call keeps two downloads running at once from writing to the
            // same temporary file.
            string TempLocalFileAddr = string.Format("{0}/{1}.tmp", m_TempLocalDir, Guid.NewGuid().ToString());
            try
            {
                HttpWebRequest Req = (HttpWebRequest)WebRequest.Create(new Uri(DownUrl));
                using (HttpWebResponse Resp = (HttpWebResponse)Req.GetResponse())
                using (Stream RespStream = Resp.GetResponseStream())
                using (FileStream fs = new FileStream(TempLocalFileAddr, FileMode.Create))
                {
                    RespStream.CopyTo(fs);
                }
                // The target is overwritten only after the whole body has arrived, so a broken
                // transfer leaves the previous local file as it was.
                File.Copy(TempLocalFileAddr, LocalFileAddr, true);
                return true;
            }
            catch (Exception Ce)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, DownUrl + "下载文件出错" + Ce.Message);
                return false;
            }
            finally
            {
                // This runs on success and on failure alike, so no temporary file stays behind in
                // either case.
                if (File.Exists(TempLocalFileAddr)) File.Delete(TempLocalFileAddr);
            }
        }

        /// <summary>
        /// 下载大文件(节目包、素材),断点续传;回调抛出异常时下载中止并返回false
        /// </summary>
        public bool DownloadFile(string DownUrl, string LocalFileAddr, CallBackHttpDownUploadEx DealFun)
        {
            //每次下载使用新的下载管理器,频道和插播可以同时下载
            MuThreadHttpDownManager DownManager = new MuThreadHttpDownManager();
            try
            {
                // The anonymous delegate flattens the manager's DownProgressInfo into the separate
                // arguments of CallBackHttpDownUploadEx.
                return DownManager.DownloadFile(DownUrl, LocalFileAddr,
                    delegate (int InfoType, MuThreadHttpDownManager.DownProgressInfo Info)
                    {
                        // DealFun may be null, and the download then runs with no progress
                        // reports.
                        if (DealFun != null)
                            DealFun(InfoType, Info.DownURL, Info.TotalSizeInfo, Info.SpeedInfo, Info.DownedSize);
                    });
            }
            catch (Exception Ce)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, DownUrl + "下载文件出错" + Ce.Message);
                return false;
            }
        }
    }
}

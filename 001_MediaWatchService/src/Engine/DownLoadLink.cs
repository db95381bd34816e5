/*
 * Downloads files over FTP into a local temp-file cache and copies the finished file to the
 * requested path. Each lowercased URL maps to one temp file, and the mapping is kept in memory and
 * in an XML log inside the temp directory. Init must run first: it sets the directory, creates the
 * dictionary, loads the log and prunes stale records. DownloadFile then finds or creates the
 * record and opens the temp file, resuming from its length. It asks the server for the size (and
 * the timestamp when resuming), streams the data while reporting progress through the callback,
 * and finally copies the temp file out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// One cache record, mirroring one OneDown node of the log: the temp file name inside the temp
    /// directory, the lowercased URL, and the last time the URL was requested.
    /// </summary>
    internal class DownInfo
    {
        public String FileName;
        public String UrlName;
        public DateTime DownTime;

        public DownInfo()
        { }
    }

    public class FtpDownLoadEx
    {
        /// <summary>
        /// InfoType is 1 once before the data loop with the starting percent, 2 for periodic
        /// progress with a speed, and 3 at the end with "100%". FtpAddr receives the lowercased
        /// URL, not the address as passed in.
        /// </summary>
        public delegate void CallBackFtpDownUploadEx(int InfoType,String FtpAddr, String TotalSizeInfo, string PercentInfo,string SpeedInfo);
        /// <summary>
        /// Record count above which ClearDirectory prunes at all.
        /// </summary>
        private const int TEMP_COUNT = 1000;
        private const string LOGDOWNFILENAME = "DownFileNameLog.xml";
        /// <summary>
        /// Created on the first call to Instance and returned by every later call.
        /// </summary>
        static private FtpDownLoadEx _FtpDownLoadEx = null;
        private string m_TempLocalDir = null;
        private string m_LogTempFileName = null;
        /// <summary>
        /// Maps the lowercased URL to its DownInfo. It is null until Init runs.
        /// </summary>
        private Hashtable m_UrlFileNameDict = null;

        static public FtpDownLoadEx Instance()
        {
            if (_FtpDownLoadEx == null)
                _FtpDownLoadEx = new FtpDownLoadEx();
            return _FtpDownLoadEx;
        }

        /// <summary>
        /// Reads each child of the log root as one record. When two nodes lowercase to the same
        /// URL, the first one read is kept and the second is ignored.
        /// </summary>
        private void LoadCfgFile(string FileStr)
        {
            XmlDocument XmlDocumentTemp = new XmlDocument();
            XmlDocumentTemp.Load(FileStr);
            XmlNode XmlRootTemp = XmlFuns.GetRootNode(XmlDocumentTemp);
            if (XmlRootTemp != null)
            {
                foreach (XmlNode XmlTemp in XmlRootTemp.ChildNodes)
                {
                    DownInfo DownInfoTemp = new DownInfo();
                    DownInfoTemp.FileName = XmlFuns.ReadChildNodeStringEx(XmlTemp, "FileName");
                    DownInfoTemp.UrlName = XmlFuns.ReadChildNodeStringEx(XmlTemp, "UrlName");
                    DownInfoTemp.DownTime = XmlFuns.ReadChildNodeDateTimeEx(XmlTemp, "DownTime");
                    // Lowercasing here makes loaded keys match the HandleUrl lookup in
                    // DownloadFile.
                    DownInfoTemp.UrlName = DownInfoTemp.UrlName.ToLower();
                    if (!m_UrlFileNameDict.ContainsKey(DownInfoTemp.UrlName))
                        m_UrlFileNameDict.Add(DownInfoTemp.UrlName, DownInfoTemp);
                }
            }
        }
        /// <summary>
        /// Drops cache records, their temp files and their log nodes, not downloaded within 30
        /// days. Removals are collected first because a Hashtable cannot change while it is being
        /// enumerated.
        /// </summary>
        private void ClearDirectory()
        {
            // Pruning is skipped entirely at or below 1000 records, so with 1000 records nothing
            // is removed even if all of them are old.
            if (m_UrlFileNameDict.Count > TEMP_COUNT)
            {
                List<String> LstRemove = new List<String>();
                XmlDocument XmlDocumentTemp = new XmlDocument();
                XmlDocumentTemp.Load(m_LogTempFileName);
                foreach (object Item in m_UrlFileNameDict.Values)
                {
                    DownInfo DownInfoTemp = Item as DownInfo;
                    if (DownInfoTemp == null) continue;
                    // A record last requested 31 days ago is removed; one requested 29 days ago
                    // stays.
                    if (DownInfoTemp.DownTime < DateTime.Now.AddDays(-30))//1个月之前
                    {
                        LstRemove.Add(DownInfoTemp.UrlName);
                        if (File.Exists(m_TempLocalDir + "/" + DownInfoTemp.FileName))
                            File.Delete(m_TempLocalDir + "/" + DownInfoTemp.FileName);
                        // The log node is found by temp file name, not URL, through the TextValue
                        // attribute of its FileName child.
                        XmlNode XmlTemp = XmlDocumentTemp.SelectSingleNode("//OneDown[FileName/@TextValue='" + DownInfoTemp.FileName + "']");
                        if (XmlTemp != null) XmlTemp.ParentNode.RemoveChild(XmlTemp);
                    }
                }
                foreach (String Url in LstRemove)
                {
                    m_UrlFileNameDict.Remove(Url);
                }
                // The log is written once, after all removals.
                XmlDocumentTemp.Save(m_LogTempFileName);
            }
        }

        /// <summary>
        /// Must precede DownloadFile. Calling it again replaces the dictionary and reloads it from
        /// the log of the given directory.
        /// </summary>
        public void Init(string Dir)
        {
            m_TempLocalDir = Dir;

            if (!Directory.Exists(Dir))
                Directory.CreateDirectory(Dir);

            // The synchronized wrapper serializes each single Hashtable call made by concurrent
            // downloads.
            m_UrlFileNameDict = Hashtable.Synchronized(new Hashtable());
            m_LogTempFileName = string.Format("{0}/{1}", m_TempLocalDir, LOGDOWNFILENAME);
            // With no log yet, the cache starts empty, and the first new download creates the log.
            if (File.Exists(m_LogTempFileName))
            {
                LoadCfgFile(m_LogTempFileName);
                ClearDirectory();
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="DownFtpAddr">要下载文件的URI</param>
        /// <param name="LocalFileAddr">要下放到本地文件的路径</param>
        /// <returns></returns>
        public bool DownloadFile(string UserName, string Pwd, string DownFtpAddr, string LocalFileAddr,CallBackFtpDownUploadEx DealFun)
        {           
            FtpWebResponse ftpResp = null;
            FileStream fs = null;
            DownInfo DownInfoTemp = null;
            String TempLocalFileAddr = null;
            long StartPoint = 0;
            // The lowercased URL is the cache key; the address is requested as given, because
            // FTP paths may be case-sensitive.
            string HandleUrl = DownFtpAddr.ToLower();   
            try
            {
                #region 获取下载URL对应的本地文件
                // A known URL reuses its temp file, and its DownTime is refreshed both in memory
                // and in the log.
                if (m_UrlFileNameDict.ContainsKey(HandleUrl))
                {//已经缓存过
                    DownInfoTemp = m_UrlFileNameDict[HandleUrl] as DownInfo;//缓存数据获取
                    TempLocalFileAddr = string.Format("{0}/{1}", m_TempLocalDir, DownInfoTemp.FileName);
                    DownInfoTemp.DownTime = DateTime.Now;//更新下载时间
                    // Serializes the load-edit-save of the log file between downloads on this
                    // instance.
                    lock (this)
                    {
                        XmlDocument XmlDocumentTemp = new XmlDocument();
                        XmlDocumentTemp.Load(m_LogTempFileName);
                        XmlFuns.EditChildNodeStringEx(XmlDocumentTemp.SelectSingleNode("//OneDown[FileName/@TextValue='" + DownInfoTemp.FileName + "']"), "DownTime", DownInfoTemp.DownTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        XmlDocumentTemp.Save(m_LogTempFileName);
                    }
                    if (File.Exists(TempLocalFileAddr))
                    {
                        // An existing temp file is treated as a partial download: its length
                        // becomes the resume offset, and writing continues at its end, unless the
                        // remote file turns out to have changed since (see below).
                        fs = File.OpenWrite(TempLocalFileAddr);
                        StartPoint = fs.Length;
                        fs.Seek(0, SeekOrigin.End);//移动文件流中的当前指针                    
                    }
                    else
                    {
                        // The record exists but its temp file is gone, so the download starts from
                        // zero.
                        fs = new FileStream(TempLocalFileAddr, FileMode.Create);//创建打开                  
                    }
                }
                else
                {//没处理过
                    DownInfoTemp=new DownInfo();
                    DownInfoTemp.UrlName = HandleUrl;
                    DownInfoTemp.DownTime = DateTime.Now;//更新下载时间
                    // Each new URL gets a fresh GUID-based name, so two URLs never share a temp
                    // file.
                    DownInfoTemp.FileName = string.Format("{0}.tmp", Guid.NewGuid().ToString());
                    TempLocalFileAddr = string.Format("{0}/{1}", m_TempLocalDir, DownInfoTemp.FileName);
                    if (!m_UrlFileNameDict.ContainsKey(DownInfoTemp.UrlName))//加入缓存
                    {
                        m_UrlFileNameDict.Add(DownInfoTemp.UrlName, DownInfoTemp);//创建文件记录
                        lock (this)
                        {
                            XmlDocument XmlDocumentTemp = new XmlDocument();
                            if (File.Exists(m_LogTempFileName))
                            {
                                XmlDocumentTemp.Load(m_LogTempFileName);
                            }
                            // A missing or rootless log gets a new FtpDownList root before the
                            // record is appended.
                            XmlNode XmlRootTemp = XmlFuns.GetRootNode(XmlDocumentTemp);
                            if (XmlRootTemp == null)
                                XmlRootTemp = XmlFuns.CreateRootNode(XmlDocumentTemp, "FtpDownList");
                            XmlNode XmlTemp = XmlFuns.AddChildNode(XmlRootTemp, "OneDown");
                            XmlFuns.AddChildNodeStringEx(XmlTemp, "FileName", DownInfoTemp.FileName);
                            XmlFuns.AddChildNodeStringEx(XmlTemp, "UrlName", DownInfoTemp.UrlName);
                            XmlFuns.AddChildNodeStringEx(XmlTemp, "DownTime", DownInfoTemp.DownTime.ToString("yyyy-MM-dd HH:mm:ss"));                                                       
                            XmlDocumentTemp.Save(m_LogTempFileName);//保存操作记录列表
                        }
                    }
                    // FileMode.Create truncates any file with this name.
                    fs = new FileStream(TempLocalFileAddr, FileMode.Create);//创建打开       
                }
                #endregion

                FtpWebRequest ftpReq = (FtpWebRequest)WebRequest.Create(new Uri(DownFtpAddr));

                if (!string.IsNullOrEmpty(UserName))
                {
                    ftpReq.Credentials = new NetworkCredential(UserName, Pwd);
                }
                // The SIZE request is only used to learn the remote length, and its response is
                // closed before the data request.
                ftpReq.Method = "SIZE";
                ftpResp = (FtpWebResponse)ftpReq.GetResponse();
                long fileSize = ftpResp.ContentLength;
                ftpResp.Close();

                // A temp file longer than the remote file, or older than its last change, holds
                // another version of it, so the download starts again from zero.
                if (StartPoint > 0)
                {
                    // Reuses the credentials of the SIZE request. Example: with a 5 MB temp file
                    // and a 4 MB remote file, StartPoint exceeds fileSize and the download
                    // restarts at 0.
                    FtpWebRequest TimeReq = (FtpWebRequest)WebRequest.Create(DownFtpAddr);
                    TimeReq.Method = WebRequestMethods.Ftp.GetDateTimestamp;
                    TimeReq.Credentials = ftpReq.Credentials;
                    ftpResp = (FtpWebResponse)TimeReq.GetResponse();
                    if (StartPoint > fileSize || ftpResp.LastModified > File.GetLastWriteTime(TempLocalFileAddr))
                    {
                        // FileStream moves a position beyond the new length back to the end, so
                        // writing restarts at offset 0.
                        fs.SetLength(0);
                        StartPoint = 0;
                    }
                    ftpResp.Close();
                }

                // Example: 5,242,880 bytes gives "5MB"; 1,500,000 bytes gives "1.43MB".
                String SizeInfo=string.Format("{0}MB", Math.Round(fileSize / 1048576.0, 2));

                ftpReq = (FtpWebRequest)WebRequest.Create(DownFtpAddr);
                ftpReq.Method = WebRequestMethods.Ftp.DownloadFile;
                // Only the data request has its proxy cleared; the SIZE and timestamp requests
                // keep the default.
                ftpReq.Proxy = null;
                if (!string.IsNullOrEmpty(UserName))
                {
                    ftpReq.Credentials = new NetworkCredential(UserName, Pwd);
                }
                // Asks the server to start sending at StartPoint, which matches the end of the
                // temp file.
                ftpReq.ContentOffset = StartPoint;

                ftpResp = (FtpWebResponse)ftpReq.GetResponse();
                Stream fsrm = ftpResp.GetResponseStream();
                int BufferSize = 102400;
                Byte[] downBuffer = new byte[BufferSize];
                int fillRead = 0;
                long Sum = 0;

                int nCheckCount = 0;
                DateTime RecordTime = DateTime.Now;
                // Example: resuming at 2 MB of an 8 MB file reports "25%" before any data arrives.
                String PercentInfo = String.Format("{0}%", Math.Round((double)StartPoint / fileSize * 100));
                if (DealFun != null)
                    DealFun(1, HandleUrl,SizeInfo, PercentInfo, String.Empty);
                //复制文件数据
                fillRead = fsrm.Read(downBuffer, 0, BufferSize);
                // Sum counts only the bytes received in this call, so the speed excludes the
                // resumed part, while the percent adds StartPoint back.
                Sum = fillRead;
                while (fillRead > 0)//读到流尾
                {
                    nCheckCount++;

                    fs.Write(downBuffer, 0, fillRead);//把数据快写到文件流中
                    // Progress is reported after chunk 1 and every fifth chunk (5, 10, 15 …), and
                    // never when the size came back as 0.
                    if (fileSize > 0 && (nCheckCount == 1 || (nCheckCount % 5 == 0)))
                    {                     
                        PercentInfo = String.Format("{0}%", Math.Round((double)(Sum + StartPoint) / fileSize * 100,2));
                        double TimeUse = new TimeSpan(DateTime.Now.Ticks - RecordTime.Ticks).TotalSeconds;
                        // Skips the speed report when almost no time has passed, which would
                        // otherwise inflate the rate.
                        if (TimeUse > 0.01)
                        {
                            // Example: 1,024,000 bytes in 2 seconds gives 500 kb/s.
                            double Speed=Math.Round(Sum / 1024.0 / TimeUse, 2);
                            if (DealFun != null)
                                DealFun(2, HandleUrl,SizeInfo, PercentInfo, Speed.ToString() + "kb/s");
                        }
                    }

                    fillRead = fsrm.Read(downBuffer, 0, BufferSize);//继续读取数据
                    Sum += fillRead;
                }
                if (DealFun != null)
                    DealFun(3, HandleUrl, SizeInfo, "100%", string.Empty);

                ftpResp.Close();
                fs.Close();

                // The temp file and its record stay in place after the copy, so a later request
                // for the same URL finds them again.
                File.Copy(TempLocalFileAddr, LocalFileAddr, true);

                return true;
            }
            catch
            {
                // Any exception, including one from the callback, closes the streams and returns
                // false, while the record and the partial temp file remain for a later resume.
                if (fs != null)
                    fs.Close();
                if (ftpResp != null)
                    ftpResp.Close();
                return false;
            }
        }
    }
}

/*
 * Keeps a record of partly downloaded segments so they can be resumed: each entry ties a URL,
 * start offset and length to a temp file name and a download time. The constructor creates the
 * directory and loads the XML log at Dir/DownFileNameLog.xml into an in-memory Hashtable. When
 * that map holds more than 50 entries, it then deletes temp files and log nodes older than 30
 * days. Afterwards callers look entries up by key, add new ones to the map with AddItem and append
 * them to the log with SaveFile. These are separate calls, so an entry only survives a restart
 * once SaveFile has run.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.IO;

using MediaWatchService.Engine;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// 断点下载日志处理
    /// </summary>
    public class ContineDownXml
    {
        #region 核心代码
        /// <summary>
        /// Pruning in ClearDirectory starts only when the map holds more than this many entries,
        /// that is 51 or more.
        /// </summary>
        private const int TEMP_COUNT = 50;                                        //保留临时文件个数
        private const string LOGDOWNFILENAME = "DownFileNameLog.xml";             //下载日志
        /// <summary>
        /// Serializes SaveFile so concurrent callers do not interleave their load, append and save
        /// of the same log file.
        /// </summary>
        private object m_LockObj = null;
        /// <summary>
        /// Maps Key strings to HttpDownXmlInfo entries; Init wraps it with Hashtable.Synchronized
        /// so single calls from several download threads are serialized.
        /// </summary>
        private Hashtable m_UrlFileNameDict;
        private string m_TempLocalDir;
        private string m_LogTempFileName;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Dir"></param>
        public ContineDownXml(string Dir)
        {
            m_LockObj = new object();

            Init(Dir);
        }

        /// <summary>
        /// One resumable segment: the URL and byte range identify it, the temp file holds its bytes
        /// and the time drives 30-day pruning.
        /// </summary>
        public class HttpDownXmlInfo
        {
            public string UrlName;                              //下载地址
            public long BegDownIndex;                           //开始位置
            public long DownLength;                             //下载长度

            public string FileName;                             //文件名称
            public DateTime DownTime;                           //下载时间

            /// <summary>
            /// Identity of a segment; for example URL U with start 0 and length 2,400,000 gives
            /// "U,0,2400000", so the same URL split differently yields different keys and does not
            /// reuse those temp files.
            /// </summary>
            public string Key
            {
                get { return this.UrlName + "," + BegDownIndex.ToString() + "," + DownLength.ToString(); }
            }

            /// <summary>
            /// GetXmlItemByKey hands out these copies so callers cannot alter the stored entry.
            /// </summary>
            public HttpDownXmlInfo CloneSelf()
            {
                HttpDownXmlInfo el = new HttpDownXmlInfo();
                el.UrlName = this.UrlName;
                el.BegDownIndex = this.BegDownIndex;
                el.DownLength = this.DownLength;

                el.FileName = this.FileName;
                el.DownTime = this.DownTime;
                return el;
            }
        }

        /// <summary>
        /// 从文件读取
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public HttpDownXmlInfo GetXmlItemByKey(string Key)
        {
            // Returns null for an unknown key, which DownLocalFileStream treats as a new segment
            // needing a new temp file.
            if (m_UrlFileNameDict.ContainsKey(Key))
            {
                HttpDownXmlInfo tInfo = m_UrlFileNameDict[Key] as HttpDownXmlInfo;
                return tInfo.CloneSelf();
            }
            else
                return null;
        }

        /// <summary>
        /// 增加到文件
        /// </summary>
        /// <param name="Item"></param>
        public void AddItem(HttpDownXmlInfo Item)
        {
            // Hashtable.Add throws ArgumentException if the key is already present, so callers
            // check with GetXmlItemByKey first; nothing is written to disk here, SaveFile does
            // that.
            m_UrlFileNameDict.Add(Item.Key, Item);
        }

        /// <summary>
        /// 保存到日志文件
        /// </summary>
        /// <param name="Item"></param>
        public void SaveFile(HttpDownXmlInfo Item)
        {
            lock (m_LockObj)
            {
                // Each call reloads the whole log, appends one OneDown node and rewrites the file,
                // so the file grows by one node per saved segment.
                XmlDocument doc = new XmlDocument();
                if (File.Exists(m_LogTempFileName))
                {
                    doc.Load(m_LogTempFileName);      //加载Xml文件
                }
                //创建根节点
                XmlNode rootNode = XmlFuns.GetRootNode(doc);
                // A missing or empty log gets a fresh FtpDownList root.
                if (rootNode == null) rootNode = XmlFuns.CreateRootNode(doc, "FtpDownList");

                XmlNode OneNode = XmlFuns.AddChildNode(rootNode, "OneDown");
                XmlFuns.AddChildNodeStringEx(OneNode, "FileName", Item.FileName);
                XmlFuns.AddChildNodeStringEx(OneNode, "UrlName", Item.UrlName);
                XmlFuns.AddChildNodeStringEx(OneNode, "BegDownIndex", Item.BegDownIndex.ToString());
                XmlFuns.AddChildNodeStringEx(OneNode, "DownLength", Item.DownLength.ToString());
                // Stored at one-second resolution; LoadCfgFile reads it back for the age check in
                // ClearDirectory.
                XmlFuns.AddChildNodeStringEx(OneNode, "DownTime", Item.DownTime.ToString("yyyy-MM-dd HH:mm:ss"));

                doc.Save(m_LogTempFileName);
            }
        }

        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="FileStr"></param>
        /// <returns></returns>
        private void LoadCfgFile(string FileStr)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(FileStr);

            XmlNode rootNode = XmlFuns.GetRootNode(doc);
            if (rootNode != null)
            {
                // Every child of the root is read as a segment; a missing or unparsable number
                // leaves BegDownIndex or DownLength at 0, because TryParse sets its out value to 0
                // on failure.
                foreach (XmlNode OneNode in rootNode.ChildNodes)
                {
                    HttpDownXmlInfo temItem = new HttpDownXmlInfo();
                    temItem.FileName = XmlFuns.ReadChildNodeStringEx(OneNode, "FileName");
                    temItem.UrlName = XmlFuns.ReadChildNodeStringEx(OneNode, "UrlName");
                    long.TryParse(XmlFuns.ReadChildNodeStringEx(OneNode, "BegDownIndex"), out temItem.BegDownIndex);
                    long.TryParse(XmlFuns.ReadChildNodeStringEx(OneNode, "DownLength"), out temItem.DownLength);
                    temItem.DownTime = XmlFuns.ReadChildNodeDateTimeEx(OneNode, "DownTime");

                    // If the log holds the same key twice, the first node wins and later ones are
                    // ignored.
                    if (!m_UrlFileNameDict.ContainsKey(temItem.Key))
                        m_UrlFileNameDict.Add(temItem.Key, temItem);
                }
            }
        }

        /// <summary>
        /// 清理临时文件，超过50个时删除30天前的文件
        /// </summary>
        private void ClearDirectory()
        {
            // Below the threshold nothing is pruned however old; above it only entries older than
            // 30 days go, so the map may still hold more than 50 afterwards.
            if (m_UrlFileNameDict.Count > TEMP_COUNT)
            {
                //清除缓存目录数超过30天的文件
                List<string> DeleteKeys = new List<string>();
                XmlDocument doc = new XmlDocument();
                doc.Load(m_LogTempFileName);

                // Keys are gathered here and removed after the loop, because changing a Hashtable
                // while enumerating its Values throws InvalidOperationException.
                foreach (object itemValue in m_UrlFileNameDict.Values)
                {
                    HttpDownXmlInfo tInfo = itemValue as HttpDownXmlInfo;
                    if (tInfo == null) continue;
                    // An entry written 31 days before this call is removed; one written 29 days
                    // before is kept.
                    if (tInfo.DownTime < DateTime.Now.AddDays(-30))
                    {
                        DeleteKeys.Add(tInfo.Key);
                        //删除文件
                        if (File.Exists(m_TempLocalDir + "/" + tInfo.FileName))
                            File.Delete(m_TempLocalDir + "/" + tInfo.FileName);
                        //删除日志节点
                        XmlNode OneNode = doc.SelectSingleNode("//OneDown[FileName/@TextValue='" + tInfo.FileName + "']");
                        if (OneNode != null) OneNode.ParentNode.RemoveChild(OneNode);
                    }
                }

                foreach (string key in DeleteKeys)
                {
                    m_UrlFileNameDict.Remove(key);
                }
                // The log is rewritten even when no entry was old enough.
                doc.Save(m_LogTempFileName);
            }
        }
        #endregion
       
        #region 对外开放，项目初始化
        /// <summary>
        /// 初始化，存储路径设置
        /// </summary>
        /// <param name="Dir"></param>
        private void Init(string Dir)
        {
            m_TempLocalDir = Dir;
            // Creating the directory up front lets SaveFile and the segment temp files write into
            // it without further checks.
            if (!Directory.Exists(Dir))
                Directory.CreateDirectory(Dir);

            m_UrlFileNameDict = Hashtable.Synchronized(new Hashtable());
            // For example directory D gives D/DownFileNameLog.xml.
            m_LogTempFileName = string.Format("{0}/{1}", m_TempLocalDir, LOGDOWNFILENAME);
            // With no log yet the map starts empty and nothing is pruned.
            if (File.Exists(m_LogTempFileName))
            {
                this.LoadCfgFile(m_LogTempFileName);

                // Pruned entries leave the map, the disk and the XML log.
                ClearDirectory();
            }
        }

        public string GetTempLocalDir()
        {
            return m_TempLocalDir;
        }

        public string GetLogTempFileName()
        {
            return m_LogTempFileName;
        }

        #endregion
    }
}

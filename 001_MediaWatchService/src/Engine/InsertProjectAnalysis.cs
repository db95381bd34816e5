/*
 * Runs one insert-play job on a thread-pool thread. StartItemTask hands back the instance at once,
 * and the caller polls DealFinished and DealSuccessed and may set AbortOverFlag. A flag file per
 * programme records progress across runs: 0 means download and unzip the programme package, 1
 * means fetch the shared media its XML lists, and 2 means everything is local. Once the flag
 * reaches 2, the job sends an InsertProjectReq down the pipe of the player showing the given
 * screen. While files download, GetFun receives progress callbacks, updates the shared
 * DealerDownInfo, posts progress messages and reports to the server through UploadServerDownInfo.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using MediaWatchService.ServerProtocol;
using MediaWatchService.ClientProtocol;
using ICSharpCode.SharpZipLib.Zip;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// Per-job state lives in the instance fields, which the worker thread writes and the caller
    /// reads through the properties near the end of the class.
    /// </summary>
    public class InsertProjectAnalysis
    {
        /// <summary>
        /// Input for one job: which programme to fetch, which screen's player should play it, and
        /// the play count, which is passed on unchanged as PlayTime in the InsertProjectReq.
        /// </summary>
        public class InsertProjectInfo
        {
            /// <summary>
            /// 插播节目编号
            /// </summary>
            public long ItemId;
            /// <summary>
            /// 屏幕编码
            /// </summary>
            public string ScreenCode;
            /// <summary>
            /// 播放次数
            /// </summary>
            public int PlayTime;
        }
        /// <summary>
        /// 开始下载插播的节目
        /// </summary>
        /// <param name="Ipi"></param>
        public static InsertProjectAnalysis StartItemTask(InsertProjectInfo Ipi)
        {
            InsertProjectAnalysis ana = new InsertProjectAnalysis();
            // AnalyAllAlongItem runs on a pool thread with Ipi as its state object, so all
            // downloading happens off the calling thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ana.AnalyAllAlongItem), Ipi);
            // The instance is returned before the work starts; the caller learns the outcome only
            // by polling DealFinished and DealSuccessed.
            return ana;
        }
        /// <summary>
        /// 上次上报服务器下载状况的时间
        /// </summary>
        private DateTime m_LastUploadTime = DateTime.MinValue;
        /// <summary>
        /// 是否下载时,主动取消
        /// </summary>
        private bool m_AbortOverFlag = false;
        /// <summary>
        /// 当前下载状态实时信息
        /// </summary>
        private DealerDownInfo m_DealDownInfo = null;
        /// <summary>
        /// 节目处理是否完成
        /// </summary>
        private bool m_DealFinished = false;
        /// <summary>
        /// 节目处理是否成功
        /// </summary>
        private bool m_DealSuccessed = false;

        public InsertProjectAnalysis()
        {
            // Only the container is created here. Its WaitingItems and DealerItem are filled at
            // the start of AnalyAllAlongItem, before any download can call GetFun.
            this.m_DealDownInfo = new DealerDownInfo();
        }

        /// <summary>
        /// 将正在下载插播节目的进度上报给服务器 
        /// 进度 等待的插播节目编号 正在下载的插播节目编号 正在下载的文件名 已经下完完了的文件名
        /// </summary>
        private void UploadServerDownInfo(bool isEmpty)
        {
            // A fresh request is built on each call. With isEmpty true, it goes out carrying only
            // what its constructor sets; AnalyAllAlongItem sends it that way once all media is
            // local.
            DownloadStateUpReq UpdateInfo = new DownloadStateUpReq();

            // Takes a snapshot of the live state at the moment GetFun calls in: the speed, the
            // waiting programme ids, the current programme's waiting and finished file names, and
            // the per-file sizes.
            if (!isEmpty)
            {
                UpdateInfo.DownloadSpeed = this.m_DealDownInfo.DownloadSpeed;

                foreach (long ItemId in this.m_DealDownInfo.WaitingItems)
                {
                    UpdateInfo.WaitingItemsList.Add(ItemId);
                }
                UpdateInfo.DownloadingItem.ItemId = this.m_DealDownInfo.DealerItem.ItemId;

                foreach (string sWaiting in this.m_DealDownInfo.DealerItem.WaitingFiles)
                {
                    UpdateInfo.DownloadingItem.WaitingFilesList.Add(sWaiting);
                }

                foreach (string sFinfish in this.m_DealDownInfo.DealerItem.FinishedFiles)
                {
                    UpdateInfo.DownloadingItem.FinishFilesList.Add(sFinfish);
                }

                // DealerFiles holds the single entry that GetFun overwrites, so this adds one
                // DownloadingFileInfo for the file being fetched. For example: name
                // /itm/itm-42.dsis, size 2048, 512 downloaded.
                for (int i = 0; i < this.m_DealDownInfo.DealerItem.DealerFiles.Count; i++)
                {
                    DownloadingFileInfo dfi = new DownloadingFileInfo();
                    dfi.FileName = this.m_DealDownInfo.DealerItem.DealerFiles[i].FileName;
                    dfi.FileSize = this.m_DealDownInfo.DealerItem.DealerFiles[i].FileSize;
                    dfi.DownloadedSize = this.m_DealDownInfo.DealerItem.DealerFiles[i].DownedSize;
                    UpdateInfo.DownloadingItem.DownloadingFileList.Add(dfi);
                }
            }

            ProtocolRespBase RespMsg = null;
            // The reply is parsed into RespMsg, and the return code picks one of the branches
            // below. Each branch only logs at debug level and posts the same formatted text with a
            // different description, so a non-success code does not interrupt the download.
            int Flag = HttpRequestService.ReqHttpXmlPack(UpdateInfo, ref RespMsg);
            if (Flag == ServerResponseCode.SUCCESS)
            {
                // A success code with a response of another type falls to the else branch and is
                // reported as a wrong packet type.
                DownloadStateUpResp BackResp = RespMsg as DownloadStateUpResp;
                if (BackResp != null)
                {
                    string sShowInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", UpdateInfo.Tid, Flag, "上报下载情况,返回码" + BackResp.RespCode);
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sShowInfo);
                    MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfInfo, sShowInfo);
                }
                else
                {
                    string sShowInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", UpdateInfo.Tid, Flag, "上报下载情况,错误的包类型");
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sShowInfo);
                    MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfInfo, sShowInfo);
                }
            }
            else if (Flag == ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT)
            {
                string sShowInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", UpdateInfo.Tid, Flag, "上报下载情况,无法连接服务器");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sShowInfo);
                MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfInfo, sShowInfo);
            }
            else if (Flag == ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND)
            {
                string sShowInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", UpdateInfo.Tid, Flag, "上报下载情况,解析XML无法找到TID");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sShowInfo);
                MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfInfo, sShowInfo);
            }
            else if (Flag == ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR)
            {
                string sShowInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", UpdateInfo.Tid, Flag, "上报下载情况,无法解析XML");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sShowInfo);
                MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfInfo, sShowInfo);
            }
            else if (Flag == ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR)
            {
                string sShowInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", UpdateInfo.Tid, Flag, "上报下载情况,未知错误-4");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sShowInfo);
                MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfInfo, sShowInfo);
            }
            else
            {
                string sShowInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", UpdateInfo.Tid, Flag, "上报下载情况,未知错误");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sShowInfo);
                MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfInfo, sShowInfo);
            }
        }

        /// <summary>
        /// 了解指定插播节目ID的处理状态,如果下载标志文件不存在 则会返回0
        /// </summary>
        /// <param name="FlagFileName"></param>
        /// <returns>0:需要下载节目文件;1:节目文件已下载;2:已处理完成</returns>
        private int GetMustAnalysisItem(string FlagFileName)
        {
            // A missing flag file means nothing has been done yet, so 0 starts the job from the
            // package download.
            int NeedDeal = 0;
            if (File.Exists(FlagFileName))
            {
                NeedDeal = ReadDealFlag(FlagFileName);
            }
            return NeedDeal;
        }

        /// <summary>
        /// 子线程分析和下载整个节目以及大素材
        /// </summary>
        /// <param name="OProjectInfo"></param>
        private void AnalyAllAlongItem(object OProjectInfo)
        {
            // A state object of the wrong type ends the job as finished but not successful.
            InsertProjectInfo Ipi = OProjectInfo as InsertProjectInfo;
            if (Ipi == null)
            {
                this.m_DealFinished = true;
                return;
            }

            // Read once here for the package URL; AnalysisProject and GetFun each read it again
            // themselves.
            string DownUrl = GlobeInstances.SessionDataInstance().UseFulDownUrl;
            // Per-programme folder and flag file. For example, ItemId 42 gives
            // <ItemRootPath>itm-42/DealerFlag.txt, inside the same folder the package for 42
            // unzips into.
            string FlagFileName = string.Format("{0}itm-{1}/DealerFlag.txt", GlobeVar.ItemRootPath, Ipi.ItemId);
            int NeedDeal = GetMustAnalysisItem(FlagFileName);
            // Everything is already local from an earlier run, so only the play command is sent.
            if (NeedDeal == 2)
            {
                // Looks up the player by screen code. Null means no player is online for that
                // screen; this is logged but the job still counts as successful below.
                PlayerSession.PlayerInfo pi = GlobeInstances.PlayerSessionInstance().GetLinePlayInfo(Ipi.ScreenCode);
                if (pi != null)
                {
                    InsertProjectReq Ipr = new InsertProjectReq();
                    Ipr.ScreenCode = Ipi.ScreenCode;
                    Ipr.ProjectId = Ipi.ItemId;
                    Ipr.PlayTime = Ipi.PlayTime;
                    // Only a successful pipe send is logged; either way the job ends as
                    // successful.
                    if (ClassPipe.SendProData(pi.PipeName, Ipr))
                    {
                        string sShowInfo = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}", Ipr.Tid, Ipr.ScreenCode, pi.PipeName, "发送客户端插播节目指令" + Ipi.ItemId.ToString());
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, sShowInfo);
                        MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfImportant, sShowInfo);
                    }
                }
                else
                {
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "AnalyAllAlongItem:插播节目时,播放器不在线屏幕号:" + Ipi.ScreenCode);
                }
                this.m_DealSuccessed = true;
                this.m_DealFinished = true;
                return;
            }

            // GetFun and UploadServerDownInfo dereference WaitingItems and DealerItem without
            // checks, so both must exist before the first download starts.
            if (m_DealDownInfo.WaitingItems == null)
            {
                m_DealDownInfo.WaitingItems = new List<long>();
            }
            if (m_DealDownInfo.DealerItem == null)
            {
                m_DealDownInfo.DealerItem = new DealerDownLoadOne();
            }
            m_DealDownInfo.DealerItem.ItemId = Ipi.ItemId;

            // Flag 1 skips this block: the package is already unzipped and only the shared media
            // still needs checking.
            if (NeedDeal == 0)
            {
                // Local and remote names for the package. For example, ItemId 42 gives
                // <ItemRootPath>itm-42.dsis and <base>/itm/itm-42.dsis. UnZip extracts it into
                // <ItemRootPath>itm-42, where AnalysisProject expects itm-42.xml.
                string ItemFile = string.Format("{0}itm-{1}.dsis", GlobeVar.ItemRootPath, Ipi.ItemId);
                string ItemDownFile = string.Format("{0}/itm/itm-{1}.dsis", DownUrl, Ipi.ItemId);

                // One DownOneFileInfo slot is enough because GetFun writes index 0 with whichever
                // file is downloading. Without this slot, GetFun's first callback would have no
                // entry to write to.
                m_DealDownInfo.DealerItem.DealerFiles = new List<DownOneFileInfo>();
                m_DealDownInfo.DealerItem.DealerFiles.Add(new DownOneFileInfo());
                m_DealDownInfo.DealerItem.WaitingFiles = new List<string>();
                m_DealDownInfo.DealerItem.FinishedFiles = new List<string>();

                if (GlobeInstances.HttpDownInstance().DownloadFile(ItemDownFile, ItemFile, GetFun))
                {
                    try
                    {
                        // An exception from extraction ends the job unsuccessfully with the flag
                        // still at 0, so a later run downloads the package again.
                        UnZip(ItemFile);
                    }
                    catch (Exception ex)
                    {
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, ex.Message + ex.StackTrace);
                        this.m_DealFinished = true;
                        return;
                    }
                    // Flag 1 is written only after extraction completes, so an interrupted unzip
                    // is not mistaken for a finished one.
                    UpdateDealFlag(FlagFileName, 1);
                }
                else
                {
                    // A failed package download leaves the flag file untouched and ends the job
                    // unsuccessfully.
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "下载节目文件出错" + ItemDownFile);
                    this.m_DealFinished = true;
                    return;
                }
            }
            // Runs both for flag 0 (package just unzipped) and flag 1 (left by a run that stopped
            // during the media download).
            if (AnalysisProject(Ipi.ItemId))
            {
                // Flag 2 sends later runs straight to the play command; an empty progress report
                // is then sent to the server.
                UpdateDealFlag(FlagFileName, 2);
                UploadServerDownInfo(true);
            }
            else
            {
                // The flag stays at 1, so a later run skips the package and retries only the
                // media.
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "插播时,下载节目大素材出错,节目编号:" + Ipi.ItemId.ToString());
                this.m_DealFinished = true;
                return;
            }

            // Same play command as the flag-2 path, sent now that all media is local.
            PlayerSession.PlayerInfo pi2 = GlobeInstances.PlayerSessionInstance().GetLinePlayInfo(Ipi.ScreenCode);
            if (pi2 != null)
            {
                InsertProjectReq Ipr = new InsertProjectReq();
                Ipr.ScreenCode = Ipi.ScreenCode;
                Ipr.ProjectId = Ipi.ItemId;
                Ipr.PlayTime = Ipi.PlayTime;
                if (ClassPipe.SendProData(pi2.PipeName, Ipr))
                {
                    string sShowInfo = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}", Ipr.Tid, Ipr.ScreenCode, pi2.PipeName, "发送客户端插播节目指令" + Ipi.ItemId.ToString());
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, sShowInfo);
                    MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfImportant, sShowInfo);
                }
            }
            else
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "AnalyAllAlongItem:插播节目时,播放器不在线屏幕号:" + Ipi.ScreenCode);
            }

            this.m_DealSuccessed = true;
            this.m_DealFinished = true;
        }

        /// <summary>
        /// 分析XML配置文件 得到节目用到的共享素材 并下载用到的文件资源
        /// </summary>
        /// <param name="ItemId"></param>
        private bool AnalysisProject(long ItemId)
        {
            // This is the path produced by UnZip; for example, ItemId 42 gives
            // <ItemRootPath>itm-42/itm-42.xml.
            string XmlFileName = string.Format("{0}itm-{1}/itm-{1}.xml", GlobeVar.ItemRootPath, ItemId);
            // A missing file, an XML parse error, or a missing HtmlItem or ShareRaws node each
            // return false, which leaves the flag at 1.
            if (!File.Exists(XmlFileName)) return false;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(XmlFileName);
            }
            catch (XmlException)
            {
                return false;
            }

            XmlNode RootNode = doc.DocumentElement;
            if (RootNode == null) return false;

            XmlNode HtmlNode = XmlFuns.FindChildNode(RootNode, "HtmlItem");
            if (HtmlNode == null) return false;

            XmlNode ShareResourceNode = XmlFuns.FindChildNode(HtmlNode, "ShareRaws");
            if (ShareResourceNode == null) return false;

            // Lists are rebuilt from scratch, so state left from the package download does not
            // carry into the media report. The single DealerFiles slot is again the one GetFun
            // writes.
            m_DealDownInfo.DealerItem.FinishedFiles = new List<string>();
            m_DealDownInfo.DealerItem.WaitingFiles = new List<string>();
            m_DealDownInfo.DealerItem.DealerFiles = new List<DownOneFileInfo>();
            m_DealDownInfo.DealerItem.DealerFiles.Add(new DownOneFileInfo());

            // The first pass only sorts each listed file into waiting or finished by whether it
            // exists locally, so progress reports show the full list before any download starts.
            foreach (XmlNode node in ShareResourceNode.ChildNodes)
            {
                // The node text is appended verbatim to the folder above the startup path here and
                // to the base URL below. For example, /raw/a.mp4 gives <startup>/../raw/a.mp4 and
                // <base>/raw/a.mp4.
                string sLocalFile = Application.StartupPath + "/.." + node.InnerText;
                if (!File.Exists(sLocalFile))
                {
                    m_DealDownInfo.DealerItem.WaitingFiles.Add(node.InnerText);
                }
                else
                {
                    m_DealDownInfo.DealerItem.FinishedFiles.Add(node.InnerText);
                }
            }

            // The second pass downloads the missing files one by one, in document order.
            foreach (XmlNode node in ShareResourceNode.ChildNodes)
            {
                string sLocalFile = Application.StartupPath + "/.." + node.InnerText;
                //素材路径不能离开共享目录
                if (!ChannelAnalysis.IsInsideFolder(Application.StartupPath + "/..", sLocalFile))
                    continue;
                // Reached only for paths inside the shared folder; skipped entries stay in
                // WaitingFiles from the first pass.
                if (!File.Exists(sLocalFile))
                {
                    string sLocalDir = Path.GetDirectoryName(sLocalFile);
                    // Creates any nested folders named by the media path before the file is
                    // written into them.
                    if (!Directory.Exists(sLocalDir)) Directory.CreateDirectory(sLocalDir);
                    string sDownURL = GlobeInstances.SessionDataInstance().UseFulDownUrl;
                    string sDownPath = sDownURL + node.InnerText;

                    // On success the name moves from waiting to finished, and the next progress
                    // report reflects this.
                    if (GlobeInstances.HttpDownInstance().DownloadFile(sDownPath, sLocalFile, GetFun))
                    {
                        m_DealDownInfo.DealerItem.FinishedFiles.Add(node.InnerText);
                        m_DealDownInfo.DealerItem.WaitingFiles.Remove(node.InnerText);
                    }
                    else
                    {
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "插播时,下载大素材出错," + sDownPath);
                        // The first failed download stops the loop. Files fetched so far stay on
                        // disk and are counted as finished by the first pass of the next run.
                        return false;
                    }
                }
            }
            // Also returns true when ShareRaws has no children or every listed file already
            // exists.
            return true;
        }

        /// <summary>
        /// 解压文件到同名目录,完成后删除压缩文件.
        /// </summary>
        /// <param name="zipFilePath">需要解压的文件路径</param>
        private void UnZip(string zipFilePath)
        {
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFilePath)))
            {
                ZipEntry theEntry;
                // The extraction folder is the path minus its last extension; for example,
                // .../itm-42.dsis gives .../itm-42.
                string unZipDir = zipFilePath.Substring(0, zipFilePath.LastIndexOf("."));
                if (!Directory.Exists(unZipDir))
                    Directory.CreateDirectory(unZipDir);
                // The trailing separator on the root keeps the prefix test below from accepting a
                // sibling folder such as .../itm-42x.
                string unZipRoot = Path.GetFullPath(unZipDir);
                if (!unZipRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    unZipRoot += Path.DirectorySeparatorChar;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string directoryName = theEntry.Name;
                    //检查文件或目录路径是否合法
                    string pathToCreate;
                    // Entry names are joined with a backslash; GetFullPath below normalises the
                    // result before it is compared.
                    if (!unZipDir.EndsWith("\\"))
                        pathToCreate = unZipDir + "\\" + directoryName;
                    else
                        pathToCreate = unZipDir + directoryName;
                    //检查目录是否存在,不存在则创建
                    if (pathToCreate == string.Empty)
                    {
                        continue;
                    }
                    // Entries whose resolved path falls outside the extraction folder, for example
                    // names containing .. segments, are skipped without writing anything.
                    if (!Path.GetFullPath(pathToCreate).StartsWith(unZipRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // The parent folder is created for each accepted entry; directory entries stop
                    // after that because they carry no data.
                    if (!Directory.Exists(Path.GetDirectoryName(pathToCreate)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(pathToCreate));
                    }
                    if (!theEntry.IsFile)
                        continue;
                    //执行到此,文件信息合法,需要解压到指定路径
                    using (FileStream streamWriter = File.Create(pathToCreate))//创建解压到本地的文件
                    {
                        // Copies the current entry in 2048-byte chunks until Read returns 0, which
                        // marks the end of that entry rather than the end of the whole archive.
                        int nSize = 2048;
                        byte[] data = new byte[2048];
                        //循环取出压缩文件里每一块内容,写入本地文件                   
                        while (true)
                        {
                            nSize = s.Read(data, 0, data.Length);
                            if (nSize > 0)
                                streamWriter.Write(data, 0, nSize);
                            else
                                break;
                        }
                    }
                }
            }
            // The package is deleted only after the using block has closed the stream. If
            // extraction throws, this line is not reached and the package stays on disk.
            System.IO.File.Delete(zipFilePath.ToString());
        }

        /// <summary>
        /// 读取处理标志文件内部的状态,用于获取插播节目的处理状态
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        private int ReadDealFlag(string FileName)
        {
            FileStream fsFlag = null;
            StreamReader srFlag = null;
            int DealFlag = 0;
            try
            {
                fsFlag = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                srFlag = new StreamReader(fsFlag);
                srFlag.BaseStream.Seek(0, SeekOrigin.Begin);
                // Only the first line counts. An empty file yields null, which is treated as empty
                // text, and TryParse leaves DealFlag at 0 for empty or non-numeric text, so the
                // package is downloaded again.
                string Line = srFlag.ReadLine();
                if (Line == null) Line = string.Empty;
                int.TryParse(Line.Trim(), out DealFlag);
                return DealFlag;
            }
            catch (Exception ex)
            {
                // Read errors are logged and also yield 0.
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, ex.Message + ex.StackTrace);
                return DealFlag;
            }
            finally
            {
                if (srFlag != null)
                    srFlag.Close();
                if (fsFlag != null)
                    fsFlag.Close();
            }
        }

        /// <summary>
        /// 更新插播节目处理标志文件内容
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="Flag"></param>
        private void UpdateDealFlag(string FileName, int Flag)
        {
            FileStream fsFlag = null;
            StreamWriter swFlag = null;
            try
            {
                // OpenOrCreate does not truncate the file: the new digit and newline overwrite its
                // start, which matches the old content length for the single-digit flags 1 and 2.
                fsFlag = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.Write);
                swFlag = new StreamWriter(fsFlag);
                swFlag.WriteLine(Flag.ToString());
            }
            catch (Exception ex)
            {
                // A write failure is only logged; the flag keeps its previous value and the next
                // run repeats the step.
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, ex.Message + ex.StackTrace);
                return;
            }
            finally
            {
                // Closing the writer flushes the buffered digit to the file before the stream
                // itself is closed.
                if (swFlag != null)
                    swFlag.Close();
                if (fsFlag != null)
                    fsFlag.Close();
            }
        }

        /// <summary>
        /// 用于获取HTTP下载的状态,下载过程中 会按进度回调 包括文件接收和发送接收 名称 大小 已经接收的大小。
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="DownPath"></param>
        /// <param name="Size"></param>
        /// <param name="SpeedInfo"></param>
        /// <param name="DownSize"></param>
        private void GetFun(int Type, string DownPath, long Size, string SpeedInfo, long DownSize)
        {
            // Strips the download base from the path so only the relative name is stored; for
            // example, <base>/itm/itm-42.dsis gives /itm/itm-42.dsis. DownPath must start with the
            // same base that UseFulDownUrl returns.
            string DownUrl = GlobeInstances.SessionDataInstance().UseFulDownUrl;
            string Name = DownPath.Substring(DownUrl.Length, DownPath.Length - DownUrl.Length);
            // Overwrites the single slot on each call, so reports show only the file currently
            // downloading.
            this.m_DealDownInfo.DealerItem.DealerFiles[0].FileName = Name;
            this.m_DealDownInfo.DealerItem.DealerFiles[0].FileSize = Size;
            this.m_DealDownInfo.DealerItem.DealerFiles[0].DownedSize = DownSize;
            if (string.IsNullOrEmpty(SpeedInfo))
            {
                this.m_DealDownInfo.DownloadSpeed = 0;
            }
            else
            {
                // Takes the number before Kb/s; for example, 128.5Kb/s gives 128.5. An unparsable
                // prefix sets the speed to 0 through TryParse.
                float.TryParse(SpeedInfo.Substring(0, SpeedInfo.IndexOf("Kb/s")), out this.m_DealDownInfo.DownloadSpeed);
            }

            // Type 2 posts a progress line with a percentage; for example, 512 of 2048 bytes gives
            // 25%. Other types post an empty progress message.
            if (Type == 2)
            {
                string Info = string.Format("等待处理的节目个数:{0},正在下载的节目编号:{1},正在下载的文件:{2}",
                    this.m_DealDownInfo.WaitingItems.Count, this.m_DealDownInfo.DealerItem.ItemId, Name + ",进度:" + Math.Round(DownSize * 1.0 / Size * 100, 2) + "%,平均速度:" + SpeedInfo);
                MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfProgress, Info);
            }
            else
            {
                MessageInfoClass.PostSelfMessage((int)MessageTypes.PopMessageOfProgress, string.Empty);
            }
            // The abort flag is set by the caller through AbortOverFlag. Throwing here, inside the
            // callback, unwinds out through the download call in progress.
            if (this.m_AbortOverFlag)
            {
                throw new Exception("主动强制终止");
            }
            // Reports when the callback type is 3 or more than 30 seconds have passed since the
            // last report. m_LastUploadTime starts at MinValue, so the first callback of a job
            // reports.
            if ((Type == 3 || DateTime.Now.AddSeconds(-30) > this.m_LastUploadTime))
            {
                UploadServerDownInfo(false);
                this.m_LastUploadTime = DateTime.Now;
            }
        }
        /// <summary>
        /// 处理节目是否完成
        /// </summary>
        public bool DealFinished
        {
            // Each return in AnalyAllAlongItem sets this first, on success and on failure alike.
            get
            {
                return this.m_DealFinished;
            }
        }
        /// <summary>
        /// 处理节目是否成功,如果失败由于已经存在节目的下载目录 如果再次使用线程下载 可能会出问题 所以使用布尔参数表示希望结束
        /// </summary>
        public bool DealSuccessed
        {
            // True only after the play-command step, whether or not the player was online.
            get
            {
                return this.m_DealSuccessed;
            }
        }

        /// <summary>
        /// 设置强制中止处理标志,在下载时设置是实际的逻辑
        /// </summary>
        public bool AbortOverFlag
        {
            // Write-only. GetFun checks it on each progress callback, so it takes effect only
            // while a download is running.
            set
            {
                this.m_AbortOverFlag = value;
            }
        }

        /// <summary>
        /// 已下载文件信息信息
        /// </summary>
        public class DownOneFileInfo
        {
            /// <summary>
            /// The name relative to the download base, the total size and the bytes received so
            /// far, all written by GetFun.
            /// </summary>
            public string FileName;
            public long FileSize;
            public long DownedSize;
        }
        /// <summary>
        /// 表示单一节目的处理情况
        /// </summary>
        public class DealerDownLoadOne
        {
            /// <summary>
            /// 当前处理节目编号
            /// </summary>
            public long ItemId;
            /// <summary>
            /// 比等待处理的列表
            /// </summary>
            public List<string> WaitingFiles = null;
            /// <summary>
            /// 已经处理的列表
            /// </summary>
            public List<string> FinishedFiles = null;
            /// <summary>
            /// 下载文件信息列表
            /// </summary>
            public List<DownOneFileInfo> DealerFiles = null;
        }
        /// <summary>
        /// 当前下载处理状态
        /// </summary>
        public class DealerDownInfo
        {
            /// <summary>
            /// 当前下载速度
            /// </summary>
            public float DownloadSpeed;
            /// <summary>
            /// 需要插播等候处理的节目信息
            /// </summary>
            public List<long> WaitingItems = null;
            /// <summary>
            /// 当前正在处理的文件信息
            /// </summary>
            public DealerDownLoadOne DealerItem = null;
        }
    }
}

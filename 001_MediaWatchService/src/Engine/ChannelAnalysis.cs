/*
 * Prepares one channel's schedule for local playback on a thread-pool worker. It downloads the
 * channel definition, then for each time step downloads, unzips and scans every referenced item
 * and fetches that item's shared material files. A per-item DealerFlag.txt (0 absent, 1 package
 * unpacked, 2 materials complete) lets later runs skip or resume items. Each step whose items are
 * all ready is appended to a local chn-{id}.xml that starts empty, and the players on the channel
 * are notified at most every five minutes and after the last step. Download progress flows through
 * the GetFun callback into m_DealDownInfo, which is reported to the server, while callers poll
 * DealFinished and DealSuccessed and may set AbortOverFlag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using IdOrder = MediaWatchService.Engine.CommonTools.IdOrder;
using MediaWatchService.ServerProtocol;
using MediaWatchService.ClientProtocol;
using System.Drawing;

namespace MediaWatchService.Engine
{
    /*
     * 频道分析类
     * 1.频道里面的所有节目包括已经播放和没有播放完成的节目,每个节目里面包括大文件和小文件,但到最近重播之前时,大文件是已经全部准备好的
     * 没有必要显示下载进度，因为一旦下载完成，数据将直接使用，直到最后重播之前的时刻
     * 正在播放的节目其大文件将在他播放同时进行下载,本次下载没有下完,下次重播或者推送开始播放时继续下载.
     * 2.由于在下载推送数据之前将播放进度文件播放中断可能性会比较大,为了节省时间,在程序启动时将播放进度文件根据联网状态进行区分
     * 如果已经联网强制完整下载频道文件即可,不考虑重播问题
     * 如果已经失去联网,则口重播播放
     * 而此时的播放进度表将发挥出作用
     * 发生突变之时天网授权文件的现用频道将发生变动会依据播放进度表立即进行转换
     * 3.要考虑的一种情况是,如果播放进度文件已经走到当次播放进度后面,那么将不在下载联网数据,
     * 从播放进度开始将作为节目播放的起点位置,会使用播放进度列表作为数据准备起点,并更新播放进度信息文件
     * 4.整个下载过程遵循先下载小文件,后下载大文件规律,尽量满足满时间下载小文件
     * 
     */
    public  class  ChannelAnalysis
    {
        public class  InsertProjectInfo
        {
            public long   ItemId;
            public string ScreenCode;     //关键字为空时会通知给所有的客户端播放
            public int PlayTime;           //插播的时间长度
        }
        //一个播放条带,包括一个时间区域,和一系列节目
        public class ChanelStep
        {
            public DateTime BegTime;  //开始时间
            public DateTime EndTime;  //结束时间
            public List<long> Items = new List<long>();  //节目数组
        }
        /// <summary>
        /// Progress of the one file currently transferring; GetFun overwrites it on each callback
        /// and UploadServerDownInfo copies it into the server report.
        /// </summary>
        public class      DownOneFileInfo
        { 
            public string FileName;          //下载的文件名称
            public long FileSize;           //文件总大小
            public long DownedSize;         //已经下载的大小
        }

        /// <summary>
        /// Per-item download state; the three lists start null and are created by AnalyAllItem or
        /// AnalysisProject before any download begins, so code reading them must run after that.
        /// </summary>
        public class      DealerDownLoadOne
        {
            public long ItemId;                                               //节目ID编号
            public List<string> WaitingFiles = null;                          //节目包含的等待下载的文件列表
            public List<string> FinishedFiles = null;                         //节目包含的已经下载完的文件列表
            public List<DownOneFileInfo> DealerFiles = null;                  //处理的节目, 当前正在处理的文件，最大支持1个素材文件，一次处理处理一个，包括大素材文件在内
        }
        /// <summary>
        /// Whole-channel status shared by the worker, GetFun and the server report, and exposed to
        /// callers through CurrentStateInfo.
        /// </summary>
        public  class      DealerDownInfo
        {
            //处理的频道，所有的文件
            public float  DownloadSpeed;                                      //当前下载处理的速度
            public List<long> WaitingItems = null;                            //还没有处理的节目                   
            public DealerDownLoadOne DealerItem = null;                       //如果没有分析过子节目结构，该域将为空
        }

        private long                m_ChanelId;                             //处理的频道ID
        private DateTime            m_LastUploadTime = DateTime.MinValue;   //上次上报请求的时间
        /// <summary>
        /// Set from another thread through AbortOverFlag; checked before each step in
        /// DisAnalysisChanel and inside every GetFun callback.
        /// </summary>
        private bool                m_AbortOverFlag = false;                //用户强行结束
        /// <summary>
        /// Set true on every exit path of DisAnalysisChanel, failures and exceptions included,
        /// together with FinishedTime; m_DealSuccessed is set only when all steps succeed or the
        /// channel has no steps.
        /// </summary>
        private bool                m_DealFinished  = false;                //任务是否处理完毕
        private bool                m_DealSuccessed = false;                //任务是否处理成功
        private   DealerDownInfo    m_DealDownInfo = null;                  //当前处理过程信息
        /// <summary>
        /// Starts as construction time and is overwritten when the task ends, so it means
        /// completion time only once DealFinished is true.
        /// </summary>
        public    DateTime          FinishedTime = DateTime.Now;            //结束时间

        /****************************************************************************************/
        /*
         * 新建一个任务
         */
        public static ChannelAnalysis StartChanelTask(long ChanelId)
        {
            // The instance is returned before any work runs; progress is observed only through the
            // properties at the end of the class.
            ChannelAnalysis CurrentChannel = new ChannelAnalysis(ChanelId);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CurrentChannel.DisAnalysisChanel));
            return CurrentChannel;
        }

        //Only for instances
        public ChannelAnalysis(long ChanelId)
        {
            m_ChanelId = ChanelId;
            m_DealDownInfo = new DealerDownInfo();
        }

        /*
         * 上报服务器下载情况
         */
        private void UploadServerDownInfo(bool isEmpty)
        {
            // With isEmpty true the request is sent with nothing filled in, which
            // DisAnalysisChanel uses as the final report after the last step.
            DownloadStateUpReq Req = new DownloadStateUpReq();
            if (!isEmpty)
            {
                // Requires WaitingItems, DealerItem and its three lists to be non-null; this holds
                // when called from GetFun because the lists are created before any download
                // starts.
                Req.DownloadSpeed = m_DealDownInfo.DownloadSpeed;
                foreach (long item in m_DealDownInfo.WaitingItems)
                {
                    Req.WaitingItemsList.Add(item);
                }

                Req.DownloadingItem.ItemId = m_DealDownInfo.DealerItem.ItemId;
                foreach (string item in m_DealDownInfo.DealerItem.WaitingFiles)
                {
                    Req.DownloadingItem.WaitingFilesList.Add(item);
                }

                foreach (string item in m_DealDownInfo.DealerItem.FinishedFiles)
                {
                    Req.DownloadingItem.FinishFilesList.Add (item);
                }

                for (int i = 0; i < m_DealDownInfo.DealerItem.DealerFiles.Count; i++)
                {
                    DownloadingFileInfo DfInfo = new DownloadingFileInfo();
                    DfInfo.FileName = m_DealDownInfo.DealerItem.DealerFiles[i].FileName;
                    DfInfo.FileSize = m_DealDownInfo.DealerItem.DealerFiles[i].FileSize;
                    DfInfo.DownloadedSize = m_DealDownInfo.DealerItem.DealerFiles[i].DownedSize;

                    Req.DownloadingItem.DownloadingFileList.Add(DfInfo);
                }
            }

            ProtocolRespBase RespBase = null;
            // Every outcome below only logs and posts a status message; nothing is retried or
            // returned, so a failed report does not affect the download itself.
            int GetRet = HttpRequestService.ReqHttpXmlPack(Req, ref RespBase);
            if (GetRet == ConstDef.SERVER_HTTPREQ_RETURN_OK)
            {
                DownloadStateUpResp StateUpResp = RespBase as DownloadStateUpResp;
                if (StateUpResp != null)
                {
                    string Content = string.Format("TID:{0},请求返回:{1},详细说明:{2}", Req.Tid, GetRet, "上报下载情况,返回码" + StateUpResp.RespCode);
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, Content);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, Content);
                }
                else
                {
                    string Content = string.Format("TID:{0},请求返回:{1},详细说明:{2}", Req.Tid, GetRet, "上报下载情况,错误的包类型");
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, Content);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, Content);
                }
            }
            else if (GetRet == ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT)
            {
                string Content = string.Format("TID:{0},请求返回:{1},详细说明:{2}", Req.Tid, GetRet, "上报下载情况,无法连接服务器");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, Content);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, Content);
            }
            else if (GetRet == ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND)
            {
                string Content = string.Format("TID:{0},请求返回:{1},详细说明:{2}", Req.Tid, GetRet, "上报下载情况,解析XML无法找到TID");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, Content);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, Content);
            }
            else if (GetRet == ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR)
            {
                string Content = string.Format("TID:{0},请求返回:{1},详细说明:{2}", Req.Tid, GetRet, "上报下载情况,无法解析XML");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, Content);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, Content);
            }
            else if (GetRet == ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR)
            {
                string Content = string.Format("TID:{0},请求返回:{1},详细说明:{2}", Req.Tid, GetRet, "上报下载情况,未知错误-4");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, Content);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, Content);
            }
            else
            {
                string Content = string.Format("TID:{0},请求返回:{1},详细说明:{2}", Req.Tid, GetRet, "上报下载情况,未知错误");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, Content);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, Content);
            }
        }
        /*
         * 根据频道文件加载频道步骤
         */
        private List<ChanelStep> GetStepsLoadChanelFile(string ChanelFile)
        {
            // A missing file or missing root, Channel or Steps node yields an empty list rather
            // than null; malformed XML makes Doc.Load throw, which DisAnalysisChanel's catch
            // handles.
            List<ChanelStep> Steps = new List<ChanelStep> ();
            if (!File.Exists(ChanelFile)) return Steps;  //没有找到文件
            XmlDocument Doc = new XmlDocument();
            Doc.Load(ChanelFile);

            XmlNode RootNode = XmlFuns.GetRootNode(Doc);
            if (RootNode == null)
                return Steps;  //没有找到节点

            XmlNode ChaNode = XmlFuns.FindChildNode(RootNode, "Channel");
            if (ChaNode == null)
                return Steps;  //没有找到节点

            XmlNode StepsNode = XmlFuns.FindChildNode(ChaNode, "Steps");
            if (StepsNode == null)
                return Steps;  //没有找到节点

            foreach (XmlNode StepNode in StepsNode.ChildNodes)
            {
                ChanelStep CStep = new ChanelStep();
                CStep.BegTime = CommonTools.StringToTimeOwn(XmlFuns.ReadChildNodeText(StepNode, "BeginTime"));
                CStep.EndTime = CommonTools.StringToTimeOwn(XmlFuns.ReadChildNodeText(StepNode, "EndTime"));

                XmlNode ItemsNode = XmlFuns.FindChildNode(StepNode, "Items");
                // A step without an Items node is dropped entirely rather than added with an empty
                // list.
                if (ItemsNode == null) continue;  //没有节目列表的步骤
                List<IdOrder> Items = new List<IdOrder>();

                foreach (XmlNode ItemNode in ItemsNode.ChildNodes)
                {
                    IdOrder Item = new IdOrder();
                    // An unparseable ItemId or ItemOrder leaves the field at 0, because TryParse
                    // writes 0 on failure.
                    long.TryParse(XmlFuns.ReadChildNodeText(ItemNode, "ItemId"), out Item.Id);
                    int.TryParse(XmlFuns.ReadChildNodeText(ItemNode, "ItemOrder"), out Item.Order);

                    Items.Add(Item);
                }

                // Only the ids returned by IdToOrder are kept; the order values themselves are not
                // stored in the step.
                CStep.Items = CommonTools.IdToOrder(Items);
                Steps.Add(CStep);
            }
            return Steps;
        }
        /*********************************************************************************/
        /*
         * 处理一次频道的任务
         */
        private void  DisAnalysisChanel(object Obj)
        {
            try
            {
                // The raw server copy goes to a .tmp file; the chn-{id}.xml file given to players
                // is rebuilt separately below, step by step.
                string ChanelFile = string.Format("{0}chn-{1}.tmp", GlobeVar.ChnRootPath, m_ChanelId);
                string DownRoot = GlobeInstances.SessionDataInstance().UseFulDownUrl;
                string ChanelUrl = string.Format("{0}/chn/chn-{1}.xml", DownRoot, m_ChanelId);
                bool GetRet = GlobeInstances.HttpDownItemInstance().DownloadSmallFile(ChanelUrl, ChanelFile);
                if (!GetRet)
                {
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "下载频道文件出错" + ChanelUrl);
                    m_DealFinished = true;
                    FinishedTime = DateTime.Now;
                    return;
                }
                List<ChanelStep> Steps = GetStepsLoadChanelFile(ChanelFile);
                if (Steps == null)
                {
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "加载频道文件出错");
                    m_DealFinished = true;
                    FinishedTime = DateTime.Now;
                    return;
                }
                //根据频道的步骤信息得到所有步骤使用到的节目的数量
                List<long> AllItems = new List<long>();
                // Collects distinct ids not already complete as the initial waiting list; e.g.
                // steps [1,2] and [2,3] with item 3 flagged 2 give [1,2]. AnalyAllItem removes
                // each id when it starts on it.
                foreach (ChanelStep Step in Steps)
                    foreach (long ItemId in Step.Items)
                    {
                        string FlagFileName = string.Format("{0}itm-{1}/DealerFlag.txt", GlobeVar.ItemRootPath, ItemId);
                        if (GetMustAnalysisItem(FlagFileName) != 2)
                            if (!AllItems.Contains(ItemId)) AllItems.Add(ItemId);
                    }

                m_DealDownInfo.WaitingItems = AllItems;
                // An empty DealerItem is installed now so status reporting has an object to fill
                // before the first item starts.
                m_DealDownInfo.DealerItem = new DealerDownLoadOne();
                DateTime BengTime = DateTime.Now;
                // Resets the player file to an empty Steps list before processing; WriteChnXml
                // then appends steps one at a time.
                ClearChnFile();
                if (Steps.Count <= 0)
                {
                    // With no steps, the empty file just written is what the players are notified
                    // about.
                    SendToPlayer();
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "加载频道文件，节目为空");
                    m_DealSuccessed = true;
                    m_DealFinished = true;
                    FinishedTime = DateTime.Now;
                    return;
                }

                for (int i = 0; i < Steps.Count; i++)
                {
                    ChanelStep Step = Steps[i];
                    // Abort is checked only between steps here; within a step, the exception from
                    // GetFun is what interrupts a download.
                    if (m_AbortOverFlag) { m_DealFinished = true; FinishedTime = DateTime.Now; return; }   //用户终止
                    if (AnalysisStep(Step))
                    {
                        WriteChnXml(Step);

                        // Player notification is throttled: steps finishing 2, 6 and 7 minutes
                        // after start notify at 6 (more than 5 minutes passed, timer reset) and at
                        // 7 because it is the last step.
                        if (BengTime.AddMinutes(5.0) < DateTime.Now || i == (Steps.Count - 1))
                        {
                            BengTime = DateTime.Now;
                            SendToPlayer();
                        }

                        if (i == (Steps.Count - 1)) UploadServerDownInfo(true); //添加最后次上报完成
                    }
                    else
                    {
                        //处理失败了，直接退出
                        m_DealFinished = true;
                        FinishedTime = DateTime.Now;
                        return;
                    }
                }

                m_DealSuccessed = true;
                m_DealFinished = true;
                FinishedTime = DateTime.Now;
            }
            catch (Exception Ce)
            {
                // Any exception, including the one GetFun throws on abort if it reaches here, ends
                // the task as finished but not successful.
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, Ce.Message + Ce.StackTrace);
                m_DealFinished = true;
                FinishedTime = DateTime.Now;
                return;
            }
        }
        /// <summary>
        /// Writes a Dsis/Channel/Steps skeleton with no steps, creating the channel folder first so
        /// Save does not fail on a missing directory.
        /// </summary>
        private void ClearChnFile()
        {
            XmlDocument Doc = new XmlDocument();
            XmlNode RootNode = XmlFuns.CreateRootNode(Doc, "Dsis");
            XmlNode ChaNode = XmlFuns.AddChildNode(RootNode, "Channel");
            XmlNode StepsNode = XmlFuns.AddChildNode(ChaNode, "Steps");

            if (!Directory.Exists(GlobeVar.ChnRootPath)) Directory.CreateDirectory(GlobeVar.ChnRootPath);

            string UsefulFileName = string.Format("{0}chn-{1}.xml", GlobeVar.ChnRootPath, m_ChanelId);
            Doc.Save(UsefulFileName);
        }
        /// <summary>
        /// Reloads the file each time and appends one Step node, so steps appear in processing
        /// order; if the file is gone a fresh skeleton is built. Only ItemId is written per item,
        /// in list order.
        /// </summary>
        private void WriteChnXml(ChanelStep Step)
        {
            string UsefulFileName = string.Format("{0}chn-{1}.xml", GlobeVar.ChnRootPath, m_ChanelId);
            XmlDocument Doc = new XmlDocument();

            if(File.Exists(UsefulFileName))
            {
                Doc.Load(UsefulFileName);
            }

            XmlNode RootNode = XmlFuns.GetRootNode(Doc);
            if (RootNode == null)
                RootNode = XmlFuns.CreateRootNode(Doc, "Dsis");

            XmlNode ChaNode = XmlFuns.FindChildNode(RootNode, "Channel");
            if (ChaNode == null)
                ChaNode = XmlFuns.AddChildNode(RootNode, "Channel");

            XmlNode StepsNode = XmlFuns.FindChildNode(ChaNode, "Steps");
            if (StepsNode == null)
                StepsNode = XmlFuns.AddChildNode(ChaNode, "Steps");

            XmlNode StepNode = XmlFuns.AddChildNode(StepsNode, "Step");
            XmlFuns.EditChildNodeValue(StepNode, "BeginTime", CommonTools.TimeToStringOwn(Step.BegTime));
            XmlFuns.EditChildNodeValue(StepNode, "EndTime", CommonTools.TimeToStringOwn(Step.EndTime));

            XmlNode ItemsNode = XmlFuns.AddChildNode(StepNode, "Items");
            for (int i = 0; i < Step.Items.Count; i++)
            {
                XmlNode ItemNode = XmlFuns.AddChildNode(ItemsNode, "Item");
                XmlFuns.EditChildNodeValue(ItemNode, "ItemId", Step.Items[i].ToString());
            }
            Doc.Save(UsefulFileName);
        }

        //将节目推送给播放客户端
        private void SendToPlayer()
        {
            // Only players returned for this channel are sent the update request, which carries
            // just the channel id; a failed pipe send is neither logged nor retried.
            List<PlayerSession.PlayerInfo> ScreenInfos = GlobeInstances.PlayerSessionInstance().GetLinePlayInfo(m_ChanelId);
            foreach (PlayerSession.PlayerInfo PlayInfo in ScreenInfos)
            {
                ProjectUpdateReq Req = new ProjectUpdateReq();
                Req.ChanelId = m_ChanelId;
                if (ClassPipe.SendProData(PlayInfo.PipeName, Req))
                {
                    string Msg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}", Req.Tid, PlayInfo.ScreenCode, PlayInfo.PipeName, "发送客户端频道更新指令,频道" + Req.ChanelId);
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, Msg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PLAYER,Msg);
                }
            }
        }
        /*
         * 节目在服务器端已经准备好了
         * 开始分析节目,下载所有素材文件
         * 将下载好的文件做好所有iis映射,建立目录
         * 在task中包含已经处理完的节目
         * 不要重复处理节目
         * 分析节目包括下载节目ZIP文件,解压文件,下载所有的素材文件
         * 如果遇到下载素材文件错误将强行终端分析,因错误往往是因为服务器上没有该素材
         * 分析的结果保存在播放客户端的节目目录内
         * 将节目信息解析，将节目类型、文字信息保存在数据表中
         * 进度条信息将直接创建一个影射文件
         */
        #region 定时服务分析单个节目，一集节目播放的开始之前进行分析

        /*
         * 得到必须处理的子节目--FlagFileName不存在
         */
        private int GetMustAnalysisItem(string FlagFileName)
        {
            // A missing flag file means 0; otherwise the parsed first line, which ReadDealFlag
            // also reduces to 0 when it cannot be read.
            int Flag = 0;
            if (System.IO.File.Exists(FlagFileName))
            {
                //只有文件内容是2的时候才不需要分析
                //文件不存在或者文件内容的是1的时候都需要分析
                Flag = ReadDealFlag(FlagFileName);
            }
            return Flag;
        }

        /*
         * 分析大素材使用的网络流量
         */
        private bool AnalyAllItem(long ItemId)
        {
            string DownRoot = GlobeInstances.SessionDataInstance().UseFulDownUrl;
            //是否根据播放进度剔除已经播放的节目,在从自定义的方案入手
            string FlagFileName = string.Format("{0}itm-{1}/DealerFlag.txt", GlobeVar.ItemRootPath, ItemId);
            // Flag 1 skips the package download and resumes at material scanning, flag 0 does
            // both, and flag 2 returns at once without touching the status.
            int MustAnaly = GetMustAnalysisItem(FlagFileName);//是否需要分析
            if (MustAnaly == 2) return true;  //该节目以前已经分析过

            // From here on this item is the current one in the status report.
            m_DealDownInfo.WaitingItems.Remove(ItemId);
            m_DealDownInfo.DealerItem.ItemId = ItemId;
            
            //以前没有分析过
            if (MustAnaly == 0)
            {
                /*
                    * 提取节目压缩文件并解压
                    * 对节目压缩文件也要求使用断点续传
                    */
                string ItemFile = string.Format("{0}itm-{1}.dsis", GlobeVar.ItemRootPath, ItemId);
                string ItemUrl = string.Format("{0}/itm/itm-{1}.dsis", DownRoot, ItemId);

                // Fresh lists with one DealerFiles slot must exist before DownloadFile, because
                // GetFun writes DealerFiles[0] on every progress callback.
                m_DealDownInfo.DealerItem.DealerFiles = new List<DownOneFileInfo>();
                m_DealDownInfo.DealerItem.DealerFiles.Add(new DownOneFileInfo());
                m_DealDownInfo.DealerItem.WaitingFiles = new List<string>();
                m_DealDownInfo.DealerItem.FinishedFiles = new List<string>();

                if (GlobeInstances.HttpDownInstance().DownloadFile(ItemUrl, ItemFile, GetFun))
                {
                    // UnZip extracts itm-{id}.dsis into the itm-{id} folder, so an entry named
                    // itm-{id}.xml at the archive root becomes the file AnalysisProject loads;
                    // flag 1 is written only after extraction returns.
                    UnZip(ItemFile);
                    UpdateDealFlag(FlagFileName, 1);//标记已经完成下载并解压完节目包,如果没有完成将是0
                }
                else
                {
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, ItemUrl + "下载节目文件出错");
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, ItemUrl + "下载节目文件出错");
                    return false;
                }
            }

            /*
                * 配置文件已经拷贝到正确的位置，解析该配置文件中大素材文件
                */
            if (AnalysisProject(ItemId))
            {
                // Flag 2 is written only when every attempted material download succeeded, so a
                // failed item is retried from material scanning on the next run.
                UpdateDealFlag(FlagFileName, 2);
            }
            else
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "分析下载节目大素材出错,节目编号:" + ItemId.ToString());
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "分析下载节目大素材出错,节目编号:" + ItemId.ToString());
                return false;
            }
            return true;
        }

        /*
         * 分析一步
         */
        private bool AnalysisStep(ChanelStep Cs)
        {
            // Items are processed in order and the first failure fails the whole step; items
            // finished earlier keep their flags.
            foreach (long ItemId in Cs.Items)
            {
                if(!AnalyAllItem(ItemId)) return false;
            }
            return true;
        }

        /*
         * 分析一个子节目
         * 该函数只分析节目的html文件，找出大素材文件的索引地址
         * 服务器上对索引地址进行了预先处理,理论上讲不存在重复下载问题
         * 0.每次一个子节目只能下载一个素材文件，因为分析一个html文件的周期太长，一次只能处理一个文件
         */
        private bool AnalysisProject(long ItemId)
        {
            // Doc.Load throws if the package did not contain this file; the exception propagates
            // up to DisAnalysisChanel.
            string ProjectFile = string.Format("{0}itm-{1}/itm-{1}.xml", GlobeVar.ItemRootPath, ItemId);
            XmlDocument Doc = new XmlDocument();
            Doc.Load(ProjectFile);

            XmlNode RootNode = Doc.DocumentElement;
            if (RootNode == null) return false;

            XmlNode ItemNode = XmlFuns.FindChildNode(RootNode, "HtmlItem");
            if (ItemNode == null) return false;

            XmlNode ShareNode = XmlFuns.FindChildNode(ItemNode, "ShareRaws");
            if (ShareNode == null) return false;
            // The lists are reset here because an item with flag 1 reaches this method without
            // AnalyAllItem having created them.
            m_DealDownInfo.DealerItem.FinishedFiles = new List<string>();
            m_DealDownInfo.DealerItem.WaitingFiles = new List<string>();
            m_DealDownInfo.DealerItem.DealerFiles = new List<DownOneFileInfo>();
            m_DealDownInfo.DealerItem.DealerFiles.Add(new DownOneFileInfo());

            /*
             * 先遍历该节目的所有大素材文件是否还有需要下载的,如果所有文件下载完毕,则返回true
             */
            foreach (XmlNode ItemShare in ShareNode.ChildNodes)
            {
                // Each ShareRaws entry is a path appended to the parent of the startup folder;
                // e.g. text /media/a.mp4 maps to <startup>/../media/a.mp4 locally and to DownRoot
                // + /media/a.mp4 for the download.
                string DestFileName = string.Format("{0}/..{1}", Application.StartupPath, ItemShare.InnerText);
                if (!File.Exists(DestFileName))
                {
                    m_DealDownInfo.DealerItem.WaitingFiles.Add(ItemShare.InnerText);
                }
                else
                {
                    m_DealDownInfo.DealerItem.FinishedFiles.Add(ItemShare.InnerText);
                }
            }
            /*
             * 尝试下载一个文件
             */
            foreach (XmlNode ItemShare in ShareNode.ChildNodes)
            {
                // Entries resolving outside the startup folder's parent are skipped without
                // failing the item; existing files are skipped too, so a rerun fetches only what
                // is still missing.
                string DestFileName = string.Format("{0}/..{1}", Application.StartupPath, ItemShare.InnerText);
                //素材路径不能离开共享目录
                if (!IsInsideFolder(Application.StartupPath + "/..", DestFileName))
                    continue;
                //如果文件已经存在,则没必要再次下载，没有成功下载的文件在下次还要重新下载
                //只要节目没有下载到本地,大素材文件都不会下载,下次重播之前再次尝试下载
                if (!File.Exists(DestFileName))
                {
                    //需要下载地素材文件
                    string DestFilePath = Path.GetDirectoryName(DestFileName);
                    if (!Directory.Exists(DestFilePath)) Directory.CreateDirectory(DestFilePath);//可能需要创建几次目录
                    string DownRoot = GlobeInstances.SessionDataInstance().UseFulDownUrl;
                    string DestUrl = string.Format("{0}{1}", DownRoot, ItemShare.InnerText);
                    // The file leaves WaitingFiles before the transfer and joins FinishedFiles
                    // only on success, so while downloading or after failing it is in neither
                    // list.
                    m_DealDownInfo.DealerItem.WaitingFiles.Remove(ItemShare.InnerText);
                    if (GlobeInstances.HttpDownInstance().DownloadFile(DestUrl, DestFileName, GetFun))
                    {
                        m_DealDownInfo.DealerItem.FinishedFiles.Add(ItemShare.InnerText);
                    }
                    else
                    {
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, DestUrl + "下载大素材出错");
                        // The first failed download ends the item; files already fetched stay on
                        // disk and are counted as finished on the next run.
                        return false;
                    }
                }
            }
            /*
             * 如果使用解析完成,返回true
             */
            return true;
        }
        /*
         * 解压文件,完成后删除压缩文件
         */
        void     UnZip(string  zipFilePath)
        {
            // Entries go under a folder named after the archive minus its extension, e.g.
            // itm-5.dsis extracts into an itm-5 folder beside it.
            using (ICSharpCode.SharpZipLib.Zip.ZipInputStream s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(System.IO.File.OpenRead(zipFilePath)))
            {
                ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
                string AppPath = zipFilePath.Substring(0, zipFilePath.LastIndexOf("."));
                if (!Directory.Exists(AppPath)) Directory.CreateDirectory(AppPath);      //每次下载都要建立该ZIP的解压目录
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string destName = theEntry.Name;
                    if (AppPath.EndsWith("\\"))
                        destName = AppPath + destName;
                    else
                        destName = AppPath + "\\" + destName;

                    if (destName == string.Empty)
                        continue;

                    // Entries whose names resolve outside the extraction folder are skipped.
                    if (!IsInsideFolder(AppPath, destName))
                        continue;

                    // Parent folders are created for every entry before the IsFile check, so
                    // directory entries still produce their folders.
                    if (!Directory.Exists(Path.GetDirectoryName(destName)))
                        Directory.CreateDirectory(Path.GetDirectoryName(destName));

                    if (!theEntry.IsFile)
                        continue;
                    using (System.IO.FileStream streamWriter = System.IO.File.Create(destName))
                    {
                        int size = 2048;
                        byte[] data = new byte[2048];
                        //真正地读取文件
                        while (true)
                        {
                            // Copies the current entry in 2048-byte chunks until Read returns 0 at
                            // its end.
                            size = s.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                //真正的写入文件
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // The archive is deleted after extraction, so a later run that still sees flag 0
            // downloads it again.
            System.IO.File.Delete(zipFilePath.ToString());      //删除文件
        }

        internal static bool IsInsideFolder(string baseFolder, string path)
        {
            // Both paths go through GetFullPath so that .. segments are resolved before comparing.
            string baseFull = Path.GetFullPath(baseFolder);
            // Appending the separator makes the prefix test match whole folder names: base
            // C:\share accepts C:\share\x but not C:\share2\x. The comparison ignores case.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        /*
         * 读取文件父进度数,如果文件不存在则返回0
         * 网络交易完成是1
         * 全部完成是2
         */
        int ReadDealFlag(string FileName)
        {
            FileStream fileSt = null;
            StreamReader readerSt = null;

            // Stays 0 for an empty or non-numeric file or any IO error; only the first line is
            // read and trimmed, so " 2 " gives 2.
            int ReadFlag = 0;

            try
            {
                fileSt = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                readerSt = new System.IO.StreamReader(fileSt);
                readerSt.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

                string DocLine = readerSt.ReadLine();
                if (DocLine == null) DocLine = string.Empty;

                int.TryParse(DocLine.Trim(), out ReadFlag);
                return ReadFlag;
            }
            catch (Exception Ce)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, Ce.Message + Ce.StackTrace);
                return ReadFlag;
            }
            finally
            {
                if (readerSt != null) readerSt.Close();
                if (fileSt != null) fileSt.Close();
            }
        }
        /*
         * 修改处理标记文件
         */
        void UpdateDealFlag(string FileName, int Flag)
        {
            FileStream fileSt = null;
            StreamWriter readerSt = null;
            try
            {
                // OpenOrCreate does not truncate, so the flag is written over the start of the old
                // single-digit value; errors are logged and swallowed, leaving the old flag so the
                // item is reprocessed later.
                fileSt = new System.IO.FileStream(FileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                readerSt = new System.IO.StreamWriter(fileSt);

                readerSt.WriteLine(Flag.ToString());
            }
            catch (Exception Ce)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, Ce.Message + Ce.StackTrace);
                return;
            }
            finally
            {
                if (readerSt != null) readerSt.Close();
                if (fileSt != null) fileSt.Close();
            }
        }

        /*
         * 声明下载函数
         */
        void GetFun(
            int Type,                                           //下载回调的类型       
            string DownPath,                                    //下载文件的类型
            Int64  Size,                                        //文件的全部尺寸
            string SpeedInfo,                                   //平均速度
            Int64  DownSize                                     //已经下载文件的部分
            )
        {
            // Expects DownPath to start with the download root; the remainder is the name shown
            // and reported, e.g. root R and path R/itm/itm-5.dsis give /itm/itm-5.dsis.
            string DownRoot = GlobeInstances.SessionDataInstance().UseFulDownUrl;
            string FileName = DownPath.Substring(DownRoot.Length, DownPath.Length - DownRoot.Length);

            // Overwrites the single DealerFiles slot, so only the most recent transfer is tracked.
            m_DealDownInfo.DealerItem.DealerFiles[0].FileName = FileName;
            m_DealDownInfo.DealerItem.DealerFiles[0].FileSize = Size;
            m_DealDownInfo.DealerItem.DealerFiles[0].DownedSize = DownSize;

            if (string.IsNullOrEmpty(SpeedInfo))
            {
                m_DealDownInfo.DownloadSpeed = 0;
            }
            else
            {
                // Speed is the number before "Kb/s", e.g. "123.5Kb/s" gives 123.5; a non-numeric
                // prefix leaves 0.
                float.TryParse(SpeedInfo.Substring(0, SpeedInfo.IndexOf("Kb/s")), out m_DealDownInfo.DownloadSpeed);
            }

            //发送这个消息可能会在窗体关闭后引起充数,所以下载开始和下载完成时不发送消息
            if (Type == 2)
            {
                // Progress is rounded to two decimals: 512 of 2048 bytes shows 25%.
                string Str = string.Format("等待处理的节目个数:{0},正在下载的节目编号:{1},正在下载的文件:{2}", m_DealDownInfo.WaitingItems.Count, m_DealDownInfo.DealerItem.ItemId, FileName + ",进度:" + Math.Round(((double)DownSize / Size * 100.0), 2) + "%,平均速度:" + SpeedInfo);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_SERVERDOWNINFO,Str);
            }
            else
            {
                // Every other callback type posts an empty message instead of progress text.
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_SERVERDOWNINFO,string.Empty);
            }

            if (m_AbortOverFlag)
            {
                // Throwing is the only way this callback can act on an abort; if the exception
                // reaches DisAnalysisChanel, the task ends unsuccessfully.
                throw new Exception("主动强制终止");
            }

            // Reports at most once per 30 seconds except for type 3, which always reports;
            // m_LastUploadTime starts at MinValue so the first callback reports. With a report at
            // 0s, callbacks at 20s and 31s report only at 31s.
            if (Type != 3 && DateTime.Now <= m_LastUploadTime.AddSeconds(30)) return;  //比较上次上报的时间


            UploadServerDownInfo(false);                         //上报服务器下载状态
            m_LastUploadTime = System.DateTime.Now;
        }
        #endregion
        #region 私有变量属性

        /// <summary>
        /// Read by the thread that started the task while the pool thread updates the fields;
        /// AbortOverFlag can only be set, not read.
        /// </summary>
        public long DealingChanelId { get { return m_ChanelId; } }
        public DealerDownInfo CurrentStateInfo { get { return m_DealDownInfo; } }
        public bool DealFinished { get { return m_DealFinished; } }
        public bool DealSuccessed { get { return m_DealSuccessed; } }
        public bool AbortOverFlag { set { m_AbortOverFlag = value; } }
        #endregion
    }
}

/*
 * Keeps the terminal in touch with the server on a 30-second timer. Each tick first logs in again
 * when the session state is FailConnected. Once logged in, the tick may restart a failed channel
 * analysis, uploads player state, and then sends a heartbeat with CPU, disk and memory usage. A
 * session-timeout reply sets the state back to FailConnected so that the next tick logs in again.
 * A reply flagging new commands fetches the command list, downloads each command file and stores
 * it in the command cache. Any other successful reply corrects the system clock when it differs
 * from server time by more than 60 seconds. The timer starts only when HeartEnabled is set to
 * true.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Timers;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml;

using MediaWatchService.ServerProtocol;
using MediaWatchService.Engine;

namespace MediaWatchService.Engine
{
    public class ServerHeartDealer
    {
        /// <summary>
        /// A System.Timers.Timer is created disabled, so nothing runs until HeartEnabled is set.
        /// Its Elapsed handler runs on thread-pool threads, not on the UI thread.
        /// </summary>
        private System.Timers.Timer m_Timer;
        /// <summary>
        /// Used only with Monitor.TryEnter, so a tick that finds it held returns at once instead of
        /// waiting.
        /// </summary>
        private object m_HeartLock = new object();
        /// <summary>
        /// Passes straight through to the timer. The first tick comes one interval after it is
        /// enabled, not immediately.
        /// </summary>
        public bool HeartEnabled
        {
            get { return m_Timer.Enabled; }
            set { m_Timer.Enabled = value; }
        }

        public ServerHeartDealer()
        {
            m_Timer = new System.Timers.Timer();
            m_Timer.Elapsed += new ElapsedEventHandler(DeleHeartDealer);
            // The interval is in milliseconds, so ticks arrive every 30 seconds.
            m_Timer.Interval = 30000;
        }

        /// <summary>
        /// Sends one PlayerStateReq that holds the ScreenCode, ItemId, PageId and Msg of each
        /// playing line, then logs the outcome. Session state is never changed here, so a failed
        /// upload is simply attempted again on the next heartbeat.
        /// </summary>
        private void UploadPlayerState()
        {
            List<PlayerSession.PlayerInfo> arrInfoList = GlobeInstances.PlayerSessionInstance().GetLinePlayInfos();
            // With no playing lines, no request is sent at all.
            if (arrInfoList.Count <= 0) return;

            List<PlayerStateReq.ScreenPlayerState> arrStateList = new List<PlayerStateReq.ScreenPlayerState>();
            foreach (PlayerSession.PlayerInfo sinfo in arrInfoList)
            {
                PlayerStateReq.ScreenPlayerState state = new PlayerStateReq.ScreenPlayerState();
                state.ScreenCode = sinfo.ScreenCode;
                
                state.ItemId = sinfo.ItemId;
                state.PageId = sinfo.PageId;
                state.Msg = sinfo.Msg;

                arrStateList.Add(state);
            }
            PlayerStateReq stateReq = new PlayerStateReq();
            stateReq.ScreenPlayers = arrStateList;
            ProtocolRespBase rfRespBase = null;
            // ReqHttpXmlPack returns a status code and fills rfRespBase by reference. The status
            // code alone chooses which branch runs below.
            int Ret = HttpRequestService.ReqHttpXmlPack(stateReq, ref rfRespBase);

            if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_OK)
            {
                // The 'as' cast gives null when the server answers with a different reply type,
                // and that case is reported as a wrong packet type.
                PlayerStateResp rfResp = rfRespBase as PlayerStateResp;
                if (rfResp == null)
                {
                    string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", stateReq.Tid, Ret, "上报播放状态,收到的回包类型错误");
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
                    return;
                }
                // A successful upload is written to the debug log only. Unlike the failures, it is
                // not posted to the main window.
                string s = string.Format("TID:{0},请求返回:{1},详细说明:{2}", stateReq.Tid, Ret, "上报播放状态,服务器返回"+rfResp.RespCode.ToString());              
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, s);
            }
            else if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT)
            {
                string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", stateReq.Tid, Ret, "上报播放状态,无法连接服务器");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
            }
            else if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR)
            {
                string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", stateReq.Tid, Ret, "上报播放状态,无法解析XML文件");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
            }
            else if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND)
            {
                string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", stateReq.Tid, Ret, "上报播放状态,无法找到TID");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
            }
            else if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR)
            {
                string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", stateReq.Tid, Ret, "上报播放状态,未知错误-4");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
            }
            else
            {
                string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", stateReq.Tid, Ret, "上报播放状态,未知错误");
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
            }
        }

        /// <summary>
        /// Runs on a thread pool thread from System.Timers; a tick that fires while the last one
        /// still runs is skipped.
        /// </summary>
        private void DeleHeartDealer(object sender, ElapsedEventArgs e)
        {
            // TryEnter with no timeout skips this tick when the previous one is still busy. For
            // example, a heartbeat whose HTTP calls take 40 seconds causes the next 30-second tick
            // to return without doing anything.
            if (!Monitor.TryEnter(m_HeartLock)) return;
            try
            {
                ProtocolRespBase rfRespBase = null;
                //没有登录，尝试登录
                if(GlobeInstances.SessionDataInstance().LoginFlag == SessionData.LoginState.FailConnected)
                {
                    // Login runs synchronously, and LoginFlag is read again below. If this call
                    // leaves the state at Logined, the heartbeat runs in this same tick.
                    LoginDealer.LoginDelaerFun();
                }

                //已经登录过，执行心跳操作
                if (GlobeInstances.SessionDataInstance().LoginFlag == SessionData.LoginState.Logined)
                {
                    //版本分析(如果版本分析已经结束但分析失败，则重新进行版本分析)
                    if ((GlobeInstances.SessionDataInstance().InsertItemAna == null || GlobeInstances.SessionDataInstance().InsertItemAna.DealFinished)
                        && (GlobeInstances.SessionDataInstance().ChanelAna != null && GlobeInstances.SessionDataInstance().ChanelAna.DealFinished) 
                        && GlobeInstances.SessionDataInstance().ChanelAna.DealSuccessed==false)
                    {
                        //如果版本分析长时间没有响应，则重新启动版本分析
                        long channelID = GlobeInstances.SessionDataInstance().ChanelAna.DealingChanelId;
                        // A failed channel analysis is restarted for the same DealingChanelId once
                        // five minutes have passed since its FinishedTime. For example, an
                        // analysis that failed at 10:00:00 is restarted by the first tick after
                        // 10:05:00, and earlier ticks leave it alone.
                        if (DateTime.Now > 
                            GlobeInstances.SessionDataInstance().ChanelAna.FinishedTime.AddMinutes(5))
                            GlobeInstances.SessionDataInstance().ChanelAna = ChannelAnalysis.StartChanelTask(channelID);
                    }

                    //上传播放器状态
                    UploadPlayerState();

                    // The base constructor has already copied the current SessionId and set
                    // SendTime, so this request carries the session held at this moment.
                    HeartStateUpReq heartReq = new HeartStateUpReq();

                    //填充CPU占用率
                    heartReq.Cpu = string.Format("{0}%", Math.Round(CommonTools.SysCpuCounter(),2));

                    //填充磁盘占用率
                     string appDriverName = Path.GetPathRoot(Application.StartupPath);
                     // Disk usage is (1 - free/total) * 100, rounded to two places, for the drive
                     // holding the application folder. For example, 25 GB free of 100 GB gives (1
                     // - 0.25) * 100 = 75, sent as "75%".
                     heartReq.Disk = string.Format("{0}%", Math.Round(
                        (1-((double)CommonTools.DiskFreeSize(appDriverName) / CommonTools.DiskTotalSize(appDriverName)))*100, 2)); //磁盘的CAH使用率

                    //填充内存占用率
                    heartReq.Memory = CommonTools.GetMemoryUtilization();

                    // Heartbeat results are checked with the same status codes as the player-state
                    // upload.
                    int Ret = HttpRequestService.ReqHttpXmlPack(heartReq, ref rfRespBase);

                    if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_OK)
                    {
                        HeartStateUpResp rfResp = rfRespBase as HeartStateUpResp;
                        if (rfResp == null)
                        {
                            string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", heartReq.Tid, Ret, "服务器心跳,收到的回包类型错误");
                            GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                            MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
                            return;
                        }
                        // Session timeout sets the state to FailConnected and returns, so clock
                        // correction and command handling are skipped. The next tick logs in
                        // before it sends a heartbeat.
                        if (rfResp.RespCode == ServerResponseCode.SESSION_TIMEOUT)
                        {
                            GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.FailConnected;
                            string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", heartReq.Tid, Ret, "服务器心跳,会话超时");
                            GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                            MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
                            return;
                        }
                        //心跳时，服务器返回有新的指令
                        if (rfResp.HasNewCommand == 1)
                        {
                            string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", heartReq.Tid, Ret, "服务器心跳,有新指令");
                            GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                            MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
                            // Commands are fetched inside this tick while the lock is held. The
                            // return means the clock check is skipped whenever new commands
                            // arrive.
                            DeleCommandDealer();
                            return;
                        }
                        // The server time comes from the reply Head's SendTime. If it could not be
                        // read, the resulting large difference triggers a clock change below.
                        DateTime serverTime = rfResp.SendTime;
                        TimeSpan ts = DateTime.Now - serverTime;
                        // The difference is taken in both directions. For example, local 10:02:00
                        // against server 10:00:30 is 90 seconds, so the clock is set, while a
                        // 45-second gap is left alone.
                        if (Math.Abs(ts.TotalSeconds) > 60)
                        {
                            // SetSysTime converts the value with ToUniversalTime, because the
                            // Win32 SetSystemTime call takes UTC.
                            SetSysTime(serverTime);
                        }
                        string s = string.Format("TID:{0},请求返回:{1},详细说明:{2}", heartReq.Tid, Ret, "服务器心跳,服务器返回"+rfResp.RespCode.ToString());
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, s);
                    }
                    else if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT)
                    {
                        // Connection and parse failures leave the login state unchanged, so the
                        // next tick tries the heartbeat again without logging in.
                        string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", heartReq.Tid, Ret, "服务器心跳,无法连接服务器");
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
                    }
                    else if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR)
                    {
                        string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", heartReq.Tid, Ret, "服务器心跳,无法解析XML文件");
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
                    }
                    else if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND)
                    {
                        string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", heartReq.Tid, Ret, "服务器心跳,无法找到TID");
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
                    }
                    else if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR)
                    {
                        string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", heartReq.Tid, Ret, "服务器心跳,未知错误-4");
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
                    }
                    else
                    {
                        string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", heartReq.Tid, Ret, "服务器心跳,未知错误");
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_HeartLock);
            }
        }

        /// <summary>
        /// 处理指令信息
        /// </summary>
        private void DeleCommandDealer()
        {
            // Asks the server for pending commands, orders their ids with CommonTools.IdToOrder,
            // and then handles each id in turn. Each id's command file is downloaded, checked for
            // a Command/Head structure, and added to the command cache with a ten-hour validity.
            TodoInstructionsReq todoReq = new TodoInstructionsReq();
            ProtocolRespBase Resp = null;
            int Ret = HttpRequestService.ReqHttpXmlPack(todoReq, ref Resp);
            if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_OK)
            {
                TodoInstructionsResp rfResp = Resp as TodoInstructionsResp;
                if (rfResp == null)
                {
                    string sInfo = string.Format("TID:{0},请求返回:{1},详细说明:{2}", todoReq.Tid, Ret, "查询指令,收到的回包类型错误");
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo);
                    return;
                }
                string sInfo1 = string.Format("TID:{0},请求返回:{1},详细说明:{2}", todoReq.Tid, Ret, "查询指令,收到服务器返回码" + rfResp.RespCode.ToString());
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, sInfo1);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, sInfo1);
                // On a non-success code, the reply has already been logged and posted, and no
                // command is processed.
                if (rfResp.RespCode != ServerResponseCode.SUCCESS) return; //返回失败
                List<CommonTools.IdOrder> listIdOrder = new List<CommonTools.IdOrder>();
                foreach (CommandInfo cinfo in rfResp.CommandInfoList)
                {
                    CommonTools.IdOrder idOrder = new CommonTools.IdOrder();
                    idOrder.Id = cinfo.SeqNo;
                    idOrder.Order = cinfo.Order;
                    listIdOrder.Add(idOrder);
                }
                // SeqNo/Order pairs go in and a list of ids comes out. The files are downloaded in
                // the order of that list.
                List<long> useIdList = CommonTools.IdToOrder(listIdOrder);
                foreach (long useId in useIdList)
                {
                    string rootUrl = GlobeInstances.SessionDataInstance().UseFulDownUrl;
                    // The remote URL and the local file share the name cmd-<id>.xml. For example,
                    // id 42 maps to <UseFulDownUrl>/cmd/cmd-42.xml and to <CmdRootPath>cmd-42.xml,
                    // since CmdRootPath already ends in a slash.
                    string fileUrl = string.Format("{0}/cmd/cmd-{1}.xml", rootUrl, useId);

                    string filePath = string.Format("{0}cmd-{1}.xml", GlobeVar.CmdRootPath, useId);
                    // A failed download skips only this id. Nothing retries it within this call.
                    if (!GlobeInstances.HttpDownItemInstance().DownloadSmallFile(fileUrl, filePath)) continue;

                    XmlDocument doc = new XmlDocument();
                    // With a null XmlResolver, Load does not fetch external DTDs or entities named
                    // in the downloaded file.
                    doc.XmlResolver = null;
                    try
                    {
                        // Only XmlException is caught. It is logged at error level and this id is
                        // skipped.
                        doc.Load(filePath);
                    }
                    catch (XmlException ex)
                    {
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, ex.Message + ex.StackTrace);
                        continue;
                    }

                    XmlNode rootNode = XmlFuns.GetRootNode(doc);
                    // The file must have the shape root/Command/Head. A file missing any level is
                    // skipped without a log entry.
                    if (rootNode == null) continue;
                    XmlNode cmdNode = XmlFuns.FindChildNode(rootNode, "Command");
                    if (cmdNode == null) continue;
                    XmlNode headNode = XmlFuns.FindChildNode(cmdNode, "Head");
                    if (headNode == null) continue;

                    CommandCache.CommandInfo cmd = new CommandCache.CommandInfo();
                    // If SeqNo is missing or not numeric, TryParse leaves cmd.Id at 0.
                    long.TryParse(XmlFuns.ReadChildNodeText(headNode, "SeqNo"), out cmd.Id);
                    cmd.TypeId = XmlFuns.ReadChildNodeInt(headNode, "Cid");
                    // Every cached command expires ten hours after it is downloaded, whatever the
                    // server file says.
                    cmd.ValidTime = DateTime.Now.AddHours(10);

                    GlobeInstances.CommandCacheInstance().AddCommand(cmd);
                    // The cache file is saved after each command is added, not once after the
                    // loop.
                    GlobeInstances.CommandCacheInstance().SaveCommandFile();
                }
            }
        }

        //设置系统时间
        [DllImport("Kernel32.dll")]
        private static extern bool SetSystemTime([In, Out] SystemTime st);
        /// <summary>
        /// The fields follow the order of the Win32 SYSTEMTIME structure: eight 16-bit values with
        /// dayofweek third. Being a class, it is passed to SetSystemTime by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SystemTime
        {
            public ushort year;
            public ushort month;
            public ushort dayofweek;
            public ushort day;
            public ushort hour;
            public ushort minute;
            public ushort second;
            public ushort milliseconds;
        }
        /// <summary>
        /// 设置系统时间，方法返回设置结果，true表示成功，false表示失败。
        /// </summary>
        /// <param name="newdatetime"></param>
        /// <returns></returns>
        public static bool SetSysTime(DateTime newdatetime)
        {
            SystemTime st = new SystemTime();
            DateTime utcTime = newdatetime.ToUniversalTime();
            //获取并设置年,月,日,时,分,秒,毫秒.
            st.year = Convert.ToUInt16(utcTime.Year);
            st.month = Convert.ToUInt16(utcTime.Month);
            st.day = Convert.ToUInt16(utcTime.Day);
            // DayOfWeek counts Sunday as 0, which is the same numbering SYSTEMTIME uses.
            st.dayofweek = Convert.ToUInt16(utcTime.DayOfWeek);
            st.hour = Convert.ToUInt16(utcTime.Hour);
            st.minute = Convert.ToUInt16(utcTime.Minute);
            st.second = Convert.ToUInt16(utcTime.Second);
            st.milliseconds = Convert.ToUInt16(utcTime.Millisecond);
            // Returns the Win32 result. It is false when Windows refuses the change, for example
            // when the process lacks the system-time privilege.
            return SetSystemTime(st);
        }
    }
}

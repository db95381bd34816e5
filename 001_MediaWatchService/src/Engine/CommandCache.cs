/*
 * Keeps a queue of commands from the server or generated locally and works through it on a
 * one-second timer, starting at most one waiting command per tick. Each command's content is read
 * from its own cmd-<Id>.xml file. This class tracks only the command's progress in SendToPlayer:
 * from waiting, either to a running channel or insert task or to a message sent to players, and
 * then to finished. Server commands (positive ids) are saved to CommandCache.xml, reloaded at
 * start-up and have their results reported over HTTP. Local ones (id zero or below) are dropped
 * once done. Nothing runs until TimerEnabled is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using MediaWatchService.ClientProtocol;
using MediaWatchService.ServerProtocol;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// 指令缓存: 服务器指令和本地频道更新指令的队列,定时按顺序执行,保存在指令目录下,重启后继续
    /// </summary>
    public class CommandCache
    {
        /// <summary>
        /// 指令处理结果的上报状态
        /// </summary>
        public enum CommandState
        {
            CsDealInitial,                                  //还没有上报
            CsDealUnUpLoad,                                 //正在上报
            CsDealUpload                                    //已经上报
        }

        /// <summary>
        /// The fields down to DealFlag are saved to CommandCache.xml. Task, Target and Screens
        /// exist only in memory, which is why a reload puts every unfinished command back to
        /// waiting.
        /// </summary>
        public class CommandInfo
        {
            public long Id;                                 //指令编号SeqNo,本地频道更新指令为负数
            public int TypeId;                              //指令类型Cid
            public DateTime ValidTime;                      //有效时间,过期的指令被丢弃
            public int SendToPlayer;                        //0等待执行,1任务处理中,2已发给播放器,3播放器已回包或任务已完成
            public CommandState DealFlag;                   //处理结果的上报状态

            internal object Task;                           //正在处理的频道或插播任务
            internal string Target;                         //插播任务的屏幕编号
            internal List<string> Screens;                  //插播节目还要通知的屏幕
        }

        /// <summary>
        /// 同一类型已发给播放器、等待回包的指令,先发的在前
        /// </summary>
        public class CommandInfoEx
        {
            /// <summary>
            /// The list built by FindAll in GetCommand, in queue order, so its last entry is the
            /// most recently added command of that type.
            /// </summary>
            private List<CommandInfo> m_Infos;

            public CommandInfoEx(List<CommandInfo> Infos)
            {
                m_Infos = Infos;
            }

            public CommandInfo FindLast()
            {
                if (m_Infos.Count <= 0) return null;
                return m_Infos[m_Infos.Count - 1];
            }
        }

        private const string CACHE_FILENAME = "CommandCache.xml";
        /// <summary>
        /// Values of CommandInfo.SendToPlayer. Tasks move 0 to 1 to 3 and player messages move 0 to
        /// 2. Within this class a command in state 2 leaves only by expiring; GetCommand hands such
        /// commands to callers.
        /// </summary>
        private const int SEND_WAITING = 0;
        private const int SEND_DEALING = 1;
        private const int SEND_TOPLAYER = 2;
        private const int SEND_FINISHED = 3;

        private List<CommandInfo> m_Commands = new List<CommandInfo>();
        private object m_DealLock = new object();
        /// <summary>
        /// Text of the last file written, so the save that runs every tick touches the disk only
        /// when a saved field changes.
        /// </summary>
        private string m_SavedXml = string.Empty;
        private System.Timers.Timer m_Timer;

        /// <summary>
        /// The queue is loaded before the timer exists, and a System.Timers.Timer starts disabled,
        /// so no command runs until TimerEnabled is set true.
        /// </summary>
        public CommandCache()
        {
            LoadCommandFile();
            m_Timer = new System.Timers.Timer();
            m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(DeleCommandDealer);
            m_Timer.Interval = 1000;
        }

        public bool TimerEnabled
        {
            set { m_Timer.Enabled = value; }
        }

        /// <summary>
        /// 加入指令,已经在队列中的指令(服务器重复下发)不再加入
        /// </summary>
        public void AddCommand(CommandInfo Info)
        {
            lock (m_Commands)
            {
                // Matching by Id alone means a resend of a queued command is ignored. Finished
                // server commands stay queued until they expire, so a resend of one of those is
                // ignored too rather than run again.
                if (m_Commands.Exists(c => c.Id == Info.Id)) return;
                m_Commands.Add(Info);
            }
            ShowMsg(string.Format("收到指令,指令ID:{0},类型:{1}", Info.Id, Info.TypeId));
        }

        /// <summary>
        /// 得到某类型已发给播放器、等待回包的指令
        /// </summary>
        public CommandInfoEx GetCommand(int Cid)
        {
            lock (m_Commands)
            {
                // Only commands in state 2 qualify. FindAll builds a new list, so the returned
                // wrapper does not change when the queue does, and no match gives null rather than
                // an empty wrapper.
                List<CommandInfo> Infos = m_Commands.FindAll(c => c.TypeId == Cid && c.SendToPlayer == SEND_TOPLAYER);
                if (Infos.Count <= 0) return null;
                return new CommandInfoEx(Infos);
            }
        }

        /// <summary>
        /// 保存服务器指令,内容没有变化时不写文件
        /// </summary>
        public void SaveCommandFile()
        {
            lock (m_Commands)
            {
                XmlDocument Doc = new XmlDocument();
                XmlNode RootNode = XmlFuns.CreateRootNode(Doc, "CommandCache");
                foreach (CommandInfo Info in m_Commands)
                {
                    if (Info.Id <= 0) continue;                 //本地指令每次登录重新生成
                    XmlNode CmdNode = XmlFuns.AddChildNode(RootNode, "Command");
                    XmlFuns.EditChildNodeValue(CmdNode, "Id", Info.Id.ToString());
                    XmlFuns.EditChildNodeValue(CmdNode, "TypeId", Info.TypeId);
                    XmlFuns.EditChildNodeValue(CmdNode, "ValidTime", CommonTools.TimeToStringOwn(Info.ValidTime));
                    XmlFuns.EditChildNodeValue(CmdNode, "SendToPlayer", Info.SendToPlayer);
                    XmlFuns.EditChildNodeValue(CmdNode, "DealFlag", (int)Info.DealFlag);
                }
                // A tick in which no saved field changed produces identical text and skips the
                // write.
                if (Doc.OuterXml == m_SavedXml) return;
                Doc.Save(GlobeVar.CmdRootPath + CACHE_FILENAME);
                m_SavedXml = Doc.OuterXml;
            }
        }

        /// <summary>
        /// 加载上次保存的指令,没有完成的指令重新执行
        /// </summary>
        private void LoadCommandFile()
        {
            string FileName = GlobeVar.CmdRootPath + CACHE_FILENAME;
            // With no file the queue starts empty. A load error is logged rather than thrown, so
            // construction still succeeds.
            if (!File.Exists(FileName)) return;
            try
            {
                XmlDocument Doc = new XmlDocument();
                Doc.Load(FileName);
                XmlNode RootNode = XmlFuns.GetRootNode(Doc);
                if (RootNode == null) return;
                foreach (XmlNode CmdNode in RootNode.ChildNodes)
                {
                    CommandInfo Info = new CommandInfo();
                    // An unparseable Id becomes 0, which the rest of the class treats as a local
                    // command.
                    long.TryParse(XmlFuns.ReadChildNodeText(CmdNode, "Id"), out Info.Id);
                    Info.TypeId = XmlFuns.ReadChildNodeInt(CmdNode, "TypeId");
                    // A missing or malformed time gives DateTime.MinValue, so such a command
                    // expires on the first tick.
                    Info.ValidTime = CommonTools.StringToTimeOwn(XmlFuns.ReadChildNodeText(CmdNode, "ValidTime"));
                    Info.SendToPlayer = XmlFuns.ReadChildNodeInt(CmdNode, "SendToPlayer");
                    Info.DealFlag = (CommandState)XmlFuns.ReadChildNodeInt(CmdNode, "DealFlag");
                    // Running tasks and sends cannot be resumed after a restart, so states 1 and 2
                    // start over at 0. For example, a command saved as 2 is sent to the players
                    // again, while one saved as 3 stays finished.
                    if (Info.SendToPlayer != SEND_FINISHED) Info.SendToPlayer = SEND_WAITING;
                    m_Commands.Add(Info);
                }
            }
            catch (Exception Ce)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, Ce.Message + Ce.StackTrace);
            }
        }

        /*
         * 定时处理指令: 丢弃过期指令,检查处理中的任务,执行下一条可以执行的指令
         */
        private void DeleCommandDealer(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed fires on pool threads. If the previous tick is still busy, for example with
            // a slow HTTP report, this tick is skipped rather than waiting.
            if (!Monitor.TryEnter(m_DealLock)) return;
            try
            {
                List<CommandInfo> Commands;
                lock (m_Commands)
                {
                    // Expired commands are removed together with their command files. The snapshot
                    // taken next lets the rest of the tick run without holding the queue lock, so
                    // AddCommand is not held up by long work.
                    foreach (CommandInfo Info in m_Commands.FindAll(c => c.ValidTime < DateTime.Now))
                    {
                        m_Commands.Remove(Info);
                        File.Delete(CommandFileName(Info.Id));
                        ShowMsg(string.Format("指令过期,丢弃指令ID:{0},类型:{1}", Info.Id, Info.TypeId));
                    }
                    Commands = new List<CommandInfo>(m_Commands);
                }

                // Running tasks are checked before anything new starts. A finished task is
                // reported, or for an insert programme its next screen is started, within this
                // same tick.
                foreach (CommandInfo Info in Commands)
                {
                    if (Info.SendToPlayer == SEND_DEALING) CheckTask(Info);
                }
                foreach (CommandInfo Info in Commands)
                {
                    // ExecuteCommand returns true when it started or closed a command, which ends
                    // the loop, so at most one such command is handled per tick. A false return
                    // (no player online, a task busy) moves on to the next waiting command.
                    if (Info.SendToPlayer == SEND_WAITING && ExecuteCommand(Info)) break;
                }
                // Called every tick; the text comparison inside keeps unchanged ticks from
                // writing.
                SaveCommandFile();
            }
            catch (Exception Ce)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, Ce.Message + Ce.StackTrace);
            }
            finally
            {
                Monitor.Exit(m_DealLock);
            }
        }

        /*
         * 执行一条指令,返回false表示现在不能执行(播放器不在线、其它任务处理中),下次再试
         */
        private bool ExecuteCommand(CommandInfo Info)
        {
            // The command's content is read from its file on every attempt. A missing file closes
            // the command as failed instead of retrying it.
            XmlNode CmdNode = LoadCommand(Info.Id);
            if (CmdNode == null)
            {
                FinishCommand(Info, false, "指令文件不存在或格式错误");
                return true;
            }
            XmlNode Body = XmlFuns.FindChildNode(CmdNode, "Body");

            switch (Info.TypeId)
            {
                case 1009:
                    //频道更新
                    return StartChanel(Info, Body);
                case 1001:
                    //开始播放
                    return SendToPlayers(Info, Body, () => new StartPlayReq());
                case 1002:
                    //停止播放
                    return SendToPlayers(Info, Body, () => new StopPlayReq());
                case 1007:
                    //插播消息
                    return SendToPlayers(Info, Body, () => ReadInsertMsg(Body));
                case 1008:
                    //插播节目
                    if (Info.Screens == null)
                    {
                        List<PlayerSession.PlayerInfo> Players = GetPlayers(Body);
                        if (Players.Count <= 0) return false;
                        Info.Screens = Players.ConvertAll(p => p.ScreenCode);
                    }
                    return StartInsertItem(Info, Body);
                case 1012:
                    //停止插播节目,还在下载的插播节目也不再播放
                    InsertProjectAnalysis ItemAna = GlobeInstances.SessionDataInstance().InsertItemAna;
                    // The running insert task is flagged to abort before the stop request goes to
                    // the players.
                    if (ItemAna != null && !ItemAna.DealFinished) ItemAna.AbortOverFlag = true;
                    return SendToPlayers(Info, Body, () => new StopInsertProjectReq());
                case 1013:
                    //停止插播消息
                    return SendToPlayers(Info, Body, () => new StopInsertMsgReq());
                default:
                    // An unknown type is logged and closed as failed, so it is not tried again on
                    // every tick.
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "未知的指令类型" + Info.TypeId + ",指令ID" + Info.Id);
                    FinishCommand(Info, false, "未知的指令类型" + Info.TypeId);
                    return true;
            }
        }

        /*
         * 指令涉及的在线播放器: Body/ScreenCode指定一个屏幕,否则所有在线播放器
         */
        private List<PlayerSession.PlayerInfo> GetPlayers(XmlNode Body)
        {
            string ScreenCode = XmlFuns.ReadChildNodeText(Body, "ScreenCode");
            if (string.IsNullOrEmpty(ScreenCode)) return GlobeInstances.PlayerSessionInstance().GetLinePlayInfos();

            List<PlayerSession.PlayerInfo> Players = new List<PlayerSession.PlayerInfo>();
            // A named screen that is not online gives an empty list, which callers treat as a
            // reason to try again later.
            PlayerSession.PlayerInfo Player = GlobeInstances.PlayerSessionInstance().GetLinePlayInfo(ScreenCode);
            if (Player != null) Players.Add(Player);
            return Players;
        }

        /// <summary>
        /// Builds a fresh request for each player because each one carries that player's screen
        /// code. Succeeds if at least one pipe send worked; for example, with two players online
        /// and one pipe failing, the command still stays in state 2.
        /// </summary>
        private bool SendToPlayers(CommandInfo Info, XmlNode Body, Func<ProtocolSendBase> NewReq)
        {
            List<PlayerSession.PlayerInfo> Players = GetPlayers(Body);
            if (Players.Count <= 0) return false;

            //发送前设置,播放器的回包可能先于发送返回
            Info.SendToPlayer = SEND_TOPLAYER;
            bool Sent = false;
            foreach (PlayerSession.PlayerInfo Player in Players)
            {
                ProtocolSendBase Req = NewReq();
                Req.ScreenCode = Player.ScreenCode;
                if (ClassPipe.SendProData(Player.PipeName, Req))
                {
                    Sent = true;
                    string Msg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}", Req.Tid, Req.ScreenCode, Player.PipeName, "发送客户端指令,指令ID" + Info.Id);
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, Msg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PLAYER, Msg);
                }
            }
            // If nothing was sent, the command goes back to waiting for a later tick. This happens
            // only while it is still in state 2, so a state already changed elsewhere is kept.
            if (!Sent && Info.SendToPlayer == SEND_TOPLAYER) Info.SendToPlayer = SEND_WAITING;
            return Sent;
        }

        private InsertMsgReq ReadInsertMsg(XmlNode Body)
        {
            InsertMsgReq Req = new InsertMsgReq();
            // A missing or non-numeric value leaves the int at 0, since TryParse sets its out
            // argument to 0 on failure.
            int.TryParse(XmlFuns.ReadChildNodeText(Body, "PlayTime"), out Req.PlayTime);
            Req.PlaySpeed = XmlFuns.ReadChildNodeText(Body, "PlaySpeed");
            int.TryParse(XmlFuns.ReadChildNodeText(Body, "Height"), out Req.Height);
            int.TryParse(XmlFuns.ReadChildNodeText(Body, "FontSize"), out Req.FontSize);
            Req.FontName = XmlFuns.ReadChildNodeText(Body, "FontName");
            Req.FontColor = XmlFuns.ReadChildNodeText(Body, "FontColor");
            Req.BgColor = XmlFuns.ReadChildNodeText(Body, "BgColor");
            Req.ContentText = XmlFuns.ReadChildNodeText(Body, "ContentText");
            return Req;
        }

        /*
         * 开始频道下载任务;正在处理同一频道时终止它,等它结束后再开始
         */
        private bool StartChanel(CommandInfo Info, XmlNode Body)
        {
            long ChanelId;
            // A missing or non-numeric ChannelId becomes 0.
            long.TryParse(XmlFuns.ReadChildNodeText(Body, "ChannelId"), out ChanelId);

            ChannelAnalysis Running = GlobeInstances.SessionDataInstance().ChanelAna;
            // Only one channel task runs at a time. If the running task is for the same channel,
            // it is flagged to abort. Either way this command waits and is tried again on a later
            // tick, once the running task reports finished.
            if (Running != null && !Running.DealFinished)
            {
                if (Running.DealingChanelId == ChanelId) Running.AbortOverFlag = true;
                return false;
            }
            // The task is recorded both on the command, for CheckTask, and in the session data,
            // where the next StartChanel looks for a running task.
            Info.Task = GlobeInstances.SessionDataInstance().ChanelAna = ChannelAnalysis.StartChanelTask(ChanelId);
            Info.SendToPlayer = SEND_DEALING;
            ShowMsg(string.Format("开始频道更新,指令ID:{0},频道:{1}", Info.Id, ChanelId));
            return true;
        }

        /*
         * 为下一个屏幕开始插播任务;正在为同一屏幕插播时终止它,等它结束后再开始
         */
        private bool StartInsertItem(CommandInfo Info, XmlNode Body)
        {
            InsertProjectAnalysis Running = GlobeInstances.SessionDataInstance().InsertItemAna;
            if (Running != null && !Running.DealFinished)
            {
                CommandInfo RunningCmd;
                lock (m_Commands) RunningCmd = m_Commands.Find(c => c.Task == Running);
                // The running insert is aborted only when it belongs to another command aimed at
                // the same screen as this command's next one. For example, command A inserting on
                // screen S1 is aborted when command B's next screen is S1, but not when it is S2.
                // Either way this command waits.
                if (RunningCmd != null && RunningCmd != Info && RunningCmd.Target == Info.Screens[0]) Running.AbortOverFlag = true;
                return false;
            }
            InsertProjectAnalysis.InsertProjectInfo Ipi = new InsertProjectAnalysis.InsertProjectInfo();
            long.TryParse(XmlFuns.ReadChildNodeText(Body, "ItemId"), out Ipi.ItemId);
            int.TryParse(XmlFuns.ReadChildNodeText(Body, "PlayTime"), out Ipi.PlayTime);
            // The next screen is taken off the front of the list and kept as Target. This is how a
            // later command's check above learns which screen this task covers.
            Ipi.ScreenCode = Info.Target = Info.Screens[0];
            Info.Screens.RemoveAt(0);
            Info.Task = GlobeInstances.SessionDataInstance().InsertItemAna = InsertProjectAnalysis.StartItemTask(Ipi);
            Info.SendToPlayer = SEND_DEALING;
            ShowMsg(string.Format("开始插播节目,指令ID:{0},节目:{1},屏幕:{2}", Info.Id, Ipi.ItemId, Ipi.ScreenCode));
            return true;
        }

        /*
         * 检查频道或插播任务是否结束;插播节目成功后继续通知下一个屏幕
         */
        private void CheckTask(CommandInfo Info)
        {
            // A channel task closes the command, whatever its result.
            ChannelAnalysis ChanelAna = Info.Task as ChannelAnalysis;
            if (ChanelAna != null)
            {
                if (ChanelAna.DealFinished) FinishCommand(Info, ChanelAna.DealSuccessed, "频道更新");
                return;
            }
            InsertProjectAnalysis ItemAna = Info.Task as InsertProjectAnalysis;
            if (ItemAna == null || !ItemAna.DealFinished) return;
            // After a successful screen, the same command starts the next one, reading Body from
            // the file again. If that start has to wait, the command stays in state 1 holding its
            // finished task, so the next tick comes back here and tries again. A failure closes
            // the command and the remaining screens are not attempted.
            if (ItemAna.DealSuccessed && Info.Screens.Count > 0)
            {
                StartInsertItem(Info, XmlFuns.FindChildNode(LoadCommand(Info.Id), "Body"));
                return;
            }
            FinishCommand(Info, ItemAna.DealSuccessed, "插播节目");
        }

        /*
         * 指令完成:本地指令移出队列;服务器指令上报处理结果,留在队列里直到过期,重复下发时不再执行
         */
        private void FinishCommand(CommandInfo Info, bool Successed, string ExecMsg)
        {
            // State and task are set first, so the command is never executed or checked again,
            // whatever happens with the report below.
            Info.SendToPlayer = SEND_FINISHED;
            Info.Task = null;
            ShowMsg(string.Format("指令处理完成,指令ID:{0},类型:{1},{2},结果:{3}", Info.Id, Info.TypeId, ExecMsg, Successed ? "成功" : "失败"));
            // Local commands (id zero or below) are not reported; they leave the queue and their
            // command file is deleted.
            if (Info.Id <= 0)
            {
                lock (m_Commands) m_Commands.Remove(Info);
                File.Delete(CommandFileName(Info.Id));
                return;
            }

            // DealFlag moves to uploaded only when the HTTP call returns OK and the server answers
            // with a success code, and RespBase is read only in that case. A failed report leaves
            // the flag at being reported.
            Info.DealFlag = CommandState.CsDealUnUpLoad;
            InstructionsResultsUpReq Req = new InstructionsResultsUpReq();
            Req.WaitingCount = 0;
            Req.SeqNo = Info.Id;
            Req.ExecCode = Successed ? ConstDef.COMMAND_SUCESS_STATE : ConstDef.COMMAND_FAIL_STATE;
            Req.ExecMsg = ExecMsg;

            ProtocolRespBase RespBase = null;
            int Ret = HttpRequestService.ReqHttpXmlPack(Req, ref RespBase);
            if (Ret == ConstDef.SERVER_HTTPREQ_RETURN_OK && RespBase.RespCode == ServerResponseCode.SUCCESS) Info.DealFlag = CommandState.CsDealUpload;

            string Content = string.Format("TID:{0},请求返回:{1},详细说明:{2}", Req.Tid, Ret, "上报指令处理结果,指令ID" + Info.Id);
            GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, Content);
            MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, Content);
        }

        private static string CommandFileName(long Id)
        {
            // For example, Id 42 gives <CmdRootPath>cmd-42.xml, and local Id -3 gives
            // <CmdRootPath>cmd--3.xml.
            return string.Format("{0}cmd-{1}.xml", GlobeVar.CmdRootPath, Id);
        }

        /*
         * 读取指令文件 cmd-<Id>.xml 的 Command 节点,文件不存在时返回null
         */
        private static XmlNode LoadCommand(long Id)
        {
            if (!File.Exists(CommandFileName(Id))) return null;
            XmlDocument Doc = new XmlDocument();
            // With no resolver, DTDs and external entities named in the file are not fetched while
            // it loads.
            Doc.XmlResolver = null;
            Doc.Load(CommandFileName(Id));
            // Returns the Command element under the root; its Body child holds the fields each
            // command type reads.
            return XmlFuns.FindChildNode(XmlFuns.GetRootNode(Doc), "Command");
        }

        /// <summary>
        /// Each status line goes to the log at info level and is also posted through
        /// MessageInfoClass as a process-description message.
        /// </summary>
        private void ShowMsg(string Msg)
        {
            GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, Msg);
            MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, Msg);
        }
    }
}

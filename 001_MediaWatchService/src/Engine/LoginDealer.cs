/*
 * Runs the terminal's startup handshake with the server in one call of LoginDelaerFun: register
 * when no registration code is stored, log in, fetch download server URLs, report screens to learn
 * their channels, queue one channel update command per distinct channel, then download the
 * strategy. Each step returns true or false and leaves a status text in RetMsg, which the driver
 * posts. The first failing step sets the login state to FailConnected and ends the run; a failed
 * strategy download only reports. Steps share state through HardWareCache (registration code,
 * machine code, screens) and SessionData (login state, session id, download URLs), so their order
 * matters.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security.Cryptography;

using MediaWatchService.ServerProtocol;

namespace MediaWatchService.Engine
{
    public class LoginDealer
    {
        /// <summary>
        /// Id counter for the channel update commands queued by LoginDelaerFun. It is static and is
        /// only decremented before use, so ids run -1, -2, -3 over the life of the process, and
        /// each id names both the command file and the queued command.
        /// </summary>
        static int CmdIdChanelUpdate = 0;
        /// <summary>
        /// Collects host facts into a registration request, sends it, and on success stores the
        /// returned code, the machine code and the screen list in HardWareCache. An empty IP, MAC,
        /// host name or machine code, or an empty screen list, stops before any request is sent. An
        /// empty OS version or a zero memory, disk or CPU count only sets RetMsg and the request
        /// still goes out; every outcome after sending assigns RetMsg again.
        /// </summary>
        private static bool RegisterProc(ref string RetMsg)
        {
            TerminalRegisterReq RegisterMsg = new TerminalRegisterReq();

            //获取网络ip
            RegisterMsg.Ip = CommonTools.NetIpAddress();
            if (string.IsNullOrEmpty(RegisterMsg.Ip))
            {
                // Messages built before sending carry the request's TID with a "not yet requested"
                // status in place of a return code.
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, "还未请求", "注册时,获取IP地址为空");
                return false;
            }
            //获取mac
            RegisterMsg.Mac = CommonTools.SysMacAddress();

            if (string.IsNullOrEmpty(RegisterMsg.Mac))
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, "还未请求", "注册时,获取MAC地址为空");
                return false;
            }

            //机器名
            RegisterMsg.Name = CommonTools.SysHostName();
            if (string.IsNullOrEmpty(RegisterMsg.Name))
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, "还未请求", "注册时,获取机器名为空");
                return false;
            }

            //os版本
            RegisterMsg.Os = CommonTools.SysOsVersion();
            if (string.IsNullOrEmpty(RegisterMsg.Os))
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, "还未请求", "注册时,获取操作系统版本号为空");
            }

            //机器标识码
            RegisterMsg.Mark = CommonTools.MachineCode();
            if (string.IsNullOrEmpty(RegisterMsg.Mark))
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, "还未请求", "注册时,获取机器码为空");
                return false;
            }

            //机器内存
            RegisterMsg.Memory = (int)CommonTools.SysMemorySize();
            if (RegisterMsg.Memory <= 0)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, "还未请求", "注册时,获取机器内存大小为零");
            }

            //终端类型
            RegisterMsg.TerminalType = string.Empty;

            //客户端版本号
            RegisterMsg.TerminalVersion = AppConfig.Instance().AppVersion;

            //启动应用程序目录的磁盘名
            //获取磁盘大小
            string diskName = Path.GetPathRoot(Application.StartupPath);
            // Free space is measured on the drive root of the startup folder, e.g. C:\ for a
            // service started from C:\App\Service.
            RegisterMsg.Disk = CommonTools.DiskFreeSize(diskName);
            if (RegisterMsg.Disk <= 0)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, "还未请求", "注册时,获取磁盘空间大小为零");
            }

            //获取CPU核数
            RegisterMsg.CpuCoreCount = CommonTools.SysCpuCoreCount();
            if (RegisterMsg.CpuCoreCount <= 0)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, "还未请求", "注册时,获取CPU核心数大小为零");
            }


            //获取屏幕分辨率

            List<ScreenInfo> screenList = null;
            CommonTools.SysScreenSeriNos(ref screenList);
            RegisterMsg.ScreenInfoList = screenList;
            // An empty screen list stops registration here; ChannelProc also fails later when the
            // cached screen list is empty.
            if (RegisterMsg.ScreenInfoList.Count <= 0)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, "还未请求", "注册时,获取屏幕个数为零");
                return false;
            }



            ProtocolRespBase registerMsgResp = null;
            // ReqHttpXmlPack returns a status code and fills the response through the ref
            // argument; the response is read only when the status is OK.
            int ret = HttpRequestService.ReqHttpXmlPack(RegisterMsg, ref registerMsgResp);
            if (ConstDef.SERVER_HTTPREQ_RETURN_OK == ret)
            {
                // The cast uses as, so a reply of another packet type yields null and is reported
                // instead of throwing.
                TerminalRegisterResp registerResp = registerMsgResp as TerminalRegisterResp;
                if (registerResp == null)
                {
                    RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, ret, "注册时,收到错误的包类型");
                    return false;
                }
                if (registerResp.RespCode == ServerResponseCode.SUCCESS)
                {
                    //保存终端唯一id
                    HardWareCache.Instance().UUID = registerResp.RegisterCode;
                    HardWareCache.Instance().CreateDt = DateTime.Now;
                    HardWareCache.Instance().MachineCode = RegisterMsg.Mark;
                    // Screen details are copied from the same list that was sent in this request,
                    // so the cache holds the screens this registration reported; ChannelProc later
                    // reads them back by guid.
                    List<HardWareCache.HardScreenInfo> tmpList = new List<HardWareCache.HardScreenInfo>();
                    foreach (ScreenInfo screenInfo in screenList)
                    {
                        HardWareCache.HardScreenInfo hardScreenInfo = new HardWareCache.HardScreenInfo();
                        hardScreenInfo.ScreenCode = screenInfo.Guid;
                        hardScreenInfo.ScreenName = screenInfo.ScreenName;
                        hardScreenInfo.Resolution = screenInfo.Resolution;
                        hardScreenInfo.ColorDepth = screenInfo.ColorDepth;
                        tmpList.Add(hardScreenInfo);
                    }
                    HardWareCache.Instance().ScreenCodes = tmpList;
                    // SaveCfg runs after the code, creation time, machine code and screens are all
                    // set, so the saved record holds them together.
                    HardWareCache.Instance().SaveCfg();

                    //开始生成session进程对象
                    GlobeInstances.PlayerSessionInstance().InitSessionPlayer();


                    RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, ret, "注册成功");
                    return true;
                }
                else
                {
                    RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, ret, "注册失败,服务器返回码" + registerResp.RespCode);
                    return false;
                }
            }
            else if (ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT == ret)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, ret, "注册时,无法连接到服务器");
                return false;
            }
            else if (ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR == ret)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, ret, "注册时,无法解析XML文件");
                return false;
            }
            else if (ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND == ret)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, ret, "注册时,无法找到TID");
                return false;
            }
            else if (ret == 2003)
            {
                // The message box blocks this thread until it is closed; when it returns OK the
                // whole service process is killed, so the return below is not reached in that
                // case.
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, ret, "注册时,已达到最大连接数");
                if (DialogResult.OK == MessageBox.Show(RetMsg, "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information))
                {
                    Process.GetCurrentProcess().Kill();
                }
                return false;
            }
            else
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", RegisterMsg.Tid, ret, "注册时,未知错误");
                return false;
            }
        }

        //app路径，需要值
        // \\Player\\Player.exe,\\Player1\\Player.exe,\\Player2\\Player.exe，
        //\\MediaWatchService.exe单独去启动，例外
        private static bool LoginProc(ref string RetMsg)
        {
            // Cutting at the last separator gives the parent of the startup folder, e.g.
            // C:\App\Service becomes C:\App; the Player, Player1 and Player2 folders are looked
            // for there.
            string dirString = Application.StartupPath;
            int index = dirString.LastIndexOf(Path.DirectorySeparatorChar);
            dirString = dirString.Remove(index);

            Process findProc = null;

            #region 启动播放器

            // Each of the three player executables is started only when FindProcess does not
            // report it running and the file exists; a missing folder is skipped without any
            // message. The start call converts the backslashes to the platform separator.
            if (!CommonTools.FindProcess(dirString + "\\Player\\Player.exe", ref findProc))
            {
                if (File.Exists(dirString + "\\Player\\Player.exe"))
                    Process.Start((dirString + "\\Player\\Player.exe").Replace('\\', Path.DirectorySeparatorChar));
            }
            if (!CommonTools.FindProcess(dirString + "\\Player1\\Player.exe", ref findProc))
            {

                if (File.Exists(dirString + "\\Player1\\Player.exe"))
                    Process.Start((dirString + "\\Player1\\Player.exe").Replace('\\', Path.DirectorySeparatorChar));

            }
            if (!CommonTools.FindProcess(dirString + "\\Player2\\Player.exe", ref findProc))
            {
                if (File.Exists(dirString + "\\Player2\\Player.exe"))
                    Process.Start((dirString + "\\Player2\\Player.exe").Replace('\\', Path.DirectorySeparatorChar));
            }

            #endregion

            TerminalLoginReq LoginReqMsg = new TerminalLoginReq();
            // Login needs the registration code; it is empty when registration has not succeeded
            // or an earlier login cleared it.
            if (string.IsNullOrEmpty(HardWareCache.Instance().UUID))
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", LoginReqMsg.Tid, "还未请求", "登陆时,注册码为空");
                return false;
            }

            LoginReqMsg.RegisterCode = HardWareCache.Instance().UUID;

            //生成验证码
            string md5String = CommonTools.TimeToStringOwn(LoginReqMsg.SendTime) + HardWareCache.Instance().UUID + HardWareCache.Instance().MachineCode;
            // The validation code is the MD5 hash of the send time text, the registration code and
            // the machine code, joined in that order. SendTime is read from this request, so the
            // hash covers the time that is sent with it.
            md5String = CommonTools.ToMd5HashString(md5String);
            LoginReqMsg.ValidCode = md5String;
            ProtocolRespBase loginMsgResp = null;
            int ret = HttpRequestService.ReqHttpXmlPack(LoginReqMsg, ref loginMsgResp);
            if (ConstDef.SERVER_HTTPREQ_RETURN_OK == ret)
            {
                TerminalLoginResp LoginRespData = loginMsgResp as TerminalLoginResp;

                if (LoginRespData == null)
                {
                    RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", LoginReqMsg.Tid, ret, "登陆时,收到的回包类型错误");
                    return false;
                }

                if (LoginRespData.RespCode == ServerResponseCode.LOGIN_MD5_ERROR)
                {
                    // On a hash mismatch or an unknown registration code, the stored code is
                    // cleared and saved. The next LoginDelaerFun run then registers again instead
                    // of retrying the same code.
                    HardWareCache.Instance().UUID = string.Empty;
                    HardWareCache.Instance().SaveCfg();
                    RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", LoginReqMsg.Tid, ret, "登陆失败,服务器返回" + LoginRespData.RespCode);
                    return false;
                }
                else if (LoginRespData.RespCode == ServerResponseCode.LOGIN_REGISTER_CODE_NOT_EXISTS)
                {
                    HardWareCache.Instance().UUID = string.Empty;
                    HardWareCache.Instance().SaveCfg();
                    RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", LoginReqMsg.Tid, ret, "登陆失败,服务器返回" + LoginRespData.RespCode);
                    return false;
                }
                else if (LoginRespData.RespCode != ServerResponseCode.SUCCESS)//返回码0是成功
                {
                    RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", LoginReqMsg.Tid, ret, "登陆失败,服务器返回" + LoginRespData.RespCode);
                    return false;
                }

                // The session id is stored only after every failure code has been ruled out, so a
                // failed login never replaces it.
                GlobeInstances.SessionDataInstance().SessionId = LoginRespData.SessionId;

                //设置终端名称
                if (LoginRespData.TerminalName != string.Empty && AppConfig.Instance().TerminalName != LoginRespData.TerminalName)
                {
                    // The server's terminal name replaces the local one only when it is non-empty
                    // and different, so the config is saved only when it actually changes.
                    AppConfig.Instance().TerminalName = LoginRespData.TerminalName;
                    AppConfig.Instance().SaveCfg();
                }
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", LoginReqMsg.Tid, ret, "登陆成功");
                return true;
            }
            else if (ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT == ret)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", LoginReqMsg.Tid, ret, "无法连接到服务器");
                return false;
            }
            else if (ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR == ret)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", LoginReqMsg.Tid, ret, "无法解析收到XML文件格式");
                return false;
            }
            else if (ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND == ret)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", LoginReqMsg.Tid, ret, "解析XML时无法找到TID");
                return false;
            }
            else
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", LoginReqMsg.Tid, ret, "未知错误");
                return false;
            }
        }

        /// <summary>
        /// Asks the server for download servers and replaces SessionData's URL list with one entry
        /// per returned item, copying Url to DownUrl and Priority to Prot. An empty list counts as
        /// failure, and SetDownServerUrls is not called, so the previous URLs stay in place.
        /// </summary>
        private static bool ServerAddrQueryProc(ref string RetMsg)
        {
            DownLoadServerReq DownServerReq = new DownLoadServerReq();
            ProtocolRespBase DownServerMsgResp = null;
            int ret = HttpRequestService.ReqHttpXmlPack(DownServerReq, ref DownServerMsgResp);
            if (ConstDef.SERVER_HTTPREQ_RETURN_OK == ret)
            {
                DownLoadServerResp DownServerResp = DownServerMsgResp as DownLoadServerResp;
                if (DownServerResp == null)
                {
                    RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", DownServerReq.Tid, ret, "查询服务器地址,包类型错误");
                    return false;
                }
                if (DownServerResp.DownloadInfoList.Count <= 0)
                {
                    RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", DownServerReq.Tid, ret, "查询服务器地址为空");
                    return false;
                }
                List<SessionData.DownServerUrlInfo> DownServerList = new List<SessionData.DownServerUrlInfo>();
                foreach (DownloadInfo downServerMsg in DownServerResp.DownloadInfoList)
                {
                    SessionData.DownServerUrlInfo downServerUrlMsg = new SessionData.DownServerUrlInfo();
                    downServerUrlMsg.DownUrl = downServerMsg.Url;
                    downServerUrlMsg.Prot = downServerMsg.Priority;
                    DownServerList.Add(downServerUrlMsg);
                }
                GlobeInstances.SessionDataInstance().SetDownServerUrls(DownServerList);
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", DownServerReq.Tid, ret, "查询服务器地址成功");
                return true;
            }
            else if (ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT == ret)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", DownServerReq.Tid, ret, "查询服务器地址,连接服务器失败");
                return false;
            }
            else if (ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND == ret)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", DownServerReq.Tid, ret, "查询服务器地址,找不到TID");
                return false;
            }
            else if (ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR == ret)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", DownServerReq.Tid, ret, "查询服务器地址,可能无法连接服务器-4");
                return false;
            }
            else
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", DownServerReq.Tid, ret, "查询服务器地址,未知错误");
                return false;
            }
        }
        /// <summary>
        /// Reports the cached screens to the server and writes the channel id returned for each
        /// screen into the matching player info. Screens come from HardWareCache rather than a
        /// fresh scan, so the guids sent are the registered ones; the scan only refreshes
        /// resolution and colour depth.
        /// </summary>
        private static bool ChannelProc(ref string RetMsg)
        {
            //所属频道查询
            ScreenMsgUpReq ScreenMsg = new ScreenMsgUpReq();


            //从硬件cache中取得屏幕编码
            List<HardWareCache.HardScreenInfo> ScreenCodes = HardWareCache.Instance().ScreenCodes;

            if (ScreenCodes.Count <= 0)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", ScreenMsg.Tid, "还未请求", "所属频道查询,屏幕个数为零");
                return false;
            }
            //获取屏幕分辨率
            List<ScreenInfo> screenList = null;
            CommonTools.SysScreenSeriNos(ref screenList);

            List<ScreenInfo> tmpList = new List<ScreenInfo>();
            // Each cached screen is looked up by guid in the live scan. A match supplies the
            // current resolution and colour depth; otherwise the cached values are sent, e.g. a
            // monitor unplugged since registration is still reported with its registered
            // resolution.
            foreach (HardWareCache.HardScreenInfo screenCode in ScreenCodes)
            {
                ScreenInfo screenInfo = new ScreenInfo();
                screenInfo.Guid = screenCode.ScreenCode;
                screenInfo.ScreenName = screenCode.ScreenName;
                bool isFind = false;
                foreach (ScreenInfo info in screenList)
                {
                    if (screenCode.ScreenCode == info.Guid)
                    {
                        screenInfo.Resolution = info.Resolution;
                        screenInfo.ColorDepth = info.ColorDepth;
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    screenInfo.Resolution = screenCode.Resolution;
                    screenInfo.ColorDepth = screenCode.ColorDepth;
                }
                tmpList.Add(screenInfo);
            }

            ScreenMsg.ScreenInfoList = tmpList;
            ProtocolRespBase ScreenMsgResp = null;
            int ret = HttpRequestService.ReqHttpXmlPack(ScreenMsg, ref ScreenMsgResp);
            if (ret == ConstDef.SERVER_HTTPREQ_RETURN_OK)
            {
                ScreenMsgUpResp screenResp = ScreenMsgResp as ScreenMsgUpResp;
                if (screenResp == null)
                {
                    RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", ScreenMsg.Tid, ret, "所属频道查询,回包类型错误");
                    return false;
                }

                // Guids with no player info are skipped, and players missing from the reply keep
                // their previous channel id.
                foreach (ScreenRespInfo screenRespInfo in screenResp.ScreenRespInfoList)
                {
                    PlayerSession.PlayerInfo playerInfo = GlobeInstances.PlayerSessionInstance().GetPlayInfo(screenRespInfo.Guid);
                    if (playerInfo != null)
                        playerInfo.ChanelId = screenRespInfo.ChannelId;
                }
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", ScreenMsg.Tid, ret, "所属频道查询成功");
                return true;
            }
            else if (ret == ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", ScreenMsg.Tid, ret, "所属频道查询,无法连接到服务器");
                return false;
            }
            else if (ret == ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", ScreenMsg.Tid, ret, "所属频道查询,无法解析XML文件格式");
                return false;
            }
            else if (ret == ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", ScreenMsg.Tid, ret, "所属频道查询,无法找到TID");
                return false;
            }
            else if (ret == ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR)
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", ScreenMsg.Tid, ret, "所属频道查询,未知错误-4");
                return false;
            }
            else
            {
                RetMsg = String.Format("TID:{0},请求返回:{1},详细说明:{2}", ScreenMsg.Tid, ret, "所属频道查询,未知错误");
                return false;
            }
        }
        /// <summary>
        /// Downloads this terminal's strategy file, named by its registration code under Stg on
        /// SessionData's UseFulDownUrl, into Strategy.xml in the startup folder. It then parses the
        /// file into CurrentStrategy.
        /// </summary>
        private static bool StrategyProc(ref string RetMsg)
        {
            try
            {
                string UUID = HardWareCache.Instance().UUID;
                string ServerFileName = String.Format("{0}/{1}", Application.StartupPath, "Strategy.xml");
                string DownUrl = GlobeInstances.SessionDataInstance().UseFulDownUrl;
                string Url = String.Format("{0}/Stg/{1}.xml", DownUrl, UUID);
                bool DownRet = GlobeInstances.HttpDownItemInstance().DownloadSmallFile(Url, ServerFileName);

                if (!DownRet)
                {
                    GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, "下载策略文件出错" + Url);
                    RetMsg = "下载策略文件出错" + Url;
                    return false;
                }
                GlobeInstances.SessionDataInstance().CurrentStrategy = LoadStrategyXml(ServerFileName);
                RetMsg = "下载策略文件成功";
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed XML load in LoadStrategyXml, is logged and
                // reported as a download error; CurrentStrategy is then left unchanged, because
                // the assignment is never reached.
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, ex.Message + ex.StackTrace);
                RetMsg = "下载策略文件出错";
                return false;
            }
        }

        /// <summary>
        /// Expects the root node, then Strategy, then Body, with Id, StartupTime, CloseTime, Weeks
        /// and UpdateTime under Body. A missing file or any missing level returns an empty
        /// StrategyInfo; a malformed file makes Load throw to the caller.
        /// </summary>
        private static SessionData.StrategyInfo LoadStrategyXml(string StrategyXml)
        {
            SessionData.StrategyInfo RetStrategy = new SessionData.StrategyInfo();
            if (!File.Exists(StrategyXml)) return RetStrategy;

            XmlDocument doc = new XmlDocument();
            doc.Load(StrategyXml);

            XmlNode rootNode = XmlFuns.GetRootNode(doc);
            if (rootNode == null) return RetStrategy;

            XmlNode StrategyNode = XmlFuns.FindChildNode(rootNode, "Strategy");
            if (StrategyNode == null) return RetStrategy;

            XmlNode BodyNode = XmlFuns.FindChildNode(StrategyNode, "Body");
            if (BodyNode == null) return RetStrategy;

            // TryParse writes 0 to StrategyId when Id is missing or not a number, e.g. the text
            // 12a gives 0.
            long.TryParse(XmlFuns.ReadChildNodeText(BodyNode, "Id"), out RetStrategy.StrategyId);
            RetStrategy.StartupTime = XmlFuns.ReadChildNodeText(BodyNode, "StartupTime");
            RetStrategy.CloseTime = XmlFuns.ReadChildNodeText(BodyNode, "CloseTime");
            RetStrategy.Weeks = XmlFuns.ReadChildNodeText(BodyNode, "Weeks");
            RetStrategy.UpdateTime = XmlFuns.ReadChildNodeText(BodyNode, "UpdateTime");
            return RetStrategy;
        }
        /// <summary>
        /// Writes a command file shaped as Sgds/Command, with a Head and a Body that carries only
        /// the channel id. Cid and SeqNo are -1 and the timestamp is one year ahead; Save
        /// overwrites any file of the same name.
        /// </summary>
        private static void WriteChanelDefaultXml(long ChanelId, string FileName)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode rootNode = XmlFuns.CreateRootNode(doc, "Sgds");

            XmlNode cmdNode = XmlFuns.AddChildNode(rootNode, "Command");
            XmlNode headNode = XmlFuns.AddChildNode(cmdNode, "Head");
            XmlFuns.EditChildNodeValue(headNode, "Cid", "-1");
            XmlFuns.EditChildNodeValue(headNode, "SeqNo", "-1");
            XmlFuns.EditChildNodeValue(headNode, "Version", ConstDef.SERVER_PROTOCOL_VERSION);
            // ToString uses the current culture, so the timestamp text depends on the machine's
            // regional settings.
            XmlFuns.EditChildNodeValue(headNode, "Timestamp", DateTime.Now.AddDays(365).ToString());
            XmlNode updateNode = XmlFuns.AddChildNode(cmdNode, "Body");
            XmlFuns.EditChildNodeValue(updateNode, "ChannelId", ChanelId.ToString());

            doc.Save(FileName);
        }

        /// <summary>
        /// 登陆业务处理线程.
        /// </summary>
        public static void LoginDelaerFun()
        {
            // The state stays Connecting for the whole run; every exit path below sets either
            // FailConnected or Logined.
            GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.Connecting;
            try
            {
                string RetMsg = string.Empty;

                // Registration runs only when no code is stored. The check after it stops the run
                // when registration returned true but the stored code is still empty.
                if (string.IsNullOrEmpty(HardWareCache.Instance().UUID))
                {
                    if (!RegisterProc(ref RetMsg))
                    {
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);
                        GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.FailConnected;
                        return;
                    }
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);//显示当前请求状态
                }

                if (string.IsNullOrEmpty(HardWareCache.Instance().UUID))
                {
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "注册码为空不能进行登录操作");
                    GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.FailConnected;
                    return;
                }

                if (!LoginProc(ref RetMsg))
                {
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);//显示当前请求状态
                    GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.FailConnected;
                    return;
                }

                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);//显示当前请求状态

                //服务器地址查询
                if (!ServerAddrQueryProc(ref RetMsg))
                {
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);//显示当前请求状态
                    GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.FailConnected;
                    return;
                }
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);//显示当前请求状态

                if (!ChannelProc(ref RetMsg))
                {
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);//显示当前请求状态
                    GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.FailConnected;
                    return;
                }

                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);

                // These player infos carry the channel ids that ChannelProc has just set.
                List<PlayerSession.PlayerInfo> playerInfoList = GlobeInstances.PlayerSessionInstance().GetPlayInfos();
                // With no player sessions the login fails like any step before it, and the
                // heartbeat logs in again.
                if (playerInfoList == null || playerInfoList.Count <= 0)
                {
                    GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.FailConnected;
                    return;
                }
                // addChannelList keeps each channel id once, so players that share a channel get
                // one command. With channels 5, 5 and 7 on the first run, cmd--1.xml is written
                // for 5 and cmd--2.xml for 7.
                List<long> addChannelList = new List<long>();
                foreach (PlayerSession.PlayerInfo playerInfo in playerInfoList)
                {
                    if (addChannelList.Contains(playerInfo.ChanelId)) continue;
                    CmdIdChanelUpdate--;
                    // CmdRootPath is joined with no separator, so it has to end with one.
                    string FileName = String.Format("{0}cmd-{1}.xml", GlobeVar.CmdRootPath, CmdIdChanelUpdate);
                    WriteChanelDefaultXml(playerInfo.ChanelId, FileName);

                    //保证指令执行顺序,将频道更新指令插入指令队列.
                    CommandCache.CommandInfo cmdInfo = new CommandCache.CommandInfo();
                    // The queued command carries the same id as its file name. Its ValidTime
                    // matches the one-year timestamp written in the file.
                    cmdInfo.Id = CmdIdChanelUpdate;
                    cmdInfo.TypeId = 1009;
                    cmdInfo.ValidTime = System.DateTime.Now.AddDays(365);
                    GlobeInstances.CommandCacheInstance().AddCommand(cmdInfo);
                    addChannelList.Add(playerInfo.ChanelId);
                }
                // A failed strategy download is posted like a success and does not fail the login.
                if (!StrategyProc(ref RetMsg))
                {
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);
                }
                else
                {
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);
                }
                // Logined is set first, so the command cache timer is turned on only after every
                // step has run.
                GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.Logined;
                GlobeInstances.CommandCacheInstance().TimerEnabled = true;
            }
            catch (Exception ex)
            {
                // Any exception from a step, including the file writes for channel commands, ends
                // the run as FailConnected. It is logged at debug level and no message is posted
                // for it.
                GlobeInstances.SessionDataInstance().LoginFlag = SessionData.LoginState.FailConnected;
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, ex.Message + ex.StackTrace);

            }
        }
    }
}

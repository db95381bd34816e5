/*
 * Removes channel program data that the screens no longer use. ClearFun asks the server which
 * channels the local screens belong to (ChannelProc), reads the item ids listed in each channel
 * file and in the local channel files, then reads each item's project file to collect the shared
 * raw files it references. With those lists built, it deletes every item directory under
 * ItemRootPath whose id was not collected and every file under the raw folder that no project
 * references. The three lists are instance state rebuilt at the start of each run, and progress is
 * posted through PostSelfMessage.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;
using System.Windows.Forms;
using MediaWatchService.ServerProtocol;

namespace MediaWatchService.Engine
{
    public class ClearItem
    {
        /// <summary>
        /// False while a run is in progress; it is set back to true only after the raw-file pass,
        /// so a run that stops early leaves it false.
        /// </summary>
        public bool isClearFinish = true;

        /// <summary>
        /// Each list is kept distinct by a Contains check before each Add: channel ids from the
        /// server reply, item ids from channel files, and shared-file paths from project files.
        /// </summary>
        List<long> ChannelIdList;
        List<long> ItemList;
        List<string> ShareRawsList;  
      
        private static ClearItem _ClearItem;

        public void ClearFun(object Obj)
        {
            // Fresh lists per run, so ids gathered by an earlier run cannot keep items alive.
            ChannelIdList = new List<long>();
            ItemList = new List<long>();
            ShareRawsList = new List<string>();
            string RetMsg = string.Empty;

            MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "开始清理频道节目文件......");

            isClearFinish = false;
            if (!ChannelProc(ref RetMsg))
            {
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "退出清理频道节目文件......");
            }
            else
            {
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, RetMsg);

                foreach (long ChanelId in ChannelIdList)
                {
                    // The root path is joined with no separator, so it must end in one; for
                    // channel 15 the name is {ChnRootPath}chn-15.tmp.
                    string ChanelFile = string.Format("{0}chn-{1}.tmp", GlobeVar.ChnRootPath, ChanelId);
                    // A single missing or unreadable channel file aborts the whole run before any
                    // deletion, so nothing is removed on incomplete data.
                    if (!GetStepsLoadChanelFile(ChanelFile))
                    {
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "清理节目_频道文件" + ChanelFile + "不存在");
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "退出清理频道节目文件......");
                        return;
                    }
                }
                

                //本地创建的节目ID
                AddLocalItem();

                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "清理节目_分析频道文件完成");
                // The return value is ignored: an item with no project file or no ShareRaws node
                // adds no paths, so raw files used only by it become deletable.
                foreach (long ItemId in ItemList)
                {
                    AnalysisProject(ItemId);
                }

                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "清理节目_分析节目文件完成");

                // Only subdirectories count; each is kept when its name is itm-{id} for a
                // collected id, so item 42 keeps itm-42, and any other directory is deleted whole.
                string[] itmPath = Directory.GetFileSystemEntries(GlobeVar.ItemRootPath);
                List<string> itmIdList = new List<string>();

                foreach (long item in ItemList)
                {
                    string itmId = string.Format("itm-{0}", item);
                    itmIdList.Add(itmId);
                }

                foreach (string path in itmPath)
                {
                    if (!Directory.Exists(path))
                        continue;

                    if (!itmIdList.Contains(Path.GetFileName(path)))
                    {
                        string PathItem = string.Format("{0}{1}", GlobeVar.ItemRootPath, Path.GetFileName(path));
                        CommonTools.DeleteDir(PathItem);
                    }
                }

                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "清理节目_删除节目文件完成");
                // The raw folder sits one level above the startup folder, the same base
                // AnalysisProject puts before each shared path, so the full-path comparison can
                // match them.
                DeleteShareRaws(string.Format("{0}/../raw", Application.StartupPath));
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "清理节目_删除节目素材完成");
                isClearFinish = true;
                MessageInfoClass.PostSelfMessage(MessageInfoClass.TYPE_PROCDES, "清理完成,退出清理......");
            }
        }

        //查询屏幕所属频道
        private bool ChannelProc(ref string RetMsg)
        {
            // Every local screen is reported to the server, and the reply's channel ids fill
            // ChannelIdList. Each failure path returns false with RetMsg holding the TID, the
            // return value and a reason.
            ScreenMsgUpReq request = new ScreenMsgUpReq();

            //先搜集屏幕code
            List<HardWareCache.HardScreenInfo> localScreenCodeList = HardWareCache.Instance().ScreenCodes;
            // With no screens no request is sent and the whole run stops.
            if (localScreenCodeList.Count <= 0)
            {
                RetMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}", request.Tid, "还未请求", "清理节目_所属频道查询,屏幕个数为零");
                return false;
            }

            //获取服务器保存的屏幕列表相关的信息
            List<ScreenInfo> serverSeriNoList = null;
            // The list is filled by reference and iterated below as it is, so it has to come back
            // non-null.
            CommonTools.SysScreenSeriNos(ref serverSeriNoList);

            List<ScreenInfo> SreenInfoList = new List<ScreenInfo>();

            //发送新的屏幕信息
            foreach (HardWareCache.HardScreenInfo item in localScreenCodeList)
            {
                ScreenInfo itmObj = new ScreenInfo();
                itmObj.Guid = item.ScreenCode;
                itmObj.ScreenName = item.ScreenName;
                bool bfind = false;
                foreach (ScreenInfo serverInfo in serverSeriNoList)
                {
                    // Server data wins for a screen whose code equals a server Guid (first match);
                    // otherwise the locally detected resolution and color depth are sent.
                    if (item.ScreenCode == serverInfo.Guid)
                    {
                        itmObj.Resolution = serverInfo.Resolution;
                        itmObj.ColorDepth = serverInfo.ColorDepth;
                        bfind = true;
                        break;
                    }
                }

                if (!bfind)
                {
                    itmObj.Resolution = item.Resolution;
                    itmObj.ColorDepth = item.ColorDepth;
                }

                SreenInfoList.Add(itmObj);
            }


            request.ScreenInfoList = SreenInfoList;

            ProtocolRespBase RespMsg = null;
            // RespMsg is set by reference; only the success code leads to reading it.
            int RetValue = HttpRequestService.ReqHttpXmlPack(request, ref RespMsg);

            if (RetValue == (int)HttpRequestService.ServerRetCode.Retcode_Success)
            {
                // A reply of another type makes the cast give null, which counts as a failure.
                ScreenMsgUpResp resp = RespMsg as ScreenMsgUpResp;

                if (resp == null)
                {
                    RetMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}", request.Tid, RetValue, "清理节目_所属频道查询,回包类型错误");
                    return false;
                }

                foreach (ScreenRespInfo iter in resp.ScreenRespInfoList)
                {                    
                    // Several screens on one channel give a single id.
                    if (!ChannelIdList.Contains(iter.ChannelId))
                        ChannelIdList.Add(iter.ChannelId);
                }

                RetMsg  = "清理节目_所属频道查询成功";
                return true;
            }
            else if (RetValue == (int)HttpRequestService.ServerRetCode.RetCode_NetworkError)
            {
                RetMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}", request.Tid, RetValue, "清理节目_所属频道查询,无法连接到服务器");
                return false;
            }
            else if (RetValue == (int)HttpRequestService.ServerRetCode.RetCode_DecodeXMLError)
            {
                RetMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}", request.Tid, RetValue, "清理节目_所属频道查询,无法解析XML文件格式");
                return false;
            }
            else if (RetValue == (int)HttpRequestService.ServerRetCode.RetCode_ParseError)
            {
                RetMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}", request.Tid, RetValue, "清理节目_所属频道查询,无法找到TID");
                return false;
            }
            else if (RetValue == (int)HttpRequestService.ServerRetCode.RetCode_UnknownError)
            {
                RetMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}", request.Tid, RetValue, "清理节目_所属频道查询,未知错误-4");
                return false;
            }
            else
            {
                RetMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}", request.Tid, RetValue, "清理节目_所属频道查询,未知错误");
                return false;
            }
        }

        //获取频道节目文件的相关信息
        private bool GetStepsLoadChanelFile(string ChanelFile)
        {
            //得到频道文件中的节目ID
            if (!System.IO.File.Exists(ChanelFile)) return false;

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(ChanelFile);
            }
            catch (XmlException)
            {
                return false;
            }

            XmlNode rootNode = XmlFuns.GetRootNode(doc);
            if (rootNode == null) return true;

            XmlNode channelNode = XmlFuns.FindChildNode(rootNode, "Channel");
            if (channelNode == null) return true;
            
            XmlNode stepsNode = XmlFuns.FindChildNode(channelNode, "Steps");
            if (stepsNode == null) return true;

            foreach (XmlNode stepNode in stepsNode.ChildNodes)
			{
                XmlNode itemsNode = XmlFuns.FindChildNode(stepNode, "Items");
                if (itemsNode == null) continue;

                foreach (XmlNode itemNode in itemsNode.ChildNodes)
                {
                    // A missing or non-numeric ItemId parses to 0, so id 0 can enter the list and
                    // keep an itm-0 directory.
                    long itemId = 0;
                    long.TryParse(XmlFuns.ReadChildNodeText(itemNode, "ItemId"), out itemId);

                    if (!ItemList.Contains(itemId))
                        ItemList.Add(itemId);
                }
			}
		
            return true;
        }

        private bool AnalysisProject(long ItemId)
        {
            // For item 42 this reads {ItemRootPath}itm-42/itm-42.xml; a missing file, bad XML, or
            // a missing HtmlItem or ShareRaws node adds nothing.
            string PrjFilePath = string.Format("{0}itm-{1}/itm-{1}.xml",GlobeVar.ItemRootPath, ItemId);
            if (!System.IO.File.Exists(PrjFilePath)) return false;

            //Load xml
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(PrjFilePath);
            }
            catch (XmlException)
            {
                return false;
            }

            XmlNode rootNode = doc.DocumentElement;
            if (rootNode == null) return false;

            XmlNode sceneNode = XmlFuns.FindChildNode(rootNode, "HtmlItem");
            if (sceneNode == null) return false;

            XmlNode shareRawsNode = XmlFuns.FindChildNode(sceneNode, "ShareRaws");
            if (shareRawsNode == null) return false;

            foreach (XmlNode item in shareRawsNode.ChildNodes)
            {
                // Each child's text is appended right after StartupPath/.., so a value such as
                // /raw/a.jpg names {StartupPath}/../raw/a.jpg.
                string sharedFile = string.Format("{0}/..{1}",Application.StartupPath, item.InnerText);
                
                if (!ShareRawsList.Contains(sharedFile))
                    ShareRawsList.Add(sharedFile);
                
            }

            return true;
        }

        //递归删除不再使用素材的文件
        private void DeleteShareRaws(string RawPath)
        {
            try
            {
                // A trailing separator is added so child paths can be built by plain
                // concatenation.
                if (RawPath[RawPath.Length - 1] != System.IO.Path.DirectorySeparatorChar)
                    RawPath += System.IO.Path.DirectorySeparatorChar;

                string[] FileEntry = System.IO.Directory.GetFileSystemEntries(RawPath);
                foreach (string item in FileEntry)
                {
                    // Subdirectories are searched recursively but never removed, even when left
                    // empty.
                    if (System.IO.Directory.Exists(item))
                    {
                        DeleteShareRaws(RawPath + System.IO.Path.GetFileName(item));
                    }
                    else
                    {
                        bool result = true;
                        string sharedFile = RawPath + System.IO.Path.GetFileName(item);
                        foreach (string fShare in ShareRawsList)
                        {
                            // GetFullPath resolves .. and separators before the case-sensitive
                            // comparison, so {StartupPath}/../raw/a.jpg matches the same file
                            // found here.
                            if (System.IO.Path.GetFullPath(fShare) == System.IO.Path.GetFullPath(sharedFile))
                            {
                                result = false;
                                break;
                            }
                        }
                        if (result)
                            System.IO.File.Delete(sharedFile);
                        
                    }
                }

            }
            catch (Exception e)
            {
                // An exception ends only this level's loop; a failure inside a subdirectory call
                // is logged there and the parent goes on with its next entry.
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, e.Message + e.StackTrace);
            }
        }

        private void AddLocalItem()
        {
            string ChanelPath = GlobeVar.ChnRootPath;
            string[] ChanelFiles = Directory.GetFiles(ChanelPath);

            foreach (string pathChannel in ChanelFiles)
            {
                if (!System.IO.File.Exists(pathChannel))
                    continue;

                // Only files whose name contains "local" are read; the chn-*.tmp files are skipped
                // unless their name has it.
                if (Path.GetFileName(pathChannel).IndexOf("local") == -1)
                    continue;

                //Load xml
                XmlDocument doc = new XmlDocument();
                // Load errors are not caught here, so a malformed local file throws out of
                // ClearFun.
                doc.Load(pathChannel);

                XmlNode rootNode = XmlFuns.GetRootNode(doc);

                // Ids sit under each direct child of the root, not under Channel/Steps; a missing
                // ItemId adds 0.
                foreach (XmlNode item in rootNode.ChildNodes)
                {
                    long itemId = 0;
                    long.TryParse(XmlFuns.ReadChildNodeText(item, "ItemId"), out itemId);

                    if (!ItemList.Contains(itemId))
                        ItemList.Add(itemId);

                }
            }            
        }

        /// <summary>
        /// Lazily creates the one shared instance on first call.
        /// </summary>
        public static ClearItem Instance()
        {
            if (_ClearItem == null)
                _ClearItem = new ClearItem();

            return _ClearItem;
        }

    }
}

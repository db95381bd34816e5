/*
 * Builds the XML for a download-state report. The base class supplies the document and its root,
 * and this class adds a Body holding the speed, the queued item ids and a nested block for the
 * item being downloaded. A list of files in each state is written for that item.
 * DownloadingItemInfo and DownloadingFileInfo exist only as data holders that ObjectToXml walks.
 */
using System.Xml;
using System.Collections.Generic;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 下载状态上报 (Tid 11007). Body: DownloadSpeed, WaitingItems/ItemId*, DownloadingItem{ItemId,
    /// WaitingFiles/FileName*, FinishFiles/FileName*, DownloadingFiles/File{FileName, FileSize,
    /// DownloadedSize}}.
    /// </summary>
    public class DownloadStateUpReq : ProtocolReqBase
    {
        public float DownloadSpeed;
        /// <summary>
        /// Each id becomes one ItemId child of WaitingItems. An empty list still writes an empty
        /// WaitingItems element.
        /// </summary>
        public List<long> WaitingItemsList = new List<long>();
        /// <summary>
        /// The object is created up front, so ObjectToXml always writes a DownloadingItem element;
        /// when nothing has been set, its ItemId is 0 and its file lists are empty.
        /// </summary>
        public DownloadingItemInfo DownloadingItem = new DownloadingItemInfo();

        public DownloadStateUpReq()
        {
            // The server replies with the same Tid, which HttpRequestService maps to
            // DownloadStateUpResp.
            Tid = 11007;
        }

        public override XmlDocument ObjectToXml()
        {
            XmlDocument doc = base.ObjectToXml();
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode BodyNode = XmlFuns.AddChildNode(RootNode, "Body");
            XmlFuns.EditChildNodeValue(BodyNode, "DownloadSpeed", DownloadSpeed.ToString());
            XmlNode WaitingNode = XmlFuns.AddChildNode(BodyNode, "WaitingItems");
            // Repeated entries are appended through AddChildNodeValue, one for each list element,
            // in list order.
            foreach (long ItemId in WaitingItemsList)
                XmlFuns.AddChildNodeValue(WaitingNode, "ItemId", ItemId.ToString());

            XmlNode ItemNode = XmlFuns.AddChildNode(BodyNode, "DownloadingItem");
            XmlFuns.EditChildNodeValue(ItemNode, "ItemId", DownloadingItem.ItemId.ToString());
            XmlNode FilesNode = XmlFuns.AddChildNode(ItemNode, "WaitingFiles");
            foreach (string FileName in DownloadingItem.WaitingFilesList)
                XmlFuns.AddChildNodeValue(FilesNode, "FileName", FileName);
            FilesNode = XmlFuns.AddChildNode(ItemNode, "FinishFiles");
            foreach (string FileName in DownloadingItem.FinishFilesList)
                XmlFuns.AddChildNodeValue(FilesNode, "FileName", FileName);
            FilesNode = XmlFuns.AddChildNode(ItemNode, "DownloadingFiles");
            // Each file becomes a File element with three children. For example, FileSize 1048576
            // and DownloadedSize 524288 are written as those decimal strings.
            foreach (DownloadingFileInfo FileInfo in DownloadingItem.DownloadingFileList)
            {
                XmlNode FileNode = XmlFuns.AddChildNode(FilesNode, "File");
                XmlFuns.EditChildNodeValue(FileNode, "FileName", FileInfo.FileName);
                XmlFuns.EditChildNodeValue(FileNode, "FileSize", FileInfo.FileSize.ToString());
                XmlFuns.EditChildNodeValue(FileNode, "DownloadedSize", FileInfo.DownloadedSize.ToString());
            }
            return doc;
        }
    }

    /// <summary>
    /// 正在下载的节目
    /// </summary>
    public class DownloadingItemInfo
    {
        public long ItemId;
        public List<string> WaitingFilesList = new List<string>();
        public List<string> FinishFilesList = new List<string>();
        public List<DownloadingFileInfo> DownloadingFileList = new List<DownloadingFileInfo>();
    }

    /// <summary>
    /// 正在下载的文件
    /// </summary>
    public class DownloadingFileInfo
    {
        public string FileName;
        public long FileSize;
        public long DownloadedSize;
    }
}

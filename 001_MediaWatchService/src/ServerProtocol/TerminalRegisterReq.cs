/*
 * Builds the XML for a terminal registration. The base class gives the document and root, and this
 * class appends a Body with the machine's details and one Screen element for each entry in
 * ScreenInfoList. Its Tid 10001 makes HttpRequestService read the reply as a TerminalRegisterResp.
 */
using System.Xml;
using System.Collections.Generic;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 终端注册请求 (Tid 10001). Body: Ip, Mac, Name, Os, Mark (machine code), Memory, TerminalType,
    /// TerminalVersion, Disk, CpuCoreCount, Screens/Screen{ScreenName, Guid, Resolution, ColorDepth}.
    /// </summary>
    public class TerminalRegisterReq : ProtocolReqBase
    {
        public string Ip;
        public string Mac;
        public string Name;
        public string Os;
        public string Mark;
        /// <summary>
        /// Memory and CpuCoreCount are passed to EditChildNodeValue as int values. Disk is a long
        /// and is turned into a string first.
        /// </summary>
        public int Memory;
        public string TerminalType;
        public string TerminalVersion;
        public long Disk;
        public int CpuCoreCount;
        /// <summary>
        /// An empty list still writes an empty Screens element.
        /// </summary>
        public List<ScreenInfo> ScreenInfoList = new List<ScreenInfo>();

        public TerminalRegisterReq()
        {
            Tid = 10001;
        }

        public override XmlDocument ObjectToXml()
        {
            XmlDocument doc = base.ObjectToXml();
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode BodyNode = XmlFuns.AddChildNode(RootNode, "Body");
            XmlFuns.EditChildNodeValue(BodyNode, "Ip", Ip);
            XmlFuns.EditChildNodeValue(BodyNode, "Mac", Mac);
            XmlFuns.EditChildNodeValue(BodyNode, "Name", Name);
            XmlFuns.EditChildNodeValue(BodyNode, "Os", Os);
            XmlFuns.EditChildNodeValue(BodyNode, "Mark", Mark);
            XmlFuns.EditChildNodeValue(BodyNode, "Memory", Memory);
            XmlFuns.EditChildNodeValue(BodyNode, "TerminalType", TerminalType);
            XmlFuns.EditChildNodeValue(BodyNode, "TerminalVersion", TerminalVersion);
            XmlFuns.EditChildNodeValue(BodyNode, "Disk", Disk.ToString());
            XmlFuns.EditChildNodeValue(BodyNode, "CpuCoreCount", CpuCoreCount);
            XmlNode ScreenHeader = XmlFuns.AddChildNode(BodyNode, "Screens");
            // Screens are written in list order, each with the same four children that ScreenInfo
            // holds.
            foreach (ScreenInfo si in ScreenInfoList)
            {
                XmlNode ScreenBodyNode = XmlFuns.AddChildNode(ScreenHeader, "Screen");
                XmlFuns.EditChildNodeValue(ScreenBodyNode, "ScreenName", si.ScreenName);
                XmlFuns.EditChildNodeValue(ScreenBodyNode, "Guid", si.Guid);
                XmlFuns.EditChildNodeValue(ScreenBodyNode, "Resolution", si.Resolution);
                XmlFuns.EditChildNodeValue(ScreenBodyNode, "ColorDepth", si.ColorDepth);
            }
            return doc;
        }
    }
}

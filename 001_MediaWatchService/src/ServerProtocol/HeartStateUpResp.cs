/*
 * Reads the HasNewCommand value from the Body of a heartbeat reply, after the base class has
 * parsed the header.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 终端向服务器报告心跳,服务器返回是否有新的指令的情况
    /// </summary>
    public class HeartStateUpResp : ProtocolRespBase
    {
        public int HasNewCommand = -1;
        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode BodyNode = XmlFuns.FindChildNode(RootNode, "Body");
            // -1 survives only when Body is missing; with Body present, unparsable text sets 0
            // through TryParse.
            if (BodyNode != null)
                int.TryParse(XmlFuns.ReadChildNodeText(BodyNode, "HasNewCommand"), out HasNewCommand);
        }
    }
}

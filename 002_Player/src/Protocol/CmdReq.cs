/*
 * Builds the client command message with tid 1009. It takes the base class's XML and adds a Body
 * holding MsgType and MsgInfo.
 */
using System.Xml;
using Player.Common;

namespace Player.Protocol
{
    /// <summary>
    /// 客户端命令：MsgType 1 让服务窗口置顶
    /// </summary>
    public class CmdReq : ProtocolSendBase
    {
        public int MsgType;
        public string MsgInfo = string.Empty;

        public CmdReq()
        {
            Tid = 1009;
        }

        public override XmlDocument ObjectToXml()
        {
            var doc = base.ObjectToXml();
            var root = ToolFuns.GetRootNode(doc);
            var bodyNode = ToolFuns.AddChildNode(root, "Body");
            // MsgInfo starts empty, so its node is written with an empty value even when no text
            // is set.
            ToolFuns.EditChildNodeValue(bodyNode, "MsgType", MsgType);
            ToolFuns.EditChildNodeValue(bodyNode, "MsgInfo", MsgInfo);
            return doc;
        }
    }
}

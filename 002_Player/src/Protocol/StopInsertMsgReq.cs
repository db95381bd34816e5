/*
 * Produces the XML sent for Tid 1008. ObjectToXml takes the base document, adds Body under its
 * root and writes ReturnCode there, so ReturnCode must be assigned before the call or 0 is sent.
 */
using System.Xml;
using Player.Common;

namespace Player.Protocol
{
    /// <summary>
    /// 停止插播消息回复
    /// </summary>
    public class StopInsertMsgReq : ProtocolSendBase
    {
        public int ReturnCode;

        public StopInsertMsgReq()
        {
            Tid = 1008;
        }

        public override XmlDocument ObjectToXml()
        {
            var doc = base.ObjectToXml();
            var root = ToolFuns.GetRootNode(doc);
            var bodyNode = ToolFuns.AddChildNode(root, "Body");
            ToolFuns.EditChildNodeValue(bodyNode, "ReturnCode", ReturnCode);
            return doc;
        }
    }
}

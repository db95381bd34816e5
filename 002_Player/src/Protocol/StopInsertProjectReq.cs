/*
 * Builds the XML for Tid 1007, which the constructor sets. The base ObjectToXml supplies the
 * document, and this override appends a Body node holding ReturnCode, whose default 0 is sent if
 * it is never assigned.
 */
using System.Xml;
using Player.Common;

namespace Player.Protocol
{
    /// <summary>
    /// 停止插播节目回复
    /// </summary>
    public class StopInsertProjectReq : ProtocolSendBase
    {
        public int ReturnCode;

        public StopInsertProjectReq()
        {
            Tid = 1007;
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

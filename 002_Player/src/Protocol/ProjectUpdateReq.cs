/*
 * Serializes a reply for Tid 1002, which the constructor fixes. The base class builds the
 * document, then a Body node under its root gets ReturnCode, which goes out as 0 if it is never
 * set.
 */
using System.Xml;
using Player.Common;

namespace Player.Protocol
{
    /// <summary>
    /// 频道更新回复
    /// </summary>
    public class ProjectUpdateReq : ProtocolSendBase
    {
        public int ReturnCode;

        public ProjectUpdateReq()
        {
            Tid = 1002;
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

/*
 * Builds the reply to an insert-programme request with tid 1006. It takes the base class's XML and
 * adds a Body carrying ReturnCode.
 */
using System.Xml;
using Player.Common;

namespace Player.Protocol
{
    /// <summary>
    /// 插播节目回复
    /// </summary>
    public class InsertProjectReq : ProtocolSendBase
    {
        public int ReturnCode;

        public InsertProjectReq()
        {
            Tid = 1006;
        }

        public override XmlDocument ObjectToXml()
        {
            var doc = base.ObjectToXml();
            var root = ToolFuns.GetRootNode(doc);
            var bodyNode = ToolFuns.AddChildNode(root, "Body");
            // ReturnCode is written as 0 unless the caller sets it before calling ObjectToXml.
            ToolFuns.EditChildNodeValue(bodyNode, "ReturnCode", ReturnCode);
            return doc;
        }
    }
}

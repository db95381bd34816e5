/*
 * Serializes a request whose Tid is 1005, appending a Body element that holds ReturnCode under the
 * root of the XML document the base class builds.
 */
using System.Xml;
using Player.Common;

namespace Player.Protocol
{
    public class InsertMsgReq : ProtocolSendBase
    {
        public int ReturnCode;

        public InsertMsgReq()
        {
            Tid = 1005;
        }

        public override XmlDocument ObjectToXml()
        {
            // Body is added after the base document, so it follows whatever the base class already
            // placed under the root.
            var doc = base.ObjectToXml();
            var root = ToolFuns.GetRootNode(doc);
            var bodyNode = ToolFuns.AddChildNode(root, "Body");
            ToolFuns.EditChildNodeValue(bodyNode, "ReturnCode", ReturnCode);
            return doc;
        }
    }
}

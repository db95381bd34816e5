/*
 * Builds the heartbeat request XML: under the root of the base document it appends a new Body
 * element whose ReturnCode child holds the field's value, 0 by default.
 */
using System.Xml;

namespace MediaWatchService.ClientProtocol
{
    public class HeartBeatReq : ProtocolSendBase
    {
        public int ReturnCode = 0;
        public HeartBeatReq()
        {
            Tid = Engine.ConstDef.PROTOCOL_HEARTBEAT;
        }

        public override XmlDocument ObjectToXml()
        {
            XmlDocument doc = base.ObjectToXml();

            XmlNode rootnode = Engine.XmlFuns.GetRootNode(doc);
            XmlNode bodyNode = Engine.XmlFuns.AddChildNode(rootnode, "Body");
            Engine.XmlFuns.EditChildNodeValue(bodyNode, "ReturnCode", ReturnCode);		
            return doc;
        }
    }
}

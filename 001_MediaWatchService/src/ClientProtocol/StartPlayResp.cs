/*
 * Reads a start-play reply: after the base class reads the document, ReturnCode comes from
 * Body/ReturnCode, staying 0 when Body is missing or its text is not an int.
 */
using System.Xml;

namespace MediaWatchService.ClientProtocol
{
    public class StartPlayResp : ProtocolReceiveBase
    {
        public int ReturnCode = 0;

        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);

            XmlNode rootnode = Engine.XmlFuns.GetRootNode(doc);
            XmlNode bodyNode = Engine.XmlFuns.FindChildNode(rootnode, "Body");
            if(bodyNode != null)
            {
                ReturnCode = Engine.XmlFuns.ReadChildNodeInt(bodyNode, "ReturnCode");
            }
        }
    }
}

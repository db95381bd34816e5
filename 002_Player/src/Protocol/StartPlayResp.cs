/*
 * Protocol response that adds no fields and reads its XML entirely through the base class.
 */
using System.Xml;
namespace Player.Protocol
{
    public class StartPlayResp : ProtocolReceiveBase
    {
        public StartPlayResp()
            : base()
        {

        }
        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);

        }
    }
}

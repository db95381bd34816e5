using System.Xml;

namespace MediaWatchService.ClientProtocol
{
    public class StopPlayReq : ProtocolSendBase
    {
        public StopPlayReq()
        {
            // Message type id for stop-play; the request carries only what the base class writes.
            Tid = Engine.ConstDef.PROTOCOL_STOPPLAY;
        }

        public override XmlDocument ObjectToXml()
        {
            return base.ObjectToXml();
        }
    }
}

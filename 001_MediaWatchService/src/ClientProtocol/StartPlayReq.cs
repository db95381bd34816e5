/*
 * Start-play request that sets only its Tid; its XML is exactly what the base class builds, with
 * no body added.
 */
using System.Xml;

namespace MediaWatchService.ClientProtocol
{
    public class StartPlayReq : ProtocolSendBase
    {
        public StartPlayReq()
        {           
            Tid = Engine.ConstDef.PROTOCOL_STARTPLAY;
        }

        public override XmlDocument ObjectToXml()
        {           
            return base.ObjectToXml();
        }

        
    }
}

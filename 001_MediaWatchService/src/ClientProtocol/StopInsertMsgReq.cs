/*
 * Stop-insert-message request: only the Tid differs from the base, and the document holds just the
 * Head with no Body.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ClientProtocol
{
    public class StopInsertMsgReq : ProtocolSendBase
    {
        public StopInsertMsgReq()
        {
            Tid = ConstDef.PROTOCOL_STOPINSERTMSG;
        } 

        public override XmlDocument ObjectToXml()
        {
            return base.ObjectToXml();
        }
    }
}

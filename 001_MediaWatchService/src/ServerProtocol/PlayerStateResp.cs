using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// Player state reply carries only the common response fields.
    /// </summary>
    public class PlayerStateResp : ProtocolRespBase
    {
        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
        }
    }//end of class

}//end of name space

using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// Logout reply carries only the common response fields; it has no Body.
    /// </summary>
    public class TerminalLogoutResp : ProtocolRespBase
    {
        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
        }

    }//end of class

}//end of name space

using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ClientProtocol
{
	/// <summary>
	/// The player's answer to StopPlayReq (Tid 1004). Reads ReturnCode from the Body element. If Body is
	/// absent, ReturnCode stays 0.
	/// </summary>
	public class StopPlayResp:ProtocolReceiveBase
	{

        public int ReturnCode;

        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
            XmlNode nodeRoot = XmlFuns.GetRootNode(doc);
            XmlNode nodeBody = XmlFuns.FindChildNode(nodeRoot, "Body");
            if (nodeBody != null)
            {
                ReturnCode = XmlFuns.ReadChildNodeInt(nodeBody, "ReturnCode");
            }
        }
    }
}

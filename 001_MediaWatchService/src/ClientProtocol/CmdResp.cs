using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ClientProtocol
{
	/// <summary>
	/// A local command from the player (Tid 1009, the player's CmdReq): MsgType 1 asks for a
	/// refresh. Reads MsgType and MsgInfo from the Body element.
	/// </summary>
	public class CmdResp:ProtocolReceiveBase
	{

        public int MsgType;
        public string MsgInfo;

        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
            XmlNode nodeRoot = XmlFuns.GetRootNode(doc);
            XmlNode nodeBody = XmlFuns.FindChildNode(nodeRoot, "Body");
            if (nodeBody != null)
            {
                MsgType = XmlFuns.ReadChildNodeInt(nodeBody, "MsgType");
                MsgInfo = XmlFuns.ReadChildNodeText(nodeBody, "MsgInfo");
            }
        }
    }
}

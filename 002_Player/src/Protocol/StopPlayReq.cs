/*
 * Builds the stop-play request message: the constructor sets Tid to the stop-play identifier, and
 * ObjectToXml adds a Body node holding ReturnCode to the base class's document.
 */
using Player.Common;
using Player.DataCenter;
using System.Xml;
using System.Windows;
using Player.HelpTools;
namespace Player.Protocol
{
	public class StopPlayReq : ProtocolSendBase
	{
		public int ReturnCode;
		public StopPlayReq() { Tid = (int)TIDDefine.TID_C2S_StopPlayReq; }
		public override XmlDocument ObjectToXml()
		{
			XmlDocument pXmlDoc = base.ObjectToXml();
			XmlNode root = ToolFuns.GetRootNode(pXmlDoc);
			XmlNode child = ToolFuns.AddChildNode(root, "Body");
            ToolFuns.EditChildNodeValue(child, "ReturnCode", ReturnCode);
			return pXmlDoc;
		}
	}
}

/*
 * Builds the start-play request message: the constructor sets Tid, and ObjectToXml takes the base
 * class's document, adds a Body node under its root and writes ReturnCode there.
 */
using Player.Common;
using Player.DataCenter;
using System.Xml;
using System.Windows;
using Player.HelpTools;
namespace Player.Protocol
{
	public class StartPlayReq : ProtocolSendBase
	{
        public int ReturnCode;
		public StartPlayReq() { Tid = (int)TIDDefine.TID_C2S_StartPlayReq; }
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

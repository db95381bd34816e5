/*
 * Carries a scrolling text message to a player. The caller fills the public fields and the
 * constructor fixes the message type id. ObjectToXml then adds a Body element holding all eight
 * fields under the root of the document the base class builds.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ClientProtocol
{
    /// <summary>
    /// 插播消息:播放器滚动显示的文字
    /// </summary>
    public class InsertMsgReq : ProtocolSendBase
    {
        public int PlayTime;
        public string PlaySpeed;
        public int Height;
        public int FontSize;
        public string FontName;
        public string FontColor;
        public string BgColor;
        public string ContentText;

        public InsertMsgReq()
        {
            this.Tid = ConstDef.PROTOCOL_INSERTMSG;
        }

        public override XmlDocument ObjectToXml()
        {
            // Body is added under the root the base class creates, after whatever the base has
            // already written there.
            XmlDocument RootDoc = base.ObjectToXml();
            XmlNode RootNode = XmlFuns.GetRootNode(RootDoc);
            XmlNode BodyNode = XmlFuns.AddChildNode(RootNode, "Body");

            // Fields are written in this order, the ints as numbers and the rest as the strings
            // the caller set.
            XmlFuns.EditChildNodeValue(BodyNode, "PlayTime", this.PlayTime);
            XmlFuns.EditChildNodeValue(BodyNode, "PlaySpeed", this.PlaySpeed);
            XmlFuns.EditChildNodeValue(BodyNode, "Height", this.Height);
            XmlFuns.EditChildNodeValue(BodyNode, "FontSize", this.FontSize);
            XmlFuns.EditChildNodeValue(BodyNode, "FontName", this.FontName);
            XmlFuns.EditChildNodeValue(BodyNode, "FontColor", this.FontColor);
            XmlFuns.EditChildNodeValue(BodyNode, "BgColor", this.BgColor);
            XmlFuns.EditChildNodeValue(BodyNode, "ContentText", this.ContentText);

            return RootDoc;
        }
    }
}

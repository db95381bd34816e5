/*
 * Serialises a request carrying the channel number being played. The base class builds the
 * document, then a Body node receives ChanelId, keeping that spelling as the element name. The
 * constructor fixes Tid from ConstDef.PROTOCOL_PROJECTUPDATE.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ClientProtocol
{
    /// <summary>
    /// 客户端发出包,服务端拦截,让服务器主动来下载当前正在播放的节目 
    /// </summary>
    public class ProjectUpdateReq : ProtocolSendBase
    {
        /// <summary>
        /// 正在播放的频道编号
        /// </summary>
        public long ChanelId;

        public ProjectUpdateReq()
        {
            this.Tid = ConstDef.PROTOCOL_PROJECTUPDATE;
        }

        public override XmlDocument ObjectToXml()
        {
            XmlDocument RootDoc = base.ObjectToXml();
            XmlNode RootNode = XmlFuns.GetRootNode(RootDoc);
            XmlNode BodyNode = XmlFuns.AddChildNode(RootNode, "Body");
            XmlFuns.EditChildNodeValue(BodyNode, "ChanelId", this.ChanelId);
            return RootDoc;
        }
    }
}

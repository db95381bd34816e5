/*
 * Builds the logout request with Tid 11001. It sends the common Head and an empty Body element, so
 * the packet has the same Head/Body layout as the other requests.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 客户端登出协议类
    /// </summary>
    public class TerminalLogoutReq : ProtocolReqBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public TerminalLogoutReq()
        {
            Tid = 11001;
        }

        /// <summary>
        /// Xml编码方法
        /// </summary>
        /// <returns></returns>
        public override XmlDocument ObjectToXml()
        {
            XmlDocument doc = base.ObjectToXml();
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode BodyNode = XmlFuns.AddChildNode(RootNode, "Body");
            
            return doc;
        }
    }
}

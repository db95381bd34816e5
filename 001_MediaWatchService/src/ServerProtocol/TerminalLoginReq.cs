/*
 * Builds the login request: the base class creates the document, and a Body node receives the
 * register code and the validation code as child values.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 当请求终端登录到服务器时:包含注册码,验证码.
    /// </summary>
    public class TerminalLoginReq : ProtocolReqBase
    {
        /// <summary>
        /// 注册码
        /// </summary>
        public string RegisterCode;
        /// <summary>
        /// 验证码
        /// </summary>
        public string ValidCode;

        /// <summary>
        /// 初始化新的对象实例.
        /// </summary>
        public TerminalLoginReq()
        {
            // The transaction id is given as a literal here, whereas the client requests take
            // theirs from ConstDef.
            this.Tid = 10002;
        }


        public override XmlDocument ObjectToXml()
        {
            XmlDocument RootDoc = base.ObjectToXml();
            XmlNode RootNode = XmlFuns.GetRootNode(RootDoc);
            // Body is added after the base content, so the header from ProtocolReqBase comes first
            // in the document.
            XmlNode BodyNode = XmlFuns.AddChildNode(RootNode, "Body");
            XmlFuns.EditChildNodeValue(BodyNode, "RegisterCode", this.RegisterCode);
            XmlFuns.EditChildNodeValue(BodyNode, "ValidCode", this.ValidCode);
            return RootDoc;
        }
    }
}

/*
 * Parses the server's reply to a version update notice. The base class reads the common parts of
 * the XML first, then the integer ReturnCode is read from the Body child of the root node.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ClientProtocol
{
    ///<summary>
    ///版本更新通知响应
    ///</summary>
    public class ProjectUpdateResp : ProtocolReceiveBase
    {   
        /// <summary>
        /// ReturnCode,返回码
        /// </summary>
        public int ReturnCode = 0;

        /// <summary>
        /// Xml串文件转换为实例
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
            XmlNode rootNode = XmlFuns.GetRootNode(doc);
            XmlNode bodyNode = XmlFuns.FindChildNode(rootNode, "Body");
            if (bodyNode != null)
            {
                // ReturnCode keeps its default 0 when the reply has no Body node.
                ReturnCode = XmlFuns.ReadChildNodeInt(bodyNode, "ReturnCode");
            }
        }

        ///<summary>
        ///构造函数
        ///</summary>
        public ProjectUpdateResp()
        {
        }
    }
}

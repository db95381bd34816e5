/*
 * Parses a terminal registration response, reading RegisterCode from Body after the base fields.
 * When Body is missing, RegisterCode keeps its previous value.
 */
using System;
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 终端注册响应
    /// </summary>
    public class TerminalRegisterResp : ProtocolRespBase
    {
        public String RegisterCode;

        /// <summary>
        /// 通过xml文档对象解析落实再控件成员中
        /// </summary>
        /// <param name="doc"></param>
        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
            XmlNode root = XmlFuns.GetRootNode(doc);
            XmlNode bodyNode = XmlFuns.FindChildNode(root, "Body");
            if (bodyNode != null)
            {
                RegisterCode = XmlFuns.ReadChildNodeText(bodyNode, "RegisterCode");
            }
        } 
    }
}

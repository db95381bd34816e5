/*
 * Base for every request sent to the server. The constructor captures the current SessionId, the
 * creation time and the protocol version. ObjectToXml builds a document with an Sgds root and a
 * Head holding Tid, SendTime, SessionId and Version. Each subclass sets its own Tid in its
 * constructor, calls the base ObjectToXml, and then appends a Body to the same root.
 * ScreenMsgUpReq follows this pattern, writing one Screen element per entry in ScreenInfoList.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    ///  所有协议基类
    /// </summary>
    public class ProtocolReqBase
    {
        private int m_Tid;
        private DateTime m_SendTime;
        private string m_SessionId;
        private string m_Version;
        /// <summary>
        /// 构造函数
        /// </summary>
        public ProtocolReqBase()
        {
            // SessionId is read once, here. A later login does not change a request built earlier
            // unless the SessionId property is set again.
            m_SessionId = GlobeInstances.SessionDataInstance().SessionId;
            // SendTime records when the object was created, not when it was sent, unless the
            // SendTime property is set again.
            m_SendTime = DateTime.Now;
            m_Version = ConstDef.SERVER_PROTOCOL_VERSION;
        }

        /// <summary>
        /// 对象转Xml编码　　
        /// </summary>
        /// <returns></returns>
        public virtual XmlDocument ObjectToXml()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode RootNode = XmlFuns.CreateRootNode(xmlDoc, "Sgds");
            XmlNode HeadNode = XmlFuns.AddChildNode(RootNode, "Head");
            // Tid is 0 unless a subclass constructor or a caller sets it.
            XmlFuns.EditChildNodeValue(HeadNode, "Tid", m_Tid);
            // TimeToStringOwn writes the text that StringToTimeOwn reads on the reply side.
            XmlFuns.EditChildNodeValue(HeadNode, "SendTime", CommonTools.TimeToStringOwn(m_SendTime));
            XmlFuns.EditChildNodeValue(HeadNode, "SessionId", m_SessionId);
            XmlFuns.EditChildNodeValue(HeadNode, "Version", m_Version);
            return xmlDoc;
        }

        /// <summary>
        ///消息号
        /// </summary>
        public int Tid
        {
            get { return m_Tid; }
            set { m_Tid = value; }
        }

        /// <summary>
        /// 请求发送时间
        /// </summary>
        public DateTime SendTime
        {
            get { return m_SendTime; }
            set { m_SendTime = value; }
        }

        /// <summary>
        /// 终端的会话ID
        /// </summary>
        public string SessionId
        {
            get { return m_SessionId; }
            set { m_SessionId = value; }
        }

        /// <summary>
        /// 协议版本
        /// </summary>
        public string Version
        {
            // There is no setter, so every request carries ConstDef.SERVER_PROTOCOL_VERSION.
            get { return m_Version; }
        }
    }

    /// <summary>
    ///  终端信息上传
    /// </summary>
    class ScreenMsgUpReq: ProtocolReqBase
    {
        public List<ScreenInfo> ScreenInfoList = new List<ScreenInfo>();
     
        /// <summary>
        /// 构造函数
        /// </summary>
        public ScreenMsgUpReq() 
        {
            // The constructor sets Tid 11002 for this request.
            Tid = 11002;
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

            XmlNode ScreenHeader = XmlFuns.AddChildNode(BodyNode, "Screens");
            
            // An empty list still produces an empty Screens element.
            foreach (ScreenInfo si in ScreenInfoList)
            {
                XmlNode ScreenBodyNode = XmlFuns.AddChildNode(ScreenHeader, "Screen");
                XmlFuns.EditChildNodeValue(ScreenBodyNode, "ScreenName", si.ScreenName);
                XmlFuns.EditChildNodeValue(ScreenBodyNode, "Guid", si.Guid);
                XmlFuns.EditChildNodeValue(ScreenBodyNode, "Resolution", si.Resolution);
                XmlFuns.EditChildNodeValue(ScreenBodyNode, "ColorDepth", si.ColorDepth);
            }
            return doc;
        }
    }


 
}

/*
 * Parses request packets sent by clients into objects. XmlToObject finds the Head element under
 * the root and copies Tid, SendPerson, SendTime, PipeName and ScreenCode into private fields. When
 * Head is missing, those fields keep the values they already hold, which for a new object are the
 * type defaults. InsertMsgResp runs the base parse first and then reads ReturnCode from Body. The
 * static GetTid reads only the Tid from Head and does not build an object.
 */
using System;
using System.Xml;


using MediaWatchService.Engine;


namespace MediaWatchService.ClientProtocol
{
    /// <summary>
    ///  客户端请求协议基类
    /// </summary>
    public class ProtocolReceiveBase
    {        
        private int m_Tid;
        private int m_SendPerson;
        private DateTime m_SendTime;
        private string m_PipeName;
        private string m_ScreenCode;

        /// <summary>
        ///  将xml文件分析到本对象中
        /// </summary>
        /// <param name="doc"></param>
        public virtual void XmlToObject(XmlDocument doc)
        {
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode xmlNodeHead = XmlFuns.FindChildNode(RootNode, "Head");
            if (xmlNodeHead != null)
            {
                m_Tid = XmlFuns.ReadChildNodeInt(xmlNodeHead, "Tid");
                m_SendPerson = XmlFuns.ReadChildNodeInt(xmlNodeHead, "SendPerson");
                // The time text is converted by CommonTools.StringToTimeOwn, the same helper the
                // server reply parser uses, so both sides expect the same time text format.
                m_SendTime = CommonTools.StringToTimeOwn(XmlFuns.ReadChildNodeText(xmlNodeHead, "SendTime"));
                m_PipeName = XmlFuns.ReadChildNodeText(xmlNodeHead, "PipeName");
                m_ScreenCode = XmlFuns.ReadChildNodeText(xmlNodeHead, "ScreenCode");
            }
        }

        /// <summary>
        /// 消息号
        /// </summary>
        public int Tid
        {
            get { return m_Tid; }
            set { m_Tid = value; }
        }

        /// <summary>
        /// 请求人
        /// </summary>
        public int SendPerson
        {
            get { return m_SendPerson; }
            set { m_SendPerson = value; }
        }

        /// <summary>
        /// 消息发送时间
        /// </summary>
        public DateTime SendTime
        {
            get { return m_SendTime; }
            set { m_SendTime = value; }
        }

        /// <summary>
        /// 请求发送的管道名称（用于服务器验证）
        /// </summary>
        public string PipeName
        {
            get { return m_PipeName; }
            set { m_PipeName = value; }
        }

        /// <summary>
        /// 请求发送的终端代码（用于服务器验证）
        /// </summary>
        public string ScreenCode
        {
            get { return m_ScreenCode; }
            set { m_ScreenCode = value; }
        }


        /// <summary>
        /// 获取请求包的TID
        /// </summary>
        /// <param name="doc"></param>
        public static int GetTid(XmlDocument doc)
        {
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode xmlNodeHead = XmlFuns.FindChildNode(RootNode, "Head");
            if (xmlNodeHead != null)
            {
                return XmlFuns.ReadChildNodeInt(xmlNodeHead, "Tid");
            }
            // A packet without a Head element gives -1 instead of throwing, so callers can test
            // for -1 before they parse the packet fully.
            return -1;
        }
    }

    /// <summary>
    /// 消息插入响应协议类
    /// </summary>
    public class InsertMsgResp : ProtocolReceiveBase
    {
        /// <summary>
        /// The value is set only when Body exists, so a new object without a Body keeps 0.
        /// </summary>
        public int ReturnCode;

        /// <summary>
        /// 获取xml中的内容到类中
        /// </summary>
        /// <param name="doc"></param>
        public override void XmlToObject(XmlDocument doc)
        {
            // The base parse runs first so the Head fields are filled. Body is then looked up
            // again from the same document root, independently of Head.
            base.XmlToObject(doc);
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode xmlNodeBody = XmlFuns.FindChildNode(RootNode, "Body");
            if (xmlNodeBody != null )
            {
                ReturnCode = XmlFuns.ReadChildNodeInt(xmlNodeBody, "ReturnCode");
            }
        }
    }
}

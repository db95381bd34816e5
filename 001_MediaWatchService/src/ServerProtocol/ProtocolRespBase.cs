/*
 * Base for replies from the server. XmlToObject reads Tid, SendTime, RespCode, RespMsg and Version
 * from Head. All properties are read-only, so values come only from parsing. The heartbeat code
 * compares RespCode with ServerResponseCode values and uses SendTime to correct the local clock.
 * DownloadStateUpResp adds nothing beyond the Head fields.
 */
using System;
using System.Xml;

using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    ///  服务器回复协议的基类
    /// </summary>
    public class ProtocolRespBase
    {
        private int m_Tid;
        private DateTime m_SendTime;
        private int m_RespCode;
        private string m_RespMsg;
        private string m_Version;       

        /// <summary>
        /// 将xml文件分析到本对象中
        /// </summary>
        public virtual void XmlToObject(XmlDocument doc)
        {
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode xmlNodeHead = XmlFuns.FindChildNode(RootNode, "Head");
            // Without a Head element nothing is read, so a new object keeps RespCode 0, a null
            // RespMsg and DateTime.MinValue as SendTime.
            if (xmlNodeHead != null)
            {
                m_Tid = XmlFuns.ReadChildNodeInt(xmlNodeHead, "Tid");
                m_SendTime = CommonTools.StringToTimeOwn(XmlFuns.ReadChildNodeText(xmlNodeHead, "SendTime"));
                m_RespCode = XmlFuns.ReadChildNodeInt(xmlNodeHead, "RespCode");
                m_RespMsg = XmlFuns.ReadChildNodeText(xmlNodeHead, "RespMsg");
                m_Version = XmlFuns.ReadChildNodeText(xmlNodeHead, "Version");
            }
        }

        /// <summary>
        /// 服务类型
        /// </summary>
        public int Tid
        {
            get { return m_Tid; }
        }

        /// <summary>
        /// 服务器时间
        /// </summary>
        public DateTime SendTime
        {
            get { return m_SendTime; }
        }

        /// <summary>
        /// 状态码
        /// </summary>
        public int RespCode
        {
            get { return m_RespCode; }
        }

        /// <summary>
        /// 状态码对应的消息
        /// </summary>
        public string RespMsg
        {
            get { return m_RespMsg; }
        }

        public string Version
        {
            get { return m_Version; }
        }
    }

    /// <summary>
    /// 下载状态上传回包
    /// </summary>
    public class DownloadStateUpResp : ProtocolRespBase
    {

        public override void XmlToObject(XmlDocument doc)
        {
            // Only the common Head is parsed. This reply has no Body fields to read.
            base.XmlToObject(doc);
        }
    }

}

/*
 * Defines XML messages exchanged under a BrataDexClient root element. Outgoing classes build a new
 * document whose Head carries protocol id, sender, send time, pipe name and screen code, and
 * subclasses append a Body after calling the base. Incoming classes read the same Head and then
 * their own Body fields. GetTid reads only the Head's Tid, so a message's type can be known before
 * any receive object is filled.
 */
using System;
using System.Xml;
using System.Timers;
using Player.Common;

namespace Player.Protocol
{
    /// <summary>
    /// 通讯协议基类（发送）
    /// </summary>
    public class ProtocolSendBase
    {
        /// <summary>
        /// Header fields shared by every outgoing message; ObjectToXml writes them in this order
        /// under BrataDexClient/Head.
        /// </summary>
        private int m_Tid;//协议标识
        private int m_SendPerson;//发送人
        private DateTime m_SendTime;//发送时间
        private string m_PipeName;//管道名称
        private string m_ScreenCode;//屏幕编码

        /// <summary>
        /// SendTime is fixed when the object is built, not when ObjectToXml runs, and Tid stays 0
        /// unless a subclass sets it. PipeName comes from the AppConfig singleton and ScreenCode is
        /// filled through the ref argument.
        /// </summary>
        public ProtocolSendBase()
        {
            m_SendPerson = 1;
            m_SendTime = DateTime.Now;
            m_PipeName = AppConfig.Instace().PipeName;
            ToolFuns.SysScreenSeriNo(ref m_ScreenCode);
        }

        public virtual XmlDocument ObjectToXml()
        {
            // A fresh document on every call, so repeated calls never share or duplicate nodes.
            XmlDocument doc = new XmlDocument();
            XmlNode root = ToolFuns.CreateRootNode(doc, "BrataDexClient");
            XmlNode headNode = ToolFuns.AddChildNode(root, "Head");
            ToolFuns.EditChildNodeValue(headNode, "Tid", m_Tid);
            ToolFuns.EditChildNodeValue(headNode, "SendPerson", m_SendPerson);
            // Paired with StringToTimeOwn on the receiving side, so both ends must keep the same
            // text format.
            ToolFuns.EditChildNodeValue(headNode, "SendTime", ToolFuns.TimeToStringOwn(m_SendTime));
            ToolFuns.EditChildNodeValue(headNode, "PipeName", m_PipeName);
            ToolFuns.EditChildNodeValue(headNode, "ScreenCode", m_ScreenCode);

            return doc;
        }
    
        #region 参数对应属性
        public int Tid
        {
            get { return m_Tid; }
            set { m_Tid = value; }
        }
        public int SendPerson
        {
            get { return m_SendPerson; }
            set { m_SendPerson = value; }
        }
        public DateTime SendTime
        {
            get { return m_SendTime; }
            set { m_SendTime = value; }
        }
        public string PipeName
        {
            get { return m_PipeName; }
            set { m_PipeName = value; }
        }
        public string ScreenCode
        {
            get { return m_ScreenCode; }
            set { m_ScreenCode = value; }
        }
        #endregion
    }

    /// <summary>
    /// 通讯协议基类（接收）
    /// </summary>
    public class ProtocolReceiveBase
    {
        private int m_Tid;//协议标识
        private int m_SendPerson;//发送人
        private DateTime m_SendTime;//发送时间
        private string m_PipeName;//管道名称
        private string m_ScreenCode;//屏幕编码

        /// <summary>
        /// Without a Head node every field keeps its earlier value, which on a new object is 0,
        /// null or DateTime.MinValue.
        /// </summary>
        public virtual void XmlToObject(XmlDocument doc)
        {
            XmlNode rootNode = ToolFuns.GetRootNode(doc);
            XmlNode HeadNode = ToolFuns.FindChildNode(rootNode, "Head");

            if (HeadNode != null)
            {
                m_Tid = ToolFuns.ReadChildNodeInt(HeadNode, "Tid");
                m_SendPerson = ToolFuns.ReadChildNodeInt(HeadNode, "SendPerson");
                m_SendTime = ToolFuns.StringToTimeOwn(ToolFuns.ReadChildNodeText(HeadNode, "SendTime"));
                m_PipeName = ToolFuns.ReadChildNodeText(HeadNode, "PipeName");
                m_ScreenCode = ToolFuns.ReadChildNodeText(HeadNode, "ScreenCode");
            }
        }

        /// <summary>
        /// Static, so it needs no instance; -1 means no Head was found.
        /// </summary>
        public static int GetTid(XmlDocument doc)
        {
            XmlNode rootNode = ToolFuns.GetRootNode(doc);
            XmlNode HeadNode = ToolFuns.FindChildNode(rootNode, "Head");
            if (HeadNode != null)
            {
                return ToolFuns.ReadChildNodeInt(HeadNode, "Tid");
            }
            return -1;
        }

        #region 参数对应属性
        public int Tid
        {
            get { return m_Tid; }
            set { m_Tid = value; }
        }
        public int SendPerson
        {
            get { return m_SendPerson; }
            set { m_SendPerson = value; }
        }
        public DateTime SendTime
        {
            get { return m_SendTime; }
            set { m_SendTime = value; }
        }
        public string PipeName
        {
            get { return m_PipeName; }
            set { m_PipeName = value; }
        }
        public string ScreenCode
        {
            get { return m_ScreenCode; }
            set { m_ScreenCode = value; }
        }
        #endregion
    }

    /// <summary>
    /// 插播节目响应信息
    /// </summary>
    public class InsertMsgResp : ProtocolReceiveBase
    {
        public int PlayTime;
        public string PlaySpeed;
        public int Height;
        public int FontSize;
        public string FontName;
        public string FontColor;
        public string BgColor;
        public string ContentText;

        public override void XmlToObject(XmlDocument doc)
        {
            // The Head is read first through the base; a missing Body leaves all Body fields
            // unchanged.
            base.XmlToObject(doc);

            XmlNode rootNode = ToolFuns.GetRootNode(doc);
            XmlNode BodyInfo = ToolFuns.FindChildNode(rootNode, "Body");
            if (BodyInfo != null)
            {
                // TryParse writes 0 on failure, so an absent or non-numeric PlayTime, Height or
                // FontSize becomes 0; for example, Height "abc" gives 0.
                int.TryParse(ToolFuns.ReadChildNodeText(BodyInfo, "PlayTime") ,out PlayTime);
                // Text fields take whatever ReadChildNodeText returns, with no parsing.
                PlaySpeed = ToolFuns.ReadChildNodeText(BodyInfo, "PlaySpeed");
                int.TryParse( ToolFuns.ReadChildNodeText(BodyInfo, "Height") ,out Height);
                int.TryParse(ToolFuns.ReadChildNodeText(BodyInfo, "FontSize"), out FontSize);
                FontName = ToolFuns.ReadChildNodeText(BodyInfo, "FontName");
                FontColor = ToolFuns.ReadChildNodeText(BodyInfo, "FontColor");
                BgColor = ToolFuns.ReadChildNodeText(BodyInfo, "BgColor");
                ContentText = ToolFuns.ReadChildNodeText(BodyInfo, "ContentText");
            }
        }
    }

    /// <summary>
    /// 插播节目信息
    /// </summary>
    public class InsertProjectResp : ProtocolReceiveBase
    {
        /// <summary>
        /// Int16 fields: a value outside -32768..32767, such as "40000", fails TryParse and leaves
        /// 0.
        /// </summary>
        public Int16 PlayTime = 0;
        public Int16 ProjectId = 0;

        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);

            XmlNode rootNode = ToolFuns.GetRootNode(doc);
            
            XmlNode BodyInfo = ToolFuns.FindChildNode(rootNode, "Body");
            if (BodyInfo != null)
            {
                Int16.TryParse(ToolFuns.ReadChildNodeText(BodyInfo, "PlayTime"), out PlayTime);
                Int16.TryParse(ToolFuns.ReadChildNodeText(BodyInfo, "ProjectId"), out ProjectId);
            }
        }
    }

    /// <summary>
    /// 发送心跳请求
    /// </summary>
    public class HeartBeatReq : ProtocolSendBase
    {
        public string CurrentProjectName;
        public long ItemId;
        public string CurrentSecneName;
        public long PageId;
        public string InsertMsg;
        public DateTime ProjectBegPlayTime;
        public DateTime SecneBegPlayTime;
   
        public HeartBeatReq()
        {
            // Runs after the base constructor, replacing its default of 0 with 1001.
            Tid = 1001;
        }

        public override XmlDocument ObjectToXml()
        {
            // The base builds the root and Head; Body is appended to the same root after Head.
            XmlDocument doc = base.ObjectToXml();
            XmlNode rootNode = ToolFuns.GetRootNode(doc);
            XmlNode bodyNode = ToolFuns.AddChildNode(rootNode, "Body");

            ToolFuns.EditChildNodeValue(bodyNode, "CurrentProjectName", CurrentProjectName);
            ToolFuns.EditChildNodeValue(bodyNode, "ItemId", ItemId);
            ToolFuns.EditChildNodeValue(bodyNode, "CurrentSecneName", CurrentSecneName);
            ToolFuns.EditChildNodeValue(bodyNode, "PageId", PageId);
            ToolFuns.EditChildNodeValue(bodyNode, "InsertMsg", InsertMsg);
            // Begin times that were never assigned are formatted as DateTime.MinValue.
            ToolFuns.EditChildNodeValue(bodyNode, "ProjectBegPlayTime", ToolFuns.TimeToStringOwn(ProjectBegPlayTime));
            ToolFuns.EditChildNodeValue(bodyNode, "SecneBegPlayTime", ToolFuns.TimeToStringOwn(SecneBegPlayTime));

            return doc;
        }
    }
}

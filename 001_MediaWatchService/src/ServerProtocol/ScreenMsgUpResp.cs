/*
 * Parses the server's reply to a screen report into one ScreenRespInfo per child of Body/Screens,
 * each holding a Guid string and a ChannelId number. The base class reads the shared header first.
 * A missing Body or Screens node leaves the list empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 向服务器提供本地的屏幕信息,屏幕编号是必须的,屏幕具体信息是需要判断的
    /// </summary>
    public class ScreenMsgUpResp : ProtocolRespBase
    {
        /// <summary>
        /// 服务器返回的该终端在服务器上的屏幕情况
        /// </summary>
        public List<ScreenRespInfo> ScreenRespInfoList = new List<ScreenRespInfo>();

        /// <summary>
        /// 从XML解析得到结果
        /// </summary>
        /// <param name="doc"></param>
        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode BodyNode = XmlFuns.FindChildNode(RootNode, "Body");
            if (BodyNode != null)
            {
                XmlNode ScreensNode = XmlFuns.FindChildNode(BodyNode, "Screens");
                if (ScreensNode != null)
                {
                    // Every child node becomes an entry, whatever its element name.
                    foreach (XmlNode child in ScreensNode.ChildNodes)
                    {
                        ScreenRespInfo sri = new ScreenRespInfo();
                        sri.Guid = XmlFuns.ReadChildNodeText(child, "Guid");
                        // long.Parse throws on text that is not a whole number, so one bad entry
                        // stops the parse, with the earlier entries already in the list.
                        sri.ChannelId = long.Parse(XmlFuns.ReadChildNodeText(child, "ChannelId"));
                        this.ScreenRespInfoList.Add(sri);
                    }
                }

            }

        }
    }

    /// <summary>
    /// 屏幕显示信息
    /// </summary>
    public class ScreenRespInfo
    {
        /// <summary>
        /// Backing fields for the properties below, which add no checks.
        /// </summary>
        private string m_Guid;
        private long m_ChannelId;

        /// <summary>
        /// 获取该屏幕的编号
        /// </summary>
        public string Guid
        {
            get
            {
                return this.m_Guid;
            }
            set
            {
                this.m_Guid = value;
            }
        }

        /// <summary>
        /// 获取本地终端当前播放的频道编号,如果为0则表示没有播放要求
        /// </summary>
        public long ChannelId
        {
            get
            {
                return this.m_ChannelId;
            }
            set
            {
                this.m_ChannelId = value;
            }
        }
    }

}

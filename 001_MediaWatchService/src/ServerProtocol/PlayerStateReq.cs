/*
 * Builds the request that reports player state, adding Body/Screens under the root that the base
 * class builds, with one Screen element per entry in ScreenPlayers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 播放器状态上报请求
    /// </summary>
    public class PlayerStateReq : ProtocolReqBase
    {
        public List<ScreenPlayerState> ScreenPlayers;

        public PlayerStateReq()
        {
            Tid = 11008;
        }

        /// <summary>
        /// 重载父类虚函数
        /// </summary>
        /// <returns></returns>
        public override XmlDocument ObjectToXml()
        {
            XmlDocument doc = base.ObjectToXml();

            XmlNode root = XmlFuns.GetRootNode(doc);
            XmlNode body = XmlFuns.AddChildNode(root, "Body");
            XmlNode screens = XmlFuns.AddChildNode(body, "Screens");

            // A null list still produces an empty Screens element.
            if (ScreenPlayers != null)
            {
                foreach(ScreenPlayerState ps in ScreenPlayers)
                {
                    XmlNode screen = XmlFuns.AddChildNode(screens, "Screen");

                    // The element named Guid carries ScreenCode.
                    XmlFuns.EditChildNodeValue(screen, "Guid", ps.ScreenCode);
                    XmlFuns.EditChildNodeValue(screen, "ItemId", ps.ItemId);
                    XmlFuns.EditChildNodeValue(screen, "PageId", ps.PageId);
                    XmlFuns.EditChildNodeValue(screen, "Msg", ps.Msg);
                }
            }

            return doc;
        }

        public class ScreenPlayerState
        {
            public String ScreenCode;
            public long ItemId;
            public long PageId;
            public String Msg;
            
        }
    }
}

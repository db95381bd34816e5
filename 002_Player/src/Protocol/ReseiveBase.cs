/*
 * Response types that run the base parse of the common message parts and then read their own
 * fields from the root's Body node.
 */
using System;
using System.Xml;

using Player.Common;

namespace Player.Protocol 
{
    /******************增加工程更新反馈******************/
    public class ProjectUpdateResp : ProtocolReceiveBase
    {
        public long ChanelId;

        public override void XmlToObject(XmlDocument doc)
        {
            // Runs the shared parse first so that base fields are filled even when Body is
            // missing.
            base.XmlToObject(doc);
            XmlNode Root = ToolFuns.GetRootNode(doc);
            XmlNode Body = ToolFuns.FindChildNode(Root, "Body");

            if (Body != null) {
                // If the text is missing or is not a number, TryParse sets ChanelId to 0.
                Int64.TryParse(ToolFuns.ReadChildNodeText(Body, "ChanelId"), out ChanelId);
            }
        }
    }
    /**************************************************/

    //心跳反馈
    public class HeartBeatResp : ProtocolReceiveBase
    {
        public int ReturnCode;
        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
            XmlNode Root = ToolFuns.GetRootNode(doc);
            XmlNode Body = ToolFuns.FindChildNode(Root, "Body");

            // When there is no Body, ReturnCode keeps its previous value, which is 0 on a new
            // object.
            if (Body != null) {
                ReturnCode = ToolFuns.ReadChildNodeInt(Body, "ReturnCode");
            }
        }
    }
}

/*
 * Reads a heartbeat reply's XML into public fields that describe what a player screen is showing:
 * the screen, project and scene names, item and page ids, an insert message and two start times.
 * The base parse runs first, and when the root has no Body child every field keeps its default.
 */
using System;
using System.Xml;
using MediaWatchService.Engine;
namespace MediaWatchService.ClientProtocol
{
    public class HeartBeatResp : ProtocolReceiveBase
    {
        public string PlayerScreenCode;
        public string CurrentProjectName;
        public long ItemId;
        public string CurrentSecneName;
        public long PageId;
        public string InsertMsg;
        public DateTime ProjectBegPlayTime;
        public DateTime SecneBegPlayTime;

        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);

            XmlNode rootNode = XmlFuns.GetRootNode(doc);
            XmlNode Body = XmlFuns.FindChildNode(rootNode, "Body");
            if (Body != null)
            {
                // The field is filled from the element named PlayerScreenName.
                PlayerScreenCode = XmlFuns.ReadChildNodeText(Body, "PlayerScreenName");
                CurrentProjectName = XmlFuns.ReadChildNodeText(Body, "CurrentProjectName");
                // TryParse leaves 0 in ItemId or PageId when the text is missing or not a number,
                // so a bad id does not stop the parse.
                long.TryParse(XmlFuns.ReadChildNodeText(Body, "ItemId"), out ItemId);
                long.TryParse(XmlFuns.ReadChildNodeText(Body, "PageId"), out PageId);
                InsertMsg = XmlFuns.ReadChildNodeText(Body, "InsertMsg");
                CurrentSecneName = XmlFuns.ReadChildNodeText(Body, "CurrentSecneName");
                ProjectBegPlayTime = CommonTools.StringToTimeOwn(XmlFuns.ReadChildNodeText(Body, "ProjectBegPlayTime"));
                SecneBegPlayTime = CommonTools.StringToTimeOwn(XmlFuns.ReadChildNodeText(Body, "SecneBegPlayTime"));
            }
        }
    }//end of class

}//end of name space

/*
 * Reads a terminal login reply: after the base parse, SessionId and TerminalName are taken as text
 * from Body with no further checks, and without a Body both stay null.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    public class TerminalLoginResp : ProtocolRespBase
    {
        public string SessionId;
        public string TerminalName;

        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);

            XmlNode rootNode = XmlFuns.GetRootNode(doc);
            XmlNode Body = XmlFuns.FindChildNode(rootNode, "Body");
            if (Body != null)
            {
                SessionId = XmlFuns.ReadChildNodeText(Body, "SessionId");
                TerminalName = XmlFuns.ReadChildNodeText(Body, "TerminalName");
            }
        }

    }//end of class

}//end of name space

/*
 * Defines a request with Tid 11004 whose XML is the base request document plus an empty Body
 * element, and a response whose parsing is only the base class's.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    public class TodoInstructionsReq : ProtocolReqBase
    {
        public TodoInstructionsReq()
        {
            Tid = 11004;
        }

        public override XmlDocument ObjectToXml()
        {
            XmlDocument doc = base.ObjectToXml();
            XmlNode nodeRoot = XmlFuns.GetRootNode(doc);
            XmlNode nodeBody = XmlFuns.AddChildNode(nodeRoot, "Body");
            return doc;
        }
    }

    public class InstructionsResultsUpResp : ProtocolRespBase
    {
        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
        }
    }
}

/*
 * Reads an insert-project reply: after the base parse, ReturnCode is taken from Body/ReturnCode,
 * and without a Body element it stays 0.
 */
using System.Xml;
using MediaWatchService.Engine;
namespace MediaWatchService.ClientProtocol
{
    public class InsertProjectResp : ProtocolReceiveBase
    {
        public int ReturnCode;

        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);

            XmlNode rootNode = XmlFuns.GetRootNode(doc);

            XmlNode Body = XmlFuns.FindChildNode(rootNode, "Body");
            if (Body != null)
            {
                ReturnCode = XmlFuns.ReadChildNodeInt(Body, "ReturnCode");
            }
        }
    }
}

/*
 * Builds the download-server request: the base Head with Tid 11003, then an empty Body element
 * appended to the root.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    public class DownLoadServerReq : ProtocolReqBase
    {
        public DownLoadServerReq()
        {
            Tid = 11003;
        }

        public override XmlDocument ObjectToXml()
        {
            XmlDocument doc = base.ObjectToXml();

            XmlNode rootNode = XmlFuns.GetRootNode(doc);
            XmlNode Body = XmlFuns.AddChildNode(rootNode, "Body");

            return doc;
        }
    }
}

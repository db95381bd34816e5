/*
 * Serialises the command that tells a local player to insert a programme. The base document gets a
 * Body node holding PlayTime and ProjectId. AnalyAllAlongItem fills it, including ScreenCode from
 * the base class, and sends it through a pipe.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ClientProtocol
{
    public class InsertProjectReq : ProtocolSendBase
    {
        public int PlayTime;
        public long ProjectId;
        public InsertProjectReq()
        {
            this.Tid = ConstDef.PROTOCOL_INSERTPROJECT;
        }
        public override System.Xml.XmlDocument ObjectToXml()
        {
            XmlDocument RootDoc = base.ObjectToXml();
            XmlNode RootNode = XmlFuns.GetRootNode(RootDoc);
            XmlNode BodyNode = XmlFuns.AddChildNode(RootNode, "Body");

            XmlFuns.EditChildNodeValue(BodyNode, "PlayTime", this.PlayTime);
            XmlFuns.EditChildNodeValue(BodyNode, "ProjectId", this.ProjectId);

            return RootDoc;
        }
    }
}

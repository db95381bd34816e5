/*
 * Builds the XML for a heartbeat report, with Cpu, Disk and Memory in the Body under the base
 * class's root. Its Tid 11006 maps the server's reply to HeartStateUpResp.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 终端心跳状态上报 (Tid 11006). Body: Cpu, Disk, Memory, each a load such as "12.5%".
    /// </summary>
    public class HeartStateUpReq : ProtocolReqBase
    {
        public string Cpu;
        public string Disk;
        public string Memory;

        public HeartStateUpReq()
        {
            Tid = 11006;
        }

        public override XmlDocument ObjectToXml()
        {
            XmlDocument doc = base.ObjectToXml();
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode BodyNode = XmlFuns.AddChildNode(RootNode, "Body");
            // The strings are written exactly as given, so any formatting such as "12.5%" is up to
            // the caller.
            XmlFuns.EditChildNodeValue(BodyNode, "Cpu", Cpu);
            XmlFuns.EditChildNodeValue(BodyNode, "Disk", Disk);
            XmlFuns.EditChildNodeValue(BodyNode, "Memory", Memory);
            return doc;
        }
    }
}

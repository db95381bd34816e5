/*
 * Builds the request that reports the result of one executed command. It reuses the common Head
 * from ProtocolReqBase and adds a Body holding WaitingCount and an ExecutedCommands element. That
 * element carries a single Command with SeqNo, ExecCode and ExecMsg, so reporting several results
 * takes several requests.
 */
using System.Xml;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 执行结果上传请求
    /// </summary>
    public class InstructionsResultsUpReq : ProtocolReqBase
    {
        public int WaitingCount;
        public long SeqNo;
        public byte ExecCode;
        public string ExecMsg;

        /// <summary>
        /// 构造函数
        /// </summary>
        public InstructionsResultsUpReq()
        {
            // The constructor sets Tid 11005, which the base Head writes out.
            Tid = 11005;
        }

        /// <summary>
        /// Xml编码方法
        /// </summary>
        /// <returns></returns>
        public override XmlDocument ObjectToXml()
        {
            XmlDocument doc = base.ObjectToXml();
            XmlNode RootNode = XmlFuns.GetRootNode(doc);
            XmlNode BodyNode = XmlFuns.AddChildNode(RootNode, "Body");

            XmlFuns.EditChildNodeValue(BodyNode, "WaitingCount",WaitingCount);

            // Only one Command element is written, taken from the single set of result fields.
            XmlNode CommandsNode = XmlFuns.AddChildNode(BodyNode, "ExecutedCommands");
            XmlNode CommandNode = XmlFuns.AddChildNode(CommandsNode, "Command");
            XmlFuns.EditChildNodeValue(CommandNode, "SeqNo", SeqNo);
            XmlFuns.EditChildNodeValue(CommandNode, "ExecCode", ExecCode);
            XmlFuns.EditChildNodeValue(CommandNode, "ExecMsg", ExecMsg);
            
            return doc;
        }

    }
}

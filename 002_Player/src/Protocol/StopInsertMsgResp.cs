using System.Xml;

namespace Player.Protocol
{
    /// <summary>
    /// 停止插播消息请求
    /// </summary>
    public class StopInsertMsgResp : ProtocolReceiveBase
    {
        /// <summary>
        /// XML转换成对象
        /// </summary>
        public override void XmlToObject(XmlDocument doc)
        {
            // Carries only the Head.
            base.XmlToObject(doc);
        }
    }
}

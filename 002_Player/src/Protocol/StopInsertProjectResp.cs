/*
 * A received message with no fields of its own; all of its parsing is left to ProtocolReceiveBase.
 */
using System.Xml;

namespace Player.Protocol
{
    /// <summary>
    /// 停止插播节目请求
    /// </summary>
    public class StopInsertProjectResp : ProtocolReceiveBase 
    {
        /// <summary>
        /// XML转换成对象
        /// </summary>
        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);
        }
    }
}

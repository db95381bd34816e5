/*
 * Outgoing protocol message whose only content is its transaction id, set from the
 * stop-insert-project constant, while XML serialization is left entirely to the base class.
 */
using System.Xml;

namespace MediaWatchService.ClientProtocol
{
    public class StopInsertProjectReq:ProtocolSendBase
    {
        #region 构造函数

        public StopInsertProjectReq()
        {
            Tid = Engine.ConstDef.PROTOCOL_STOPINSERTPROJECT;
        }

        #endregion

        #region 函数部分
        /*
        * 援引函数
        */
        override public XmlDocument ObjectToXml()
        {
            return base.ObjectToXml();
        }
        #endregion
    }
}

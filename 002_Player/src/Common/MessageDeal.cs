using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;

namespace Player.Common
{
    /// <summary>
    /// Hidden control whose window handle lets pipe messages from any thread be run on the UI
    /// thread through Invoke.
    /// </summary>
    public class MessageDeal : Control 
    {
        private static MessageDeal _MessageDeal = null;

        /// <summary>
        /// Lazily creates one shared instance with no locking, so the first call should come from
        /// the UI thread that will own the handle.
        /// </summary>
        public static MessageDeal Instance()
        {
            if (_MessageDeal == null)
                _MessageDeal = new MessageDeal();
            return _MessageDeal;
        }

        public MessageDeal()
        {
            // The handle is created here so Invoke works at once; it binds to the thread that runs
            // the constructor.
            CreateHandle();

            DegMethodMessage = new DegInvokeMessage(InvokeMessage);
        }

        #region 发送消息区域
        
        public const int WM_RECEIVE_PIPEMSG = (0x0400 + 1);
        public const int WM_SYSHINTMSG = (0x0400 + 2);

        private delegate void DegInvokeMessage(System.Object Data, int Msg);
        private DegInvokeMessage DegMethodMessage = null;

        /// <summary>
        /// Blocks the calling thread until the message has been handled on the UI thread; messages
        /// arriving before the handle exists are dropped.
        /// </summary>
        public void PeekMessage(System.Object Data, int Msg)
        {
            if (IsHandleCreated == false)
                return;

            Invoke(DegMethodMessage, new object[] { Data, Msg });
        }

        /// <summary>
        /// Runs on the UI thread; any exception is logged and swallowed so one bad message does not
        /// stop later ones.
        /// </summary>
        private void InvokeMessage(System.Object Data, int Msg)
        {
            try
            {
                // Only pipe messages carrying an XmlDocument are handled; other codes and data
                // types are ignored.
                if (Msg == WM_RECEIVE_PIPEMSG)
                {
                    XmlDocument xmlDoc = Data as XmlDocument;
                    if (xmlDoc != null) DealPipeReceiveXml(xmlDoc);
                }
            }
            catch (System.Exception ex)
            {
                GlobeInstances.LoggerInstance().WriteLog("InvokeMessage error: " + ex.Message + "||" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each transaction code gets its own response type, parsed and then passed to the matching
        /// event handler; unknown codes are ignored.
        /// </summary>
        private void DealPipeReceiveXml(XmlDocument Doc)
        {
            int iTid = Protocol.ProtocolReceiveBase.GetTid(Doc);
            switch (iTid) {
            case 1001://IPC Hearbeat
                {
                    Protocol.HeartBeatResp H = new Protocol.HeartBeatResp();
                    H.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1001Do(H);
                }
                break;
            case 1002:
                {
                    Protocol.ProjectUpdateResp H = new Protocol.ProjectUpdateResp();
                    H.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1002Do(H);
                }
                break;

            case 1003://IPC request program start play 
                {
                    Protocol.StartPlayResp H = new Protocol.StartPlayResp();
                    H.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1003Do(H);
                }
                break;

            case 1004://IPC request program stop play
                {
                    Protocol.StopPlayResp H = new Protocol.StopPlayResp();
                    H.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1004Do(H);
                }
                break;

            case 1005:
                {
                    Protocol.InsertMsgResp H = new Protocol.InsertMsgResp();
                    H.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1005Do(H);
                }
                break;

            case 1006:
                {
                    Protocol.InsertProjectResp H = new Protocol.InsertProjectResp();
                    H.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1006Do(H);
                }
                break;
            case 1007:
                {
                    Protocol.StopInsertProjectResp H = new Protocol.StopInsertProjectResp();
                    H.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1007Do(H);
                }
                break;

            case 1008:
                {
                    Protocol.StopInsertMsgResp H = new Protocol.StopInsertMsgResp();
                    H.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1008Do(H);
                }
                break;
            }
        }

        #endregion 发送消息结束

    }
}

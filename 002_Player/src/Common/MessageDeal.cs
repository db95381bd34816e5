/*
 * Moves incoming messages onto the thread that owns this hidden control's window handle, then
 * decodes pipe XML and hands it to the event dealer. A caller passes data and a message code to
 * PeekMessage, which blocks in Invoke until InvokeMessage has run on the owning thread.
 * InvokeMessage accepts only pipe messages carrying an XmlDocument. DealPipeReceiveXml picks a
 * response class by transaction id, fills it from the XML and calls the matching EventTidNNNNDo
 * handler.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;

namespace Player.Common
{
    public class MessageDeal : Control 
    {
        /// <summary>
        /// Shared instance built on first use by Instance(); the thread that builds it owns the
        /// window handle.
        /// </summary>
        private static MessageDeal _MessageDeal = null;

        public static MessageDeal Instance()
        {
            if (_MessageDeal == null)
                _MessageDeal = new MessageDeal();
            return _MessageDeal;
        }

        /// <summary>
        /// The handle must exist before Invoke can marshal calls. It is bound to the calling
        /// thread, so handled messages run on that thread.
        /// </summary>
        public MessageDeal()
        {
            CreateHandle();

            DegMethodMessage = new DegInvokeMessage(InvokeMessage);
        }

        #region 发送消息区域
        
        /// <summary>
        /// Both codes sit just above the Windows WM_USER base (0x0400): WM_USER+1 and WM_USER+2.
        /// Only the first is handled below.
        /// </summary>
        public const int WM_RECEIVE_PIPEMSG = (0x0400 + 1);
        public const int WM_SYSHINTMSG = (0x0400 + 2);

        private delegate void DegInvokeMessage(System.Object Data, int Msg);
        private DegInvokeMessage DegMethodMessage = null;

        /// <summary>
        /// Does nothing if the handle was never created or has been destroyed. Otherwise the caller
        /// waits until the message has been handled.
        /// </summary>
        public void PeekMessage(System.Object Data, int Msg)
        {
            if (IsHandleCreated == false)
                return;

            Invoke(DegMethodMessage, new object[] { Data, Msg });
        }

        private void InvokeMessage(System.Object Data, int Msg)
        {
            // Errors are logged here rather than returned through Invoke, so one bad message does
            // not throw into the sending thread.
            try
            {
                // Other codes, including WM_SYSHINTMSG, and non-XmlDocument data are dropped
                // without notice.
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

        private void DealPipeReceiveXml(XmlDocument Doc)
        {
            // For example, tid 1003 builds a StartPlayResp and passes it to EventTid1003Do. A tid
            // outside 1001–1008 matches no case and is ignored.
            int iTid = Protocol.ProtocolReceiveBase.GetTid(Doc);
            switch (iTid) {
            case 1001://IPC Hearbeat
                {
                    Protocol.HeartBeatResp resp = new Protocol.HeartBeatResp();
                    resp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1001Do(resp);
                }
                break;
            case 1002:
                {
                    Protocol.ProjectUpdateResp resp = new Protocol.ProjectUpdateResp();
                    resp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1002Do(resp);
                }
                break;

            case 1003://IPC request program start play 
                {
                    Protocol.StartPlayResp resp = new Protocol.StartPlayResp();
                    resp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1003Do(resp);
                }
                break;

            case 1004://IPC request program stop play
                {
                    Protocol.StopPlayResp resp = new Protocol.StopPlayResp();
                    resp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1004Do(resp);
                }
                break;

            case 1005:
                {
                    Protocol.InsertMsgResp resp = new Protocol.InsertMsgResp();
                    resp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1005Do(resp);
                }
                break;

            case 1006:
                {
                    Protocol.InsertProjectResp resp = new Protocol.InsertProjectResp();
                    resp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1006Do(resp);
                }
                break;
            case 1007:
                {
                    Protocol.StopInsertProjectResp resp = new Protocol.StopInsertProjectResp();
                    resp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1007Do(resp);
                }
                break;

            case 1008:
                {
                    Protocol.StopInsertMsgResp resp = new Protocol.StopInsertMsgResp();
                    resp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1008Do(resp);
                }
                break;
            }
        }

        #endregion 发送消息结束

    }
}

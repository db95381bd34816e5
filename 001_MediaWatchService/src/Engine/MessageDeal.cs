/*
 * Receives data from other threads and runs it on the thread that created this hidden control's
 * handle. PeekMessage hands the data to Invoke, which blocks the caller until InvokeMessage has
 * finished there. Only pipe-message XML documents are handled: DealPipeReceiveXml reads the
 * protocol id, fills the matching response object from the document, and passes it to the matching
 * event-dealer method. Exceptions are logged rather than returned to the caller.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using MediaWatchService.ClientProtocol;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// 消息类型定义
    /// </summary>
    public class MessageDeal : Control
    {
        /// <summary>
        /// Only WM_RECEIVE_PIPEMSG is acted on in InvokeMessage; WM_SYSHINTMSG is just the next id.
        /// </summary>
        public const int WM_RECEIVE_PIPEMSG = 1025;
        public const int WM_SYSHINTMSG = (WM_RECEIVE_PIPEMSG + 1);

        private delegate void DegInvokeMessage(object Data, int Msg);
        static private MessageDeal _MessageDeal = null;
        /// <summary>
        /// The first call builds the control, so the handle, and with it every invoked handler,
        /// belongs to the calling thread.
        /// </summary>
        static public MessageDeal Instance()
        {
            if (_MessageDeal == null)
                _MessageDeal = new MessageDeal();
            return _MessageDeal;
        }

        DegInvokeMessage DegMethodMessage = null;
        public MessageDeal()
        {
            // Forcing the handle now lets Invoke work even though the control is never shown.
            CreateHandle();
            DegMethodMessage = new DegInvokeMessage(InvokeMessage);
        }
        
        /// <summary>
        /// Without a handle the message is dropped without notice.
        /// </summary>
        public void PeekMessage(object Data, int Msg)
        {           
            if (IsHandleCreated)
            {
                this.Invoke(DegMethodMessage, new object[] { Data, Msg });
            }
        }
        /// <summary>
        /// Other message ids, or data that is not an XmlDocument, are ignored.
        /// </summary>
        private void InvokeMessage(object Data, int Msg)
        {
            try
            {
                if (Msg == WM_RECEIVE_PIPEMSG)//接收到通道的数据
                {
                    XmlDocument XmlTemp = Data as XmlDocument;
                    if (XmlTemp != null) DealPipeReceiveXml(XmlTemp);
                }
            }
            catch (Exception e)
            {
                // Logging here means a failing handler never throws back through Invoke into the
                // PeekMessage caller.
                GlobeInstances.LoggerInstance().WriteLog("InvokeMessage error: " + e.Message+"||"+e.StackTrace);
            }
        }
        /// <summary>
        /// 协议讨论解码
        /// </summary>
        /// <param name="Doc"></param>
        private void DealPipeReceiveXml(XmlDocument Doc)
        {
            // The initial value is overwritten immediately by the id read from the document.
            Protocol tid = Protocol.HeartBeatIndication;
            tid=(Protocol)ProtocolReceiveBase.GetTid(Doc);

            // Each case parses the document into its response type and hands it to the event
            // dealer. An id with no case is ignored.
            switch (tid)
            {
                case Protocol.HeartBeatIndication://心跳
                    HeartBeatResp heartBeatResp = new HeartBeatResp();
                    heartBeatResp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1001Do(heartBeatResp);
                    break;
                case Protocol.ProjectUpdateInfoIndication://工程更新更新
                    ProjectUpdateResp projectUpdateResp = new ProjectUpdateResp();
                    projectUpdateResp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1002Do(projectUpdateResp);
                    break;
                case Protocol.StartPlayReq://开始节目播放
                    StartPlayResp startPlayResp = new StartPlayResp();
                    startPlayResp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1003Do(startPlayResp);
                    break;
                case Protocol.StopPlayReq://停止节目播放
                    StopPlayResp stopPlayResp = new StopPlayResp();
                    stopPlayResp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1004Do(stopPlayResp);
                    break;
                case Protocol.InsertMsgReq://插播信息
                    InsertMsgResp insertMsgResp = new InsertMsgResp();
                    insertMsgResp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1005Do(insertMsgResp);
                    break;
                case Protocol.InsertProjectReq://插播工程
                    InsertProjectResp insertProjectResp = new InsertProjectResp();
                    insertProjectResp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1006Do(insertProjectResp);
                    break;
                case Protocol.StopInsertProjectReq://停止播放插播工程
                    StopInsertProjectResp stopInsertProjectResp=new StopInsertProjectResp();
                    stopInsertProjectResp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1007Do(stopInsertProjectResp);
                    break;
                case Protocol.StopInsertMsgReq://停止插播信息
                    StopInsertMsgResp stopInsertMsgResp = new StopInsertMsgResp();
                    stopInsertMsgResp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1008Do(stopInsertMsgResp);
                    break;
                case Protocol.LocalCmdReq://本地命令
                    CmdResp cmdResp = new CmdResp();
                    cmdResp.XmlToObject(Doc);
                    GlobeInstances.EventDealerInstance().EventTid1009Do(cmdResp);
                    break;
            }
        }        
    }
}

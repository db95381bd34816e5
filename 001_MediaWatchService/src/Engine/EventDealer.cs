using System;
#if PLAYER
using Player.Protocol;
#else
using MediaWatchService.ClientProtocol;
#endif

#if PLAYER
namespace Player.Common
#else
namespace MediaWatchService.Engine
#endif
{
    /// <summary>
    /// Routes a received client message to the handlers subscribed for its Tid. There is one event
    /// and one trigger method for each protocol number from 1001 to 1009.
    /// </summary>
    public class EventDealer
    {
        public delegate void CommDelegate(ProtocolReceiveBase pb);

        public event CommDelegate EventTid1001;

        public event CommDelegate EventTid1002;

        public event CommDelegate EventTid1003;

        public event CommDelegate EventTid1004;

        public event CommDelegate EventTid1005;

        public event CommDelegate EventTid1006;

        public event CommDelegate EventTid1007;

        public event CommDelegate EventTid1008;

        public event CommDelegate EventTid1009;

        /// <summary>
        /// Calls each subscriber on its own, so an exception in one handler is logged and the
        /// remaining handlers still run. A null event means there are no subscribers, and nothing
        /// happens.
        /// </summary>
        private void EveMethodsDo(ProtocolReceiveBase pb, CommDelegate EveMethods)
        {
            if (EveMethods != null)
            {
                // The invocation list is a snapshot, so handlers added or removed during dispatch
                // do not affect this pass.
                Delegate[] delegates = EveMethods.GetInvocationList();
                foreach (Delegate method in delegates)
                {
                    try
                    {
                        if (method is CommDelegate)
                            (method as CommDelegate)(pb);
                    }
                    catch (Exception exp)
                    {
                        // The log line carries the pipe name and Tid so a failing handler can be
                        // traced to its message.
                        GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError,
                            "EveMethodsDo,"+pb.PipeName+","+pb.Tid.ToString()+exp.Message + exp.StackTrace);
                    }
                }
            }
        }

        public void EventTid1001Do(ProtocolReceiveBase pb)
        {
            EveMethodsDo(pb, EventTid1001);
        }

        public void EventTid1002Do(ProtocolReceiveBase pb)
        {
            EveMethodsDo(pb, EventTid1002);
        }

        public void EventTid1003Do(ProtocolReceiveBase pb)
        {
            EveMethodsDo(pb, EventTid1003);
        }

        public void EventTid1004Do(ProtocolReceiveBase pb)
        {
            EveMethodsDo(pb, EventTid1004);
        }

        public void EventTid1005Do(ProtocolReceiveBase pb)
        {
            EveMethodsDo(pb, EventTid1005);
        }

        public void EventTid1006Do(ProtocolReceiveBase pb)
        {
            EveMethodsDo(pb, EventTid1006);
        }

        public void EventTid1007Do(ProtocolReceiveBase pb)
        {
            EveMethodsDo(pb, EventTid1007);
        }

        public void EventTid1008Do(ProtocolReceiveBase pb)
        {
            EveMethodsDo(pb, EventTid1008);
        }

        public void EventTid1009Do(ProtocolReceiveBase pb)
        {
            EveMethodsDo(pb, EventTid1009);
        }
    }
}

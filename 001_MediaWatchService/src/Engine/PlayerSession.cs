/*
 * Tracks the online state of each player screen known from the hardware cache, in a synchronized
 * hashtable keyed by screen code. Heartbeats reach SetPlayerLineInfo, which marks a registered
 * screen online and stores what it plays. Every five seconds a timer marks screens offline whose
 * last heartbeat is over a minute old. The query methods filter this same table by online flag or
 * channel and hand back the shared PlayerInfo objects themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;

namespace MediaWatchService.Engine
{
    public class PlayerSession
    {
        /// <summary>
        /// State of one screen; IsOnline and LastHeartTime are read and written under a lock on the
        /// instance itself, and the other fields without one.
        /// </summary>
        public class PlayerInfo
        {
            public string ScreenCode = null;
            public long ChanelId = 0;
            public string PipeName = null;
            public string CurrentProjectName = null;
            public long ItemId = 0;
            public long PageId = 0;
            public string CurrentSecneName = null;
            public DateTime ProjectBegPlayTime;
            public DateTime SecneBegPlayTime;
            public string Msg = string.Empty;
            public bool IsOnline = false;
            public DateTime LastHeartTime = DateTime.MinValue;
        }

        private System.Timers.Timer m_Timer;

        private Hashtable m_PlayerDict = null;
        public PlayerSession()
        {
            // The synchronized wrapper guards single operations such as Add and Clear, not a whole
            // loop over Values.
            m_PlayerDict = Hashtable.Synchronized(new Hashtable());
            InitSessionPlayer();
            m_Timer = new System.Timers.Timer();
            m_Timer.Elapsed += new ElapsedEventHandler(PlayerLineTick);
            // The interval is in milliseconds, and the timer fires on a thread-pool thread, so
            // PlayerLineTick runs alongside heartbeat updates.
            m_Timer.Interval = 5000;
            m_Timer.Enabled = true;
        }

        /// <summary>
        /// 定时检查是否心跳还有{终端异堂退出}
        /// </summary>
        private void PlayerLineTick(object sender, ElapsedEventArgs e)
        {
            PlayerInfo item;
            foreach (Object o in m_PlayerDict.Values)
            {
                item = o as PlayerInfo;
                if (item == null)
                    continue;
                // Example: last heartbeat at 10:00:00, a tick at 10:01:03 marks the screen
                // offline. Screens never heard from keep MinValue and stay offline. The lock keeps a
                // heartbeat from landing between the check and the write.
                lock (item)
                {
                    if (item.LastHeartTime < DateTime.Now.AddMinutes(-1))
                    {
                        item.IsOnline = false;  //{一分钟内心跳过期,可能是终端异堂退出}
                    }
                }
            }
        }

        /// <summary>
        /// 获取终端信息
        /// </summary>
        public PlayerInfo GetPlayInfo(string ScreenCode)
        {
            // Returns the entry whether the screen is online or not; an unknown screen code yields
            // null.
            if (m_PlayerDict.ContainsKey(ScreenCode))
            {
                return m_PlayerDict[ScreenCode] as PlayerInfo;
            }
            else
                return null;
            
        }

        /// <summary>
        /// 查许单个在线的终端信息
        /// </summary>
        public PlayerInfo GetLinePlayInfo(string ScreenCode)
        {
            if (m_PlayerDict.ContainsKey(ScreenCode))
            {
                PlayerInfo Info = m_PlayerDict[ScreenCode] as PlayerInfo;
                // A registered screen that is offline yields null, just like an unknown one.
                if (Info != null && Info.IsOnline)
                {
                    return Info;
                }
            }
            return null;
        }

        /// <summary>
        /// 查许频道下在线的终端信息
        /// </summary>
        public List<PlayerInfo> GetLinePlayInfo(long ChanelId)
        {
            List<PlayerInfo> lst = new List<PlayerInfo>();
            PlayerInfo Info;
            foreach (Object o in m_PlayerDict.Values)
            {
                Info = o as PlayerInfo;
                // Matches ChanelId exactly; a screen whose ChanelId still has its default 0
                // matches a query for channel 0.
                if (Info != null && Info.IsOnline && Info.ChanelId == ChanelId)
                {
                    lst.Add(Info);
                }
            }
            return lst;
        }

        /// <summary>
        /// 查许多在线的终端信息
        /// </summary>
        public List<PlayerInfo> GetLinePlayInfos()
        {
            // Returns a new list, but its items are the live PlayerInfo objects, so later
            // heartbeats and ticks change them in place.
            List<PlayerInfo> lst = new List<PlayerInfo>();
            PlayerInfo Info;
            foreach (Object o in m_PlayerDict.Values)
            {
                Info = o as PlayerInfo;
                if (Info != null && Info.IsOnline)
                {
                    lst.Add(Info);
                }
            }
            return lst;
        }

        
        /// <summary>
        /// 查许终端信息
        /// </summary>
        public List<PlayerInfo> GetPlayInfos()
        {
            // Lists all registered screens, online or not; the list is empty only when the
            // hardware list was null or empty.
            List<PlayerInfo> lst = new List<PlayerInfo>();
            PlayerInfo Info;
            foreach (Object o in m_PlayerDict.Values)
            {
                Info = o as PlayerInfo;
                if (Info != null)
                {
                    lst.Add(Info);
                }
            }
            return lst;
        }

        /// <summary>
        /// 根据硬件配置初始化，终端集合
        /// </summary>
        public void InitSessionPlayer()
        {
            // Clearing first drops all earlier state, including online flags and heartbeat times,
            // so after a re-init every screen shows offline until its next heartbeat.
            m_PlayerDict.Clear();
            List<HardWareCache.HardScreenInfo> list = HardWareCache.Instance().ScreenCodes;
            // With no hardware list the table stays empty and every SetPlayerLineInfo call returns
            // false.
            if (list == null)
                return;
            foreach (HardWareCache.HardScreenInfo screen in list)
            {
                PlayerInfo player = new PlayerInfo();
                player.ScreenCode = screen.ScreenCode;
                // Duplicate screen codes keep the first entry.
                if (!m_PlayerDict.ContainsKey(screen.ScreenCode))
                    m_PlayerDict.Add(screen.ScreenCode, player);
            }
        }

        public bool SetPlayerLineInfo(string ScreenCode, string PipeName, string CurrentProjectName, string CurrentSecneName,
            DateTime ProjectBegPlayTime, DateTime SecneBegPlayTime, long ItemId, long PageId, string Msg)
        {
            // Only screens from the hardware list are tracked; a heartbeat from any other code
            // changes nothing and returns false.
            if (m_PlayerDict.ContainsKey(ScreenCode))
            {
                PlayerInfo Info = m_PlayerDict[ScreenCode] as PlayerInfo;
                if (Info != null)
                {
                    // Both writes happen under the lock, so the timer never sees IsOnline true
                    // paired with a stale LastHeartTime.
                    lock (Info)
                    {
                        Info.IsOnline = true;
                        Info.LastHeartTime = DateTime.Now;
                    }
                    // These fields are written outside the lock, so a reader may briefly see a mix
                    // of old and new values.
                    Info.PipeName = PipeName;
                    Info.CurrentProjectName = CurrentProjectName;
                    Info.CurrentSecneName = CurrentSecneName;
                    Info.ProjectBegPlayTime = ProjectBegPlayTime;
                    Info.SecneBegPlayTime = SecneBegPlayTime;
                    Info.ItemId = ItemId;
                    Info.PageId = PageId;
                    Info.Msg = Msg;
                    return true;
                }
            }
            return false;
        }

    }
}

using System;
using System.Collections.Generic;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// Session-wide login state, download servers, strategy and the active analysis objects.
    /// </summary>
    public class SessionData
    {
        /// <summary>
        /// 会话登入标志
        /// </summary>
        public LoginState LoginFlag = LoginState.FailConnected;
        public enum LoginState
        {
            /// <summary>
            /// 登入服务器失败
            /// </summary>
            FailConnected = 1,
            /// <summary>
            /// 正在登入状态
            /// </summary>
            Connecting = 2,
            /// <summary>
            /// 已经登入成功
            /// </summary>
            Logined = 3
        }
        /// <summary>
        /// 有效下载服务器地址
        /// </summary>
        public class DownServerUrlInfo
        {
            /// <summary>
            /// 下载服务器的地址
            /// </summary>
            public string DownUrl;
            /// <summary>
            /// 优先级
            /// </summary>
            public int Prot;
        }
        /// <summary>
        /// 策略信息
        /// </summary>
        public class StrategyInfo
        {
            /// <summary>
            /// 编号
            /// </summary>
            public long StrategyId;
            /// <summary>
            /// 开机时间
            /// </summary>
            public string StartupTime;
            /// <summary>
            /// 关机时间
            /// </summary>
            public string CloseTime;
            /// <summary>
            /// 当周时间
            /// </summary>
            public string Weeks;
            /// <summary>
            /// 更新时间
            /// </summary>
            public string UpdateTime;
        }
        /// <summary>
        /// 设置可用的下载服务器地址
        /// </summary>
        /// <param name="Urls"></param>
        public void SetDownServerUrls(List<DownServerUrlInfo> Urls)
        {
            // Clearing the cached URL forces UseFulDownUrl to choose again from the new list.
            this.m_DownUrls = Urls;
            this.m_CurrentUrl = string.Empty;
        }
        /// <summary>
        /// 获取当前策略
        /// </summary>
        public StrategyInfo CurrentStrategy = null;

        /// <summary>
        /// 可用的服务器地址
        /// </summary>
        private List<DownServerUrlInfo> m_DownUrls = null;
        /// <summary>
        /// 当前有效的地址
        /// </summary>
        private string m_CurrentUrl = string.Empty;
        /// <summary>
        /// 筛选中有限级高的地址
        /// </summary>
        public string UseFulDownUrl
        {
            get
            {
                // The chosen URL is cached until SetDownServerUrls is called. An empty result is
                // not cached, so later calls try again.
                if (!string.IsNullOrEmpty(this.m_CurrentUrl)) return this.m_CurrentUrl;
                if (this.m_DownUrls == null) return string.Empty;
                if (this.m_DownUrls.Count <= 0) return string.Empty;

                // The highest Prot wins. The strict comparison keeps the first on ties, e.g.
                // priorities 5, 9, 9 pick the first 9.
                int iMax = int.MinValue;
                foreach (DownServerUrlInfo info in this.m_DownUrls)
                {
                    if (info.Prot > iMax)
                    {
                        this.m_CurrentUrl = info.DownUrl;
                        iMax = info.Prot;
                    }
                }
                return this.m_CurrentUrl;
            }
        }

        /// <summary>
        /// 服务器会话编号
        /// </summary>
        public string SessionId = string.Empty;

        /// <summary>
        /// 频道数据分析类
        /// </summary>
        public ChannelAnalysis ChanelAna = null;


        /// <summary>
        /// 插播数据类
        /// </summary>
        public InsertProjectAnalysis InsertItemAna = null;
    }
}

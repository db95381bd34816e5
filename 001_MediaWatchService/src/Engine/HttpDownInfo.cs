using System;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// HTTP下载信息类
    /// </summary>
    class HttpDownInfo
    {
        /// <summary>
        /// 最近下载文件名
        /// </summary>
        public string FileName;

        /// <summary>
        /// 最近下载的URL
        /// </summary>
        public string UrlName;

        /// <summary>
        /// 最近下载时间
        /// </summary>
        public DateTime DownTime;
    }
}

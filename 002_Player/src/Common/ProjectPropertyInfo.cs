using System;
using System.Collections.Generic;

namespace Player.Common
{
    /// <summary>
    /// A programme as itm-{ItemId}.xml describes it. PlayTime is in seconds; both lists start
    /// empty, so an item that failed to load has no pages rather than a null list.
    /// </summary>
    public class ProjectPropertyInfo
    {
        public string Version;
        public DateTime Timestamp;
        public Int64 ItemId;
        public string ItemName;
        public Int64 PlayTime;
        public string DefaultResolution;
        public List<string> ResolutionList = new List<string>();
        public List<ScreenItem> ScreenItemList = new List<ScreenItem>();
    }
}

using System;

namespace Player.Common
{
    /// <summary>
    /// One page (scene) of a programme: its id, the page file inside itm-{ItemId}/ and how many
    /// seconds it stays on screen.
    /// </summary>
    public class ScreenItem
    {
        public Int64 Id;
        public string FileName;
        public Int64 PlayTime;
    }
}

/*
 * Groups the player's current playback state: an integer Type starting at 1, and one record each
 * for normal, insert and local projects and for a local URL. All four records are created with the
 * holder, so none starts out null.
 */
using System;

namespace Player.Common
{
    public class CurrProjectInfo
    {
        public int Type = 1;

        public NormalProjectInfo CurrNormalProjectInfo = new NormalProjectInfo();
        public InsertProjectInfo CurrInsertProjectInfo = new InsertProjectInfo();
        public LocalProjectInfo CurrLocalProjectInfo = new LocalProjectInfo();
        public LocalURLInfo CurrLocalURLInfo = new LocalURLInfo();
    }

    public class NormalProjectInfo
    {
        /// <summary>
        /// DateTime fields here have no initializer, so they read as DateTime.MinValue until
        /// assigned.
        /// </summary>
        public DateTime ProjectBegTime;
        public DateTime ScreenBegTime;
        public DateTime StepBegTime;
        public DateTime StepEndTime;
        public ProjectPropertyInfo ProjectInfo = new ProjectPropertyInfo();
        public ScreenItem CurrScreenItem = new ScreenItem();
        public ChnStepItem CurrChnStepItem = new ChnStepItem();
    }

    public class InsertProjectInfo
    {
        public DateTime ProjectBegTime;
        public DateTime ScreenBegTime;
        public ProjectPropertyInfo ProjectInfo = new ProjectPropertyInfo();
        public ScreenItem CurrScreenItem = new ScreenItem();
        /// <summary>
        /// Int16, so a play time above 32767 cannot be held.
        /// </summary>
        public Int16 PlayTime = 0;
    }

    public class LocalProjectInfo
    {
        public DateTime ProjectBegTime ;
        public DateTime ScreenBegTime;

        public ProjectPropertyInfo ProjectInfo = new ProjectPropertyInfo();
        public ScreenItem CurrScreenItem = new ScreenItem() ;
    }

    public class LocalURLInfo 
    {
        /// <summary>
        /// Empty rather than null until a URL is set.
        /// </summary>
        public string strUrl = string.Empty;
    }
}

/*
 * Groups a list of ChnStepItem entries with an order number and a begin and end time. Each
 * property reads or writes its backing field directly, with no checks, so a begin time later than
 * the end time is accepted as given. The item list starts empty, not null.
 */
using System;
using System.Collections.Generic;

namespace Player.Common
{
    public class ChnStep
    {
        /// <summary>
        /// 节目顺序
        /// </summary>
        private short m_Order;
        /// <summary>
        /// 开始日期
        /// </summary>
        private DateTime m_BeginTime;
        /// <summary>
        /// 结束日期
        /// </summary>
        private DateTime m_EndTime;
        /// <summary>
        /// 节目内容
        /// </summary>
        private List<ChnStepItem> m_ChnStepItemList = new List<ChnStepItem>();
        public short Order
        {
            get
            {
                return m_Order;
            }
            set
            {
                m_Order = value;
            }
        }
        public DateTime BeginTime
        {
            get
            {
                return m_BeginTime;
            }
            set
            {
                m_BeginTime = value;
            }
        }
        public DateTime EndTime
        {
            get
            {
                return m_EndTime;
            }
            set
            {
                m_EndTime = value;
            }
        }
        public List<ChnStepItem> ChnStepItemList
        {
            get
            {
                return m_ChnStepItemList;
            }
            // Replaces the list reference itself, so a caller still holding the old list no longer
            // sees changes made through this property, and null is accepted.
            set
            {
                m_ChnStepItemList = value;
            }
        }
    }
}

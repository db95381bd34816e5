/*
 * Pairs an item id with an order number; both properties read and write their fields with no
 * checks, and a new instance holds 0 in both.
 */
using System;

namespace Player.Common
{
    public class ChnStepItem
    {
        /// <summary>
        /// 节目编号
        /// </summary>
        private Int64 m_ItemId;
        /// <summary>
        /// 节目顺序
        /// </summary>
        private Int16 m_ItemOrder;
        public Int64 ItemId
        {
            get
            {
                return m_ItemId;
            }
            set
            {
                m_ItemId = value;
            }
        }
        public Int16 ItemOrder
        {
            get
            {
                return m_ItemOrder;
            }
            set
            {
                m_ItemOrder = value;
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Player.Common
{
    /// <summary>
    /// The schedule of one channel: the steps of chn-{ChanelId}.xml under GlobeVar.ChnRootPath,
    /// as the service writes it (/Dsis/Channel/Steps/Step/{BeginTime, EndTime, Items/Item/ItemId}),
    /// and every programme they name, keyed by its long ItemId.
    /// </summary>
    public class LoadChnItm
    {
        /// <summary>
        /// 播放时段，按开始时间排序
        /// </summary>
        private List<ChnStep> m_ChnStepList = new List<ChnStep>();
        /// <summary>
        /// 节目表 ItemId(long) -> ProjectPropertyInfo
        /// </summary>
        private Hashtable m_ProjectList = new Hashtable();

        public LoadChnItm(Int64 ChanelId)
        {
            // A missing file or node gives an empty schedule.
            string chnFile = string.Format("{0}chn-{1}.xml", GlobeVar.ChnRootPath, ChanelId);
            if (!File.Exists(chnFile))
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(chnFile);
            XmlNode stepsNode = doc.SelectSingleNode("/Dsis/Channel/Steps");
            if (stepsNode == null)
                return;
            foreach (XmlNode stepNode in stepsNode.ChildNodes)
            {
                ChnStep step = new ChnStep();
                step.BeginTime = ToolFuns.StringToTimeOwn(ToolFuns.ReadChildNodeText(stepNode, "BeginTime"));
                step.EndTime = ToolFuns.StringToTimeOwn(ToolFuns.ReadChildNodeText(stepNode, "EndTime"));
                XmlNode itemsNode = ToolFuns.FindChildNode(stepNode, "Items");
                if (itemsNode != null)
                {
                    // The items play in the order they are written.
                    foreach (XmlNode itemNode in itemsNode.ChildNodes)
                    {
                        ChnStepItem stepItem = new ChnStepItem();
                        long itemId;
                        Int64.TryParse(ToolFuns.ReadChildNodeText(itemNode, "ItemId"), out itemId);
                        stepItem.ItemId = itemId;
                        step.ChnStepItemList.Add(stepItem);
                        if (!m_ProjectList.ContainsKey(itemId))
                            LoadItm(itemId);
                    }
                }
                m_ChnStepList.Add(step);
            }
            // MainForm takes the last step as the latest one.
            m_ChnStepList.Sort(delegate(ChnStep a, ChnStep b) { return a.BeginTime.CompareTo(b.BeginTime); });
        }

        /// <summary>
        /// Reads itm-{ItemId}.xml again and puts it into ProjectList; a missing file gives an item
        /// without pages.
        /// </summary>
        public ProjectPropertyInfo LoadItm(Int64 ItemId)
        {
            ProjectPropertyInfo itm = GlobeInstances.LocalXmlDealInstance().LoadItm(ItemId);
            m_ProjectList[ItemId] = itm;
            return itm;
        }

        public List<ChnStep> ChnStepList
        {
            get
            {
                return m_ChnStepList;
            }
            set
            {
                m_ChnStepList = value;
            }
        }
        public Hashtable ProjectList
        {
            get
            {
                return m_ProjectList;
            }
            set
            {
                m_ProjectList = value;
            }
        }
    }
}

/*
 * Keeps an index file of item ids for this program folder and loads each listed item's description
 * file into a ProjectPropertyInfo. The constructor reads the index at once and fills
 * LocalProjectList, or creates an empty index file when none exists. The index document stays
 * loaded in xmlDoc, so AddLocalXmlItm and DelLocalXmlItm edit it in memory and save it back to the
 * same path. Both LoadItm overloads parse the same HtmlItem layout, filling each page's file name
 * for the current screen resolution.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using Player.Common;

namespace Player.Common
{
    public class LocalXmlDeal
    {
        /// <summary>
        /// Filled once by the constructor, one entry per index child in file order. Later add and
        /// delete calls change only the file, not this list.
        /// </summary>
        public List<ProjectPropertyInfo> LocalProjectList = null;
        //载入XML对象备用
        private XmlDocument xmlDoc = null;
        //本地XML文件路径
        private string LocalXmlName = string.Empty;
        //默认构造函数
        public LocalXmlDeal()
        {
            LocalProjectList = new List<ProjectPropertyInfo>();
            LoadXml();
        }
        //加载XML文件
        private void LoadXml()
        {
            // Uses the last folder of the startup path; for startup folder P2 this gives
            // ChnRootPath followed by "localP2.xml".
            LocalXmlName = string.Format("{0}local{1}.xml", GlobeVar.ChnRootPath, Application.StartupPath.Substring(Application.StartupPath.LastIndexOf(Path.DirectorySeparatorChar) + 1));
            xmlDoc = new XmlDocument();
            if (File.Exists(LocalXmlName))
            {
                xmlDoc.Load(LocalXmlName);
                XmlNode rootnode = ToolFuns.GetRootNode(xmlDoc);
                foreach (XmlNode item in rootnode.ChildNodes)
                {
                    long itemid;
                    // An unreadable ItemId parses as 0 and is still loaded, so every child of the
                    // root yields one list entry.
                    Int64.TryParse(ToolFuns.ReadChildNodeText(item, "ItemId"), out itemid);
                    LocalProjectList.Add(LoadItm(itemid));
                }
            }
            else
            {
                // Saving at once means the index file exists from the first run onward.
                ToolFuns.CreateRootNode(xmlDoc, "Dsis");
                xmlDoc.Save(LocalXmlName);
            }
        }
        //加载节目项
        public ProjectPropertyInfo LoadItm(Int64 ItemId)
        {
            // Never returns null: a missing file or a missing HtmlItem node gives an object
            // holding only its default values.
            ProjectPropertyInfo itm = new ProjectPropertyInfo();
            // For item id 42 this is ItemRootPath followed by "itm-42/itm-42.xml".
            string itmPath = string.Format(@"{0}itm-{1}/itm-{1}.xml", GlobeVar.ItemRootPath, ItemId);
            if (!File.Exists(itmPath))
                return itm;
            XmlDocument itmXmlDoc = new XmlDocument();
            itmXmlDoc.Load(itmPath);
            XmlNode rootnode = itmXmlDoc.SelectSingleNode("/Dsis/HtmlItem");
            if (rootnode == null)
                return itm;
            itm.Version = ToolFuns.ReadChildNodeText(rootnode, "Version");
            itm.Timestamp = ToolFuns.StringToTimeOwn(ToolFuns.ReadChildNodeText(rootnode, "Timestamp"));
            long itemid;
            // An unreadable id or play time is stored as 0.
            Int64.TryParse(ToolFuns.ReadChildNodeText(rootnode, "ItemId"), out itemid);
            itm.ItemId = itemid;
            itm.ItemName = ToolFuns.ReadChildNodeText(rootnode, "ItemName");
            Int64 playtime;
            Int64.TryParse(ToolFuns.ReadChildNodeText(rootnode, "PlayTime"), out playtime);
            itm.PlayTime = playtime;
            itm.DefaultResolution = ToolFuns.ReadChildNodeText(rootnode, "DefaultResolution");
            XmlNode resolutionsnode = ToolFuns.FindChildNode(rootnode, "SupportResolutions");
            foreach (XmlNode item in resolutionsnode.ChildNodes)
            {
                // Each child's text is one supported resolution, compared below with strings such
                // as "1920x1080".
                itm.ResolutionList.Add(item.InnerText);
            }
            XmlNode pagenode = ToolFuns.FindChildNode(rootnode, "Pages");
            foreach (XmlNode item in pagenode.ChildNodes)
            {
                ScreenItem screenitem = new ScreenItem();
                //预定义替换空间大小
                int ScreenWidth = Screen.PrimaryScreen.Bounds.Width;
                int ScreenHeight = Screen.PrimaryScreen.Bounds.Height;
                //分辨率
                string curResolution = ScreenWidth + "x" + ScreenHeight;
                // The primary screen size is used when it is listed; otherwise the item's
                // DefaultResolution is used.
                if (!itm.ResolutionList.Contains(curResolution))
                {
                    curResolution = itm.DefaultResolution;
                }
                // For a 1920x1080 screen that is supported, "pages/${RESOLUTION}/a.html" becomes
                // "pages/1920x1080/a.html".
                screenitem.FileName = ToolFuns.ReadChildNodeText(item, "FileName").Replace("${RESOLUTION}", curResolution);
                long pageid;
                Int64.TryParse(ToolFuns.ReadChildNodeText(item, "Id"), out pageid);
                screenitem.Id = pageid;
                long pageplaytime;
                Int64.TryParse(ToolFuns.ReadChildNodeText(item, "PlayTime"), out pageplaytime);
                screenitem.PlayTime = pageplaytime;
                itm.ScreenItemList.Add(screenitem);
            }
            return itm;
        }

        //加载节目项
        public ProjectPropertyInfo LoadItm(string strPath)
        {
            ProjectPropertyInfo itm = new ProjectPropertyInfo();
            string itmPath = strPath;
            if (!File.Exists(itmPath))
                return itm;
            XmlDocument itmXmlDoc = new XmlDocument();
            itmXmlDoc.Load(itmPath);
            XmlNode rootnode = itmXmlDoc.SelectSingleNode("/Dsis/HtmlItem");
            if (rootnode == null)
                return itm;
            itm.Version = ToolFuns.ReadChildNodeText(rootnode, "Version");
            itm.Timestamp = ToolFuns.StringToTimeOwn(ToolFuns.ReadChildNodeText(rootnode, "Timestamp"));
            long itemid;
            Int64.TryParse(ToolFuns.ReadChildNodeText(rootnode, "ItemId"), out itemid);
            itm.ItemId = itemid;
            itm.ItemName = ToolFuns.ReadChildNodeText(rootnode, "ItemName");
            Int64 playtime;
            Int64.TryParse(ToolFuns.ReadChildNodeText(rootnode, "PlayTime"), out playtime);
            itm.PlayTime = playtime;
            itm.DefaultResolution = ToolFuns.ReadChildNodeText(rootnode, "DefaultResolution");
            XmlNode resolutionsnode = ToolFuns.FindChildNode(rootnode, "SupportResolutions");
            foreach (XmlNode item in resolutionsnode.ChildNodes)
            {
                itm.ResolutionList.Add(item.InnerText);
            }
            XmlNode pagenode = ToolFuns.FindChildNode(rootnode, "Pages");
            foreach (XmlNode item in pagenode.ChildNodes)
            {
                ScreenItem screenitem = new ScreenItem();
                //预定义替换空间大小
                int ScreenWidth = Screen.PrimaryScreen.Bounds.Width;
                int ScreenHeight = Screen.PrimaryScreen.Bounds.Height;
                //分辨率
                string curResolution = ScreenWidth + "x" + ScreenHeight;
                if (!itm.ResolutionList.Contains(curResolution))
                {
                    curResolution = itm.DefaultResolution;
              
                }
                screenitem.FileName = ToolFuns.ReadChildNodeText(item, "FileName").Replace("${RESOLUTION}", curResolution);
                long pageid;
                Int64.TryParse(ToolFuns.ReadChildNodeText(item, "Id"), out pageid);
                screenitem.Id = pageid;
                long pageplaytime;
                Int64.TryParse(ToolFuns.ReadChildNodeText(item, "PlayTime"), out pageplaytime);
                screenitem.PlayTime = pageplaytime;
                itm.ScreenItemList.Add(screenitem);
            }
            return itm;
        }
        /// <summary>
        /// 添加本地XML文件的item节点 
        /// </summary>
        /// <param name="ItemId"></param>
        public void AddLocalXmlItm(Int64 ItemId)
        {
            XmlNode rootnode = ToolFuns.GetRootNode(xmlDoc);
            // A new Item node is appended on every call; no check for an id already listed is made
            // here.
            XmlNode itemnode = ToolFuns.AddChildNode(rootnode, "Item");
            ToolFuns.EditChildNodeValue(itemnode, "ItemId", ItemId.ToString());
            xmlDoc.Save(LocalXmlName);
        }
        /// <summary>
        /// 删除本地XML文件的item节点 
        /// </summary>
        /// <param name="ItemId"></param>
        public void DelLocalXmlItm(Int64 ItemId)
        {
            XmlNode rootnode = ToolFuns.GetRootNode(xmlDoc);
            // Only the first matching node is removed. Breaking right after RemoveChild also stops
            // the loop over the child list that was just changed.
            foreach (XmlNode item in rootnode.ChildNodes)
            {
                Int64 curItemId = 0;
                Int64.TryParse(ToolFuns.ReadChildNodeText(item, "ItemId"), out curItemId);
                if (curItemId == ItemId)
                {
                    rootnode.RemoveChild(item);
                    break;
                }
            }
            // The index is saved even when no node matched.
            xmlDoc.Save(LocalXmlName);
        }




    }
}

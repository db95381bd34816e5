/*
 * Caches machine identity and screen details in HardWare.xml in the application's startup folder.
 * Instance lazily creates one shared object whose constructor loads the file when it exists.
 * SaveCfg writes the same fields back under a Cfg root, replacing the file.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MediaWatchService.Engine
{
    public class HardWareCache
    {
        public class HardScreenInfo
        {
            public string ScreenName;
            public string ScreenCode;
            public string Resolution;
            public short ColorDepth;
        }
        private const string HARDWARE_FILENAME = "HardWare.xml";
        private static HardWareCache _HardWareCache;
        private string HardWareFileName
        {
            get
            {
                return string.Format("{0}/{1}", Application.StartupPath, HARDWARE_FILENAME);
            }
        }

        public string UUID;
        public string MachineCode;
        public List<HardScreenInfo> ScreenCodes;
        public DateTime CreateDt;

        /// <summary>
        /// The first call builds the object and so reads the file at that moment; later calls
        /// return the same object.
        /// </summary>
        public static HardWareCache Instance()
        {
            if (_HardWareCache == null)
                _HardWareCache = new HardWareCache();
            return _HardWareCache;
        }

        public HardWareCache()
        {
            // With no file every field keeps its default: null strings, null ScreenCodes and
            // CreateDt at DateTime.MinValue.
            if (!File.Exists(HardWareFileName))
                return;
            XmlDocument xmldoc = new XmlDocument();
            // A malformed file makes Load throw, and the exception leaves the constructor.
            xmldoc.Load(HardWareFileName);
            XmlNode nodeRoot = XmlFuns.GetRootNode(xmldoc);
            if (nodeRoot == null)
                return;
            MachineCode = XmlFuns.ReadChildNodeText(nodeRoot, "MachineCode");
            UUID = XmlFuns.ReadChildNodeText(nodeRoot, "UUID");
            // SaveCfg writes CreateDt with the current culture's format, so reading it back parses
            // under the same culture; a failed parse sets DateTime.MinValue.
            DateTime.TryParse(XmlFuns.ReadChildNodeText(nodeRoot, "CreateDt"), out CreateDt);
            XmlNode nodeScreens = XmlFuns.FindChildNode(nodeRoot, "ScreenCodes");
            if (nodeScreens == null)
                return;
            ScreenCodes = new List<HardScreenInfo>();
            // Each child becomes one entry regardless of its element name, while SaveCfg names
            // them ScreenCode.
            foreach (XmlNode nodeScreen in nodeScreens.ChildNodes)
            {
                HardScreenInfo info = new HardScreenInfo();
                info.ScreenName = XmlFuns.ReadChildNodeText(nodeScreen, "ScreenName");
                info.ScreenCode = XmlFuns.ReadChildNodeText(nodeScreen, "ScreenCode");
                info.Resolution = XmlFuns.ReadChildNodeText(nodeScreen, "Resolution");
                // A missing or unparsable ColorDepth becomes 0.
                Int16.TryParse(XmlFuns.ReadChildNodeText(nodeScreen, "ColorDepth"), out info.ColorDepth);
                ScreenCodes.Add(info);
            }
        }

        public void SaveCfg()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode node = XmlFuns.CreateRootNode(doc, "Cfg");
            XmlFuns.EditChildNodeValue(node, "MachineCode", MachineCode);
            XmlFuns.EditChildNodeValue(node, "UUID", UUID);
            XmlFuns.EditChildNodeValue(node, "CreateDt", CreateDt.ToString());

            XmlNode nodeScreens = XmlFuns.AddChildNode(node, "ScreenCodes");
            // A null list still writes an empty ScreenCodes element, so a later load yields an
            // empty list rather than null.
            if (ScreenCodes != null)
            {
                foreach (HardScreenInfo info in ScreenCodes)
                {
                    XmlNode nodeScreen = XmlFuns.AddChildNode(nodeScreens, "ScreenCode");
                    XmlFuns.EditChildNodeValue(nodeScreen, "ScreenName", info.ScreenName);
                    XmlFuns.EditChildNodeValue(nodeScreen, "ScreenCode", info.ScreenCode);
                    XmlFuns.EditChildNodeValue(nodeScreen, "Resolution", info.Resolution);
                    XmlFuns.EditChildNodeValue(nodeScreen, "ColorDepth", info.ColorDepth.ToString());
                }
            }
            doc.Save(HardWareFileName);
        }
    }
}

using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace Player.Common
{
    /// <summary>
    /// Settings are read once from AppConfig.xml in the startup folder. A field keeps its declared
    /// default when the file or its node is absent.
    /// </summary>
    public class AppConfig
    {

        //全局訪問
        private static AppConfig _AppConfig;
        //默認構造函數
        public AppConfig()
        {
            // Built from the last folder of the startup path, never from the file, so it is set
            // whether or not the file exists. For example, startup folder P2 gives "PlayerPipeP2",
            // so copies in different folders listen on different pipes.
            SimplePipeName = "PlayerPipe" + Application.StartupPath.Substring(Application.StartupPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            // When the file is missing nothing more is read and every other field keeps its default.
            if (File.Exists(CfgFileName))
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(CfgFileName);
                int iValue;
                long lValue;
                XmlNode TmpNode = xmldoc.SelectSingleNode("/AppConfig/ChanelId");
                if (TmpNode != null)
                {
                    // Unreadable text keeps the current value (the default 3).
                    if (Int64.TryParse(TmpNode.InnerText, out lValue)) ChanelId = lValue;
                }
                TmpNode = xmldoc.SelectSingleNode("/AppConfig/ShowSet");
                if (TmpNode != null)
                {
                    ShowSet = TmpNode.InnerText;
                }
                TmpNode = xmldoc.SelectSingleNode("/AppConfig/ADTime");
                if (TmpNode != null)
                {
                    if (int.TryParse(TmpNode.InnerText, out iValue)) ADTime = iValue;
                }
                TmpNode = xmldoc.SelectSingleNode("/AppConfig/ADTime1");
                if (TmpNode != null)
                {
                    if (int.TryParse(TmpNode.InnerText, out iValue)) ADTime1 = iValue;
                }
                TmpNode = xmldoc.SelectSingleNode("/AppConfig/MessageType");
                if (TmpNode != null)
                {
                    if (int.TryParse(TmpNode.InnerText, out iValue)) MessageType = iValue;
                }
                TmpNode = xmldoc.SelectSingleNode("/AppConfig/WebBrowserType");
                if (TmpNode != null)
                {
                    if (int.TryParse(TmpNode.InnerText, out iValue)) WebBrowserType = iValue;
                }
            }
        }
        //管道名稱
        private const string PIPE_MODALNAME = @"\\.\pipe\{0}\";
        /// <summary>
        /// 管道名稱
        /// </summary>
        public string PipeName
        {
            get
            {
                // For example, "PlayerPipeP2" becomes \\.\pipe\PlayerPipeP2\ with the trailing
                // backslash.
                return string.Format(PIPE_MODALNAME, SimplePipeName);
            }
        }
        /// <summary>
        /// 管道名稱
        /// </summary>
        public string WachPipeName = string.Format(@"\\.\pipe\{0}\", "ValsatoPipeServer7758521");
        /// <summary>
        /// 管道名稱
        /// </summary>
        public string SimplePipeName = string.Empty;
        /// <summary>
        /// 分频道ID
        /// </summary>
        public Int64 ChanelId = 3;
        /// <summary>
        /// 虚拟系统设置
        /// </summary>
        public string ShowSet = string.Empty;
        /// <summary>
        /// 广告窗口显示动画
        /// </summary>
        public int MessageType = 1;
        /// <summary>
        /// 浏览器类型 1：IE  2：GECKO
        /// </summary>
        public int WebBrowserType = 1;
        /// <summary>
        /// 客户端广告显示时长
        /// </summary>
        public int ADTime = 10;
        /// <summary>
        /// 频道广告显示时长
        /// </summary>
        public int ADTime1 = 10;
        /// <summary>
        /// 获取全局数据实例函数
        /// </summary>
        /// <returns></returns>
        public static AppConfig Instace()
        {
            // Created on the first call and shared afterwards; later edits to the file are not
            // reread.
            if (_AppConfig == null)
                _AppConfig = new AppConfig();
            return _AppConfig;
        }
        //配置文件名称
        public string CfgFileName
        {
            get { return Application.StartupPath + @"\AppConfig.xml"; }
        }
        //将一个子节点值写入父节点
        public void EditChildNodeValue(XmlNode Parent, string ChildName, string Value)
        {
            // Only the first matching child is updated, and a missing one is appended at the end.
            // A null parent changes nothing.
            if (Parent != null)
            {
                XmlNode ChildNode = Parent.SelectSingleNode(ChildName);
                if (ChildNode != null)
                {
                    ChildNode.InnerText = Value;
                }
                else
                {
                    XmlElement ele = Parent.OwnerDocument.CreateElement(ChildName);
                    ele.InnerText = Value;
                    Parent.AppendChild(ele);
                }
            }
        }
        /// <summary>
        /// 保存配置文件
        /// </summary>
        public void SaveCfg()
        {
            // Starts from the existing file so nodes this class does not know survive the save.
            // The root AppConfig is created only when no file was loaded.
            XmlDocument doc = new XmlDocument();
            if (File.Exists(CfgFileName))
                doc.Load(CfgFileName);
            if (doc.DocumentElement == null)
                doc.AppendChild(doc.CreateElement("AppConfig"));
            XmlNode root = doc.DocumentElement;

            // PipeName is written here but the constructor never reads it back, because it
            // recomputes the name from the startup folder.
            EditChildNodeValue(root, "PipeName", this.SimplePipeName);
            EditChildNodeValue(root, "ChanelId", this.ChanelId.ToString());
            EditChildNodeValue(root, "ShowSet", this.ShowSet);
            EditChildNodeValue(root, "ADTime", this.ADTime.ToString());
            EditChildNodeValue(root, "ADTime1", this.ADTime1.ToString());
            EditChildNodeValue(root, "MessageType", this.MessageType.ToString());
            EditChildNodeValue(root, "WebBrowserType", this.WebBrowserType.ToString());
            doc.Save(CfgFileName);
        }

    }
}

/*
 * Holds the service's settings (pipe name, version, terminal name and server address) in one
 * shared instance that is created lazily. The constructor lays the contents of AppConfig.xml,
 * beside the executable, over the built-in defaults. SaveCfg writes the four values back into that
 * same file.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace MediaWatchService.Engine
{
    public class AppConfig
    {
        //全局訪問
        private static AppConfig _AppConfig;
        //默認構造函數
        public AppConfig()
        {
            // Field initializers run before this body, so each value found in the file replaces
            // its default and each missing node leaves the default in place. With no file, all
            // four defaults stand.
            if (File.Exists(CfgFileName))
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(CfgFileName);
                XmlNode TmpNode = xmldoc.SelectSingleNode("/AppConfig/PipeName");
                if (TmpNode != null)
                {
                    PipeName = TmpNode.InnerText;
                }
                TmpNode = xmldoc.SelectSingleNode("/AppConfig/AppVersion");
                if (TmpNode != null)
                {
                    AppVersion = TmpNode.InnerText;
                }
                TmpNode = xmldoc.SelectSingleNode("/AppConfig/TerminalName");
                if (TmpNode != null)
                {
                    TerminalName = TmpNode.InnerText;
                }
                TmpNode = xmldoc.SelectSingleNode("/AppConfig/ServerUrl");
                if (TmpNode != null)
                {
                    ServerUrl = TmpNode.InnerText;
                }
            }
        }
        /// <summary>
        /// 服务管道名稱 (the players send to this fixed name)
        /// </summary>
        public string PipeName = string.Format(@"\\.\pipe\{0}\", "ValsatoPipeServer7758521");
        /// <summary>
        /// 客户端版本号
        /// </summary>
        public string AppVersion = "1.0.0";
        /// <summary>
        /// 终端名称, given by the server at login
        /// </summary>
        public string TerminalName = string.Empty;
        /// <summary>
        /// 服务器地址, where every request XML is posted
        /// </summary>
        public string ServerUrl = "http://127.0.0.1:8090/";
        /// <summary>
        /// 获取全局数据实例函数
        /// </summary>
        public static AppConfig Instance()
        {
            // Created on the first call, and the file is read only then, so later changes to the
            // file are not seen by the running instance.
            if (_AppConfig == null)
                _AppConfig = new AppConfig();
            return _AppConfig;
        }
        //配置文件名称
        public string CfgFileName
        {
            // Resolves to the executable's folder; for example, a startup path of /opt/mws gives
            // /opt/mws/AppConfig.xml.
            get { return Application.StartupPath + "/AppConfig.xml"; }
        }
        /// <summary>
        /// 保存配置文件
        /// </summary>
        public void SaveCfg()
        {
            // Starts from the existing file so nodes this class does not know survive the save.
            XmlDocument doc = new XmlDocument();
            if (File.Exists(CfgFileName))
                doc.Load(CfgFileName);
            // A missing file leaves the document with no root element, so an AppConfig root is
            // created to hold the nodes written below.
            if (doc.DocumentElement == null)
                doc.AppendChild(doc.CreateElement("AppConfig"));
            XmlNode root = doc.DocumentElement;

            XmlFuns.EditChildNodeValue(root, "PipeName", this.PipeName);
            XmlFuns.EditChildNodeValue(root, "AppVersion", this.AppVersion);
            XmlFuns.EditChildNodeValue(root, "TerminalName", this.TerminalName);
            XmlFuns.EditChildNodeValue(root, "ServerUrl", this.ServerUrl);
            doc.Save(CfgFileName);
        }
    }
}

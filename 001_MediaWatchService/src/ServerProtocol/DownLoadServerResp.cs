/*
 * Reads a download-server reply into a list of priority and URL pairs, one for each child of
 * Body/Servers, kept in document order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MediaWatchService.Engine;
namespace MediaWatchService.ServerProtocol
{
    public class DownLoadServerResp : ProtocolRespBase
    {
        /// <summary>
        /// Created with the object and never cleared, so each XmlToObject call appends to it.
        /// </summary>
        public List<DownloadInfo> DownloadInfoList = new List<DownloadInfo>();

        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);

            XmlNode rootNode = XmlFuns.GetRootNode(doc);
            XmlNode Body = XmlFuns.FindChildNode(rootNode, "Body");
            if (Body != null)
            {
                XmlNode Servers = XmlFuns.FindChildNode(Body, "Servers");
                if (Servers != null)
                {
                    // Every child node counts as a server entry, whatever its name.
                    foreach (XmlNode ServerOne in Servers.ChildNodes)
                    {
                        DownloadInfo DownloadOne = new DownloadInfo();
                        // Int16.Parse throws when Priority is missing or is not a number from
                        // -32768 to 32767, and the entries already added stay in the list.
                        DownloadOne.Priority = Int16.Parse(XmlFuns.ReadChildNodeText(ServerOne, "Priority"));
                        DownloadOne.Url = XmlFuns.ReadChildNodeText(ServerOne, "Url");
                        DownloadInfoList.Add(DownloadOne);
                    }
                }
            }
        }

    }//end of class

    public class DownloadInfo
    {
        private short m_Priority;
        public short Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        private string m_Url;
        public string Url
        {
            get { return m_Url; }
            set { m_Url = value; }
        }
    }//end of class

}//end of name space

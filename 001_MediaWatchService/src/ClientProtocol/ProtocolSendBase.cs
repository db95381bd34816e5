/*
 * Base for outgoing client messages; it holds the header values and turns them into an XML
 * document whose root carries a Head element. Derived requests set Tid in their constructors and
 * override ObjectToXml, calling this version first and then adding their own elements to the
 * returned document.
 */
using System;
using System.Xml;
using MediaWatchService.Engine;
namespace MediaWatchService.ClientProtocol
{
    public class ProtocolSendBase
    {
        private int m_Tid;
        public int Tid
        {
            get { return m_Tid; }
            set { m_Tid = value; }
        }
        private int m_SendPerson;
        public int SendPerson
        {
            get { return m_SendPerson; }
            set { m_SendPerson = value; }
        }
        private DateTime m_SendTime;
        public DateTime SendTime
        {
            get { return m_SendTime; }
            set { m_SendTime = value; }
        }

        private string m_PipeName;
        public string PipeName
        {
            get { return m_PipeName; }
            set { m_PipeName = value; }
        }


        private string m_ScreenCode;
        public string ScreenCode
        {
            get { return m_ScreenCode; }
            set { m_ScreenCode = value; }
        }

        //需要发送的时候，使用Assian赋值，接收的时候使用序列化{无需赋值}
        public ProtocolSendBase()
        {
            // Defaults for every outgoing message; SendTime is fixed when the object is built, not
            // when ObjectToXml runs, so a request kept for later goes out with its creation time.
            m_SendPerson = 2;
            m_SendTime = DateTime.Now;
            // PipeName is read once here from the AppConfig singleton, so a later change in the
            // configuration only reaches objects built after it.
            m_PipeName = AppConfig.Instance().PipeName;
        }
        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        public virtual XmlDocument ObjectToXml()
        {
            XmlDocument doc = new XmlDocument();

            // Root element is always "SoltaNex" with Head as its first child; subclasses find the
            // root and add Body after it.
            XmlNode rootNode = XmlFuns.CreateRootNode(doc, "SoltaNex");
            XmlNode head = XmlFuns.AddChildNode(rootNode, @"Head");
            XmlFuns.EditChildNodeValue(head, "Tid", m_Tid);
            XmlFuns.EditChildNodeValue(head, "SendPerson", m_SendPerson);
            XmlFuns.EditChildNodeValue(head, "SendTime", CommonTools.TimeToStringOwn(m_SendTime));
            XmlFuns.EditChildNodeValue(head, "PipeName", m_PipeName);
            XmlFuns.EditChildNodeValue(head, "ScreenCode", m_ScreenCode);
            
            return doc;
        }
    }
}

/*
 * Reads a pending-instructions reply into two lists. Expired commands give sequence numbers, taken
 * from the text of each child of Body/ExpiredCommands. Valid commands give sequence number and
 * order pairs, taken from each child of Body/ValidCommands. Either section may be absent, which
 * leaves its list empty.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using MediaWatchService.Engine;

namespace MediaWatchService.ServerProtocol
{
    public class TodoInstructionsResp : ProtocolRespBase
    {

        /// <summary>
        /// Both lists are created with the object and never cleared here, so parsing twice into one
        /// instance appends.
        /// </summary>
        public List<long> SeqNoList = new List<long>();

        public List<CommandInfo> CommandInfoList = new List<CommandInfo>();

        public override void XmlToObject(XmlDocument doc)
        {
            base.XmlToObject(doc);

            XmlNode rootNode = XmlFuns.GetRootNode(doc);
            XmlNode Body = XmlFuns.FindChildNode(rootNode, "Body");
            if (Body != null)
            {
                // 过期指令
                XmlNode ExpiredCommands = XmlFuns.FindChildNode(Body, "ExpiredCommands");
                if (ExpiredCommands != null)
                {
                    foreach (XmlNode nodeOne in ExpiredCommands.ChildNodes)
                    {
                        // long.Parse throws on a child whose text is empty or not a number, which
                        // ends the parse with the earlier numbers kept.
                        SeqNoList.Add(long.Parse(nodeOne.InnerText));
                    }
                }

                //执行指令
                XmlNode ValidCommands = XmlFuns.FindChildNode(Body, "ValidCommands");
                if (ValidCommands != null)
                {
                    foreach (XmlNode nodeOne in ValidCommands.ChildNodes)
                    {
                        CommandInfo Command = new CommandInfo();
                        Command.SeqNo = Int64.Parse(XmlFuns.ReadChildNodeText(nodeOne, "SeqNo"));
                        // Order must fit in a 16-bit signed value; for example, 40000 makes
                        // Int16.Parse throw OverflowException.
                        Command.Order = Int16.Parse(XmlFuns.ReadChildNodeText(nodeOne, "Order"));
                        CommandInfoList.Add(Command);
                    }
                }
            }
        }

    }//end of class

    public class CommandInfo
    {
        private long m_SeqNo;
        public long SeqNo
        {
            get { return m_SeqNo; }
            set { m_SeqNo = value; }
        }

        private short m_Order;
        public short Order
        {
            get { return m_Order; }
            set { m_Order = value; }
        }
    }//end of class

}//end of name space

/*
 * Keeps the player's global shortcut table and binds it to Windows hotkeys. The constructor first
 * fills a default list of twelve commands from the constants at the bottom and copies it into the
 * editable list. It then overlays that copy with cmd/combokey/key/keyvalue records read from
 * HotKeySet.xml beside the executable, or creates that file from the defaults when it is absent.
 * SaveHotKey writes the editable list back to the same file. RHotKey registers each entry with a
 * numeric key under a window handle, using the command number as the hotkey id, and UHotKey
 * releases ids 1 to 12 for that handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.IO;
namespace Player.Common
{
    public class HotKeySet
    {

        #region 获取dll中按键的权限
        /// <summary>
        /// HotkeyModifiers
        /// </summary>
        [Flags()]
        public enum KeyModifiers
        {
            None = 0,
            /// <summary>
            /// The values are separate bits, so RHotKey ORs them for combinations: Ctrl+Alt+Shift
            /// gives 1|2|4 = 7. They are the modifier bits that the user32 RegisterHotKey call
            /// expects.
            /// </summary>
            Alt = 1,
            Ctrl = 2,
            Shift = 4,
            WindowsKey = 8
        }

        /// <summary>
        /// 系统热键
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        /// <param name="id">Id</param>
        /// <param name="fsModifiers">组合键如alt ctrl</param>
        /// <param name="vk">按键</param>
        /// <returns>bool</returns>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(
        IntPtr hWnd, int id, KeyModifiers fsModifiers, Keys vk);

        /// <summary>
        /// 取消系统热键
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        /// <param name="id">id</param>
        /// <returns>bool</returns>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(
            IntPtr hWnd, int id);
        /// <summary>
        /// Working copy that LoadXml overlays, SaveHotKey persists and RHotKey registers.
        /// </summary>
        public List<HotKey> HotKeyList = null;
        /// <summary>
        /// Built-in defaults; after Init nothing in this class changes them, so they stay available
        /// as the factory settings.
        /// </summary>
        public List<HotKey> HotKeyDefultList = null;
        /// <summary>
        /// Used only by LoadXml; SaveHotKey reloads the file into its own document.
        /// </summary>
        private XmlDocument xmlDoc = null;
        /// <summary>
        /// Set in LoadXml and reused by SaveHotKey, so SaveHotKey writes to the path chosen at
        /// construction.
        /// </summary>
        private string LocalXmlName = string.Empty;
        public HotKeySet()
        {
            HotKeyList = new List<HotKey>();
            HotKeyDefultList = new List<HotKey>();

            // Init must run first because LoadXml only updates entries already in HotKeyList whose
            // cmd matches; file records with any other cmd are ignored.
            Init();
            LoadXml();
        }
        private void Init()
        {
            // strDescribe is set only here and is never read from or written to the XML, so
            // descriptions always come from code.
            HotKey hotkey1 = new HotKey();
            hotkey1.strCmd = strCmd1;
            hotkey1.strCombokey = strCombokey1;
            hotkey1.strKey = strKey1;
            hotkey1.strDescribe = "打开节目";
            hotkey1.strKeyValue = strKeyValue1;
            HotKeyDefultList.Add(hotkey1);

            HotKey hotkey2 = new HotKey();
            hotkey2.strCmd = strCmd2;
            hotkey2.strCombokey = strCombokey2;
            hotkey2.strKey = strKey2;
            hotkey2.strDescribe = "打开URL";
            hotkey2.strKeyValue = strKeyValue2;
            HotKeyDefultList.Add(hotkey2);

            HotKey hotkey3 = new HotKey();
            hotkey3.strCmd = strCmd3;
            hotkey3.strCombokey = strCombokey3;
            hotkey3.strKey = strKey3;
            hotkey3.strDescribe = "导入节目";
            hotkey3.strKeyValue = strKeyValue3;
            HotKeyDefultList.Add(hotkey3);

            HotKey hotkey4 = new HotKey();
            hotkey4.strCmd = strCmd4;
            hotkey4.strCombokey = strCombokey4;
            hotkey4.strKey = strKey4;
            hotkey4.strDescribe = "退出";
            hotkey4.strKeyValue = strKeyValue4;
            HotKeyDefultList.Add(hotkey4);

            HotKey hotkey5 = new HotKey();
            hotkey5.strCmd = strCmd5;
            hotkey5.strCombokey = strCombokey5;
            hotkey5.strKey = strKey5;
            hotkey5.strDescribe = "全屏";
            hotkey5.strKeyValue = strKeyValue5;
            HotKeyDefultList.Add(hotkey5);

            HotKey hotkey6 = new HotKey();
            hotkey6.strCmd = strCmd6;
            hotkey6.strCombokey = strCombokey6;
            hotkey6.strKey = strKey6;
            hotkey6.strDescribe = "取消全屏";
            hotkey6.strKeyValue = strKeyValue6;
            HotKeyDefultList.Add(hotkey6);

            HotKey hotkey7 = new HotKey();
            hotkey7.strCmd = strCmd7;
            hotkey7.strCombokey = strCombokey7;
            hotkey7.strKey = strKey7;
            hotkey7.strDescribe = "窗口置顶";
            hotkey7.strKeyValue = strKeyValue7;
            HotKeyDefultList.Add(hotkey7);

            HotKey hotkey8 = new HotKey();
            hotkey8.strCmd = strCmd8;
            hotkey8.strCombokey = strCombokey8;
            hotkey8.strKey = strKey8;
            hotkey8.strDescribe = "快捷键";
            hotkey8.strKeyValue = strKeyValue8;
            HotKeyDefultList.Add(hotkey8);

            HotKey hotkey9 = new HotKey();
            hotkey9.strCmd = strCmd9;
            hotkey9.strCombokey = strCombokey9;
            hotkey9.strKey = strKey9;
            hotkey9.strDescribe = "截图";
            hotkey9.strKeyValue = strKeyValue9;
            HotKeyDefultList.Add(hotkey9);

            HotKey hotkey10 = new HotKey();
            hotkey10.strCmd = strCmd10;
            hotkey10.strCombokey = strCombokey10;
            hotkey10.strKey = strKey10;
            hotkey10.strDescribe = "播放设置";
            hotkey10.strKeyValue = strKeyValue10;
            HotKeyDefultList.Add(hotkey10);

            HotKey hotkey11 = new HotKey();
            hotkey11.strCmd = strCmd11;
            hotkey11.strCombokey = strCombokey11;
            hotkey11.strKey = strKey11;
            hotkey11.strDescribe = "停止本地节目";
            hotkey11.strKeyValue = strKeyValue11;
            HotKeyDefultList.Add(hotkey11);

            HotKey hotkey12 = new HotKey();
            hotkey12.strCmd = strCmd12;
            hotkey12.strCombokey = strCombokey12;
            hotkey12.strKey = strKey12;
            hotkey12.strDescribe = "监控置顶";
            hotkey12.strKeyValue = strKeyValue12;
            HotKeyDefultList.Add(hotkey12);
            // Each default is copied into a new HotKey because HotKey is a class; adding the same
            // objects would let edits to HotKeyList change the defaults too.
            foreach (var item in HotKeyDefultList)
            {
                HotKey newhotkey = new HotKey();
                newhotkey.strCmd = item.strCmd;
                newhotkey.strCombokey = item.strCombokey;
                newhotkey.strKey = item.strKey;
                newhotkey.strDescribe = item.strDescribe;
                newhotkey.strKeyValue = item.strKeyValue;
                HotKeyList.Add(newhotkey);
            }

        }
        private void LoadXml()
        {
            // Built from Application.StartupPath, so the file sits beside the executable
            // regardless of the current directory.
            LocalXmlName = string.Format("{0}/HotKeySet.xml", Application.StartupPath);
            xmlDoc = new XmlDocument();
            if (File.Exists(LocalXmlName))
            {
                xmlDoc.Load(LocalXmlName);
                XmlNode root = ToolFuns.GetRootNode(xmlDoc);
                // Every child of the root is treated as one shortcut record.
                foreach (XmlNode item in root.ChildNodes)
                {
                    string strCmd = ToolFuns.ReadChildNodeText(item, "cmd");
                    string strCombokey = ToolFuns.ReadChildNodeText(item, "combokey");
                    string strKey = ToolFuns.ReadChildNodeText(item, "key");
                    string strKeyValue = ToolFuns.ReadChildNodeText(item, "keyvalue");
                    // Records are matched by cmd text, e.g. a record with cmd "5" updates the F2
                    // entry. Whatever ReadChildNodeText returns replaces the field when it
                    // differs, so a saved empty key overrides a default binding.
                    foreach (HotKey hotkey in HotKeyList)
                    {
                        if (hotkey.strCmd == strCmd)
                        {
                            if (hotkey.strCombokey != strCombokey)
                                hotkey.strCombokey = strCombokey;
                            if (hotkey.strKey != strKey)
                                hotkey.strKey = strKey;
                            if (hotkey.strKeyValue != strKeyValue)
                                hotkey.strKeyValue = strKeyValue;
                        }

                    }
                }
            }
            else
            {
                // First run: the current list, still equal to the defaults, is written out, so
                // later loads find a record for every command.
                XmlNode root = ToolFuns.CreateRootNode(xmlDoc, "Dsis");
                foreach (HotKey item in HotKeyList)
                {
                    XmlNode childnode = ToolFuns.AddChildNode(root, "HotKey");
                    ToolFuns.EditChildNodeValue(childnode, "cmd", item.strCmd);
                    ToolFuns.EditChildNodeValue(childnode, "combokey", item.strCombokey);
                    ToolFuns.EditChildNodeValue(childnode, "key", item.strKey);
                    ToolFuns.EditChildNodeValue(childnode, "keyvalue", item.strKeyValue);
                }
                xmlDoc.Save(LocalXmlName);
            }
        }
        /// <summary>
        /// Rewrites the nodes whose cmd matches; a command with no node in the file gets a new
        /// HotKey node first, so its change is kept.
        /// </summary>
        public void SaveHotKey()
        {
            // A fresh document is used, so nodes the user added by hand are preserved rather than
            // rebuilt from xmlDoc.
            XmlDocument doc = new XmlDocument();
            // If the file was deleted after startup, this starts from an empty Dsis root, and
            // every shortcut gets a new node below.
            if (File.Exists(LocalXmlName))
                doc.Load(LocalXmlName);
            if (doc.DocumentElement == null)
                doc.AppendChild(doc.CreateElement("Dsis"));
            XmlNode root = doc.DocumentElement;

            foreach (HotKey item in HotKeyList)
            {
                // The XPath selects any root child that has a cmd child with this text, e.g.
                // "*[cmd='10']". If none exists, a HotKey node holding only cmd is added so the
                // loop below finds it and fills in the remaining fields.
                if (root.SelectSingleNode(string.Format("*[cmd='{0}']", item.strCmd)) == null)
                    ToolFuns.AddChildNodeValue(ToolFuns.AddChildNode(root, "HotKey"), "cmd", item.strCmd);
                // Every child is scanned, so when two nodes share the same cmd, both are rewritten
                // with the same values.
                foreach (XmlNode childnode in root.ChildNodes)
                {
                    if (item.strCmd == ToolFuns.ReadChildNodeText(childnode, "cmd"))
                    {
                        ToolFuns.EditChildNodeValue(childnode, "cmd", item.strCmd);
                        ToolFuns.EditChildNodeValue(childnode, "combokey", item.strCombokey);
                        ToolFuns.EditChildNodeValue(childnode, "key", item.strKey);
                        ToolFuns.EditChildNodeValue(childnode, "keyvalue", item.strKeyValue);
                    }
                }
            }
            // Overwrites the whole file with the merged document.
            doc.Save(LocalXmlName);
        }
        /// <summary>
        /// Must be given the handle of the window that will receive the hotkey messages; UHotKey
        /// needs the same handle.
        /// </summary>
        public void RHotKey(IntPtr Handle)
        {
            foreach (HotKey item in HotKeyList)
            {
                // Entries with an empty or non-numeric key are skipped. With the default
                // constants, only commands 5, 6 and 10 (keys 113, 27 and 112) reach
                // RegisterHotKey.
                if (string.IsNullOrEmpty(item.strKey))
                    continue;
                int intKey;
                if (!int.TryParse(item.strKey, out intKey))
                    continue;
                // An empty combokey means the bare key is registered with no modifier.
                if (string.IsNullOrEmpty(item.strCombokey))
                {
                    // The hotkey id is the command number, e.g. cmd "10" gives id 10, which
                    // UHotKey later frees and which identifies the command in the hotkey message.
                    RegisterHotKey(Handle, Convert.ToInt32(item.strCmd), KeyModifiers.None, (Keys)intKey);
                }
                else
                {
                    // The combo text must exactly match one of these seven spellings. Any other
                    // string, such as "Alt+Ctrl", matches no branch and registers nothing for that
                    // entry.
                    if (item.strCombokey == "Alt")
                    {
                        RegisterHotKey(Handle, Convert.ToInt32(item.strCmd), KeyModifiers.Alt, (Keys)intKey);
                    }

                    else if (item.strCombokey == "Ctrl")
                    {
                        RegisterHotKey(Handle, Convert.ToInt32(item.strCmd), KeyModifiers.Ctrl, (Keys)intKey);
                    }

                    else if (item.strCombokey == "Shift")
                    {
                        RegisterHotKey(Handle, Convert.ToInt32(item.strCmd), KeyModifiers.Shift, (Keys)intKey);
                    }

                    else if (item.strCombokey == "Ctrl+Alt")
                    {
                        // "Ctrl+Alt" becomes Alt|Ctrl = 3; the order of the flags does not matter.
                        RegisterHotKey(Handle, Convert.ToInt32(item.strCmd), KeyModifiers.Alt | KeyModifiers.Ctrl, (Keys)intKey);
                    }

                    else if (item.strCombokey == "Ctrl+Shift")
                    {
                        RegisterHotKey(Handle, Convert.ToInt32(item.strCmd), KeyModifiers.Ctrl | KeyModifiers.Shift, (Keys)intKey);
                    }

                    else if (item.strCombokey == "Alt+Shift")
                    {
                        RegisterHotKey(Handle, Convert.ToInt32(item.strCmd), KeyModifiers.Alt | KeyModifiers.Shift, (Keys)intKey);
                    }

                    else if (item.strCombokey == "Ctrl+Alt+Shift")
                    {
                        RegisterHotKey(Handle, Convert.ToInt32(item.strCmd), KeyModifiers.Alt | KeyModifiers.Ctrl | KeyModifiers.Shift, (Keys)intKey);
                    }
                }
            }
        }
        /// <summary>
        /// Frees ids 1 to 12, the twelve command numbers, whether or not RHotKey registered each
        /// one.
        /// </summary>
        public void UHotKey(IntPtr Handle)
        {
            HotKeySet.UnregisterHotKey(Handle, 1);
            HotKeySet.UnregisterHotKey(Handle, 2);
            HotKeySet.UnregisterHotKey(Handle, 3);
            HotKeySet.UnregisterHotKey(Handle, 4);
            HotKeySet.UnregisterHotKey(Handle, 5);
            HotKeySet.UnregisterHotKey(Handle, 6);
            HotKeySet.UnregisterHotKey(Handle, 7);
            HotKeySet.UnregisterHotKey(Handle, 8);
            HotKeySet.UnregisterHotKey(Handle, 9);
            HotKeySet.UnregisterHotKey(Handle, 10);
            HotKeySet.UnregisterHotKey(Handle, 11);
            HotKeySet.UnregisterHotKey(Handle, 12);
        }
        #endregion 获取dll中按键的权限
        #region CMD KEY
        /// <summary>
        /// Each command has four constants: cmd text, also used as the hotkey id; modifier text;
        /// the key as the decimal value of the Keys enum; and its display name. Empty strings mean
        /// no default binding.
        /// </summary>
        public const string strCmd1 = "1";
        public const string strCombokey1 = "";
        public const string strKey1 = "";
        public const string strKeyValue1 = "";

        //Cmd: 2
        public const string strCmd2 = "2";
        public const string strCombokey2 = "";
        public const string strKey2 = "";
        public const string strKeyValue2 = "";

        //Cmd: 3
        public const string strCmd3 = "3";
        public const string strCombokey3 = "";
        public const string strKey3 = "";
        public const string strKeyValue3 = "";

        //Cmd: 4
        public const string strCmd4 = "4";
        public const string strCombokey4 = "";
        public const string strKey4 = "";
        public const string strKeyValue4 = "";

        //Cmd: 5
        public const string strCmd5 = "5";
        public const string strCombokey5 = "";
        /// <summary>
        /// "113" parses to (Keys)113, which is Keys.F2, matching the display name below.
        /// </summary>
        public const string strKey5 = "113";
        public const string strKeyValue5 = "F2";

        //Cmd: 6
        public const string strCmd6 = "6";
        public const string strCombokey6 = "";
        /// <summary>
        /// Keys value 27 is Keys.Escape.
        /// </summary>
        public const string strKey6 = "27";
        public const string strKeyValue6 = "Escape";

        //Cmd: 7
        public const string strCmd7 = "7";
        public const string strCombokey7 = "";
        public const string strKey7 = "";
        public const string strKeyValue7 = "";

        //Cmd: 8
        public const string strCmd8 = "8";
        public const string strCombokey8 = "";
        public const string strKey8 = "";
        public const string strKeyValue8 = "";

        //Cmd: 9
        public const string strCmd9 = "9";
        public const string strCombokey9 = "";
        public const string strKey9 = "";
        public const string strKeyValue9 = "";

        //Cmd: 10
        public const string strCmd10 = "10";
        public const string strCombokey10 = "";
        /// <summary>
        /// Keys value 112 is Keys.F1.
        /// </summary>
        public const string strKey10 = "112";
        public const string strKeyValue10 = "F1";


        //Cmd: 11
        public const string strCmd11 = "11";
        public const string strCombokey11 = "";
        public const string strKey11 = "";
        public const string strKeyValue11 = "";

        //Cmd: 12
        public const string strCmd12 = "12";
        public const string strCombokey12 = "";
        public const string strKey12 = "";
        public const string strKeyValue12 = "";
        #endregion CMD KEY
    }
    /// <summary>
    /// Holds one shortcut as plain strings. Each field starts empty, and RHotKey skips an entry
    /// whose key stays empty.
    /// </summary>
    public class HotKey
    {
        public HotKey()
        {

        }
        public string strCmd = string.Empty;
        public string strCombokey = string.Empty;
        /// <summary>
        /// Decimal text of a Keys value, e.g. "113", which RHotKey parses and casts.
        /// </summary>
        public string strKey = string.Empty;
        public string strDescribe = string.Empty;
        /// <summary>
        /// Display text such as "F2"; it is stored and loaded but never used for registration.
        /// </summary>
        public string strKeyValue = string.Empty;
    }
}

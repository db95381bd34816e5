using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using MediaWatchService.AppTray;
using MediaWatchService.Engine;
using MediaWatchService.ServerProtocol;

namespace MediaWatchService
{
    /// <summary>
    /// 主窗口: shows the messages MessageInfoClass sends (one list per message type), starts the
    /// login and the server heartbeat, clears old items from time to time, and sits in the tray.
    /// </summary>
    public class FrmMain : Form
    {
        /// <summary>
        /// 清理节目的间隔 (1 hour)
        /// </summary>
        private const int CLEAR_INTERVAL = 3600000;
        private const int MAX_LINES = 500;

        private ListBox[] m_Lists = new ListBox[5];
        private TrayIcon m_TrayIcon;
        private System.Windows.Forms.Timer m_ClearTimer = new System.Windows.Forms.Timer();
        private bool m_Exit = false;

        public FrmMain()
        {
            Text = "MediaWatchService";
            Width = 720;
            Height = 420;
            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            string[] names = { "", "流程信息", "播放器", "下载进度", "播放器指令" };
            for (int i = 1; i < names.Length; i++)
            {
                TabPage page = new TabPage(names[i]);
                m_Lists[i] = new ListBox();
                m_Lists[i].Dock = DockStyle.Fill;
                m_Lists[i].HorizontalScrollbar = true;
                page.Controls.Add(m_Lists[i]);
                tabs.TabPages.Add(page);
            }
            Controls.Add(tabs);
            m_TrayIcon = new TrayIcon(Text, delegate { ShowMain(); }, delegate { Hide(); }, delegate { m_Exit = true; Close(); });
            m_ClearTimer.Interval = CLEAR_INTERVAL;
            m_ClearTimer.Tick += delegate { StartClear(); };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Until the handle is stored here, PostSelfMessage drops every message.
            MessageInfoClass.MainHandle = Handle;
            // The first login runs at once; afterwards the heartbeat logs in again after a failure.
            Thread loginThread = new Thread(LoginDealer.LoginDelaerFun);
            loginThread.IsBackground = true;
            loginThread.Start();
            GlobeInstances.HeartDealerInstance().HeartEnabled = true;
            m_ClearTimer.Start();
        }

        /// <summary>
        /// Runs ClearItem on the thread pool when logged in and the last run has finished.
        /// </summary>
        private void StartClear()
        {
            if (GlobeInstances.SessionDataInstance().LoginFlag == SessionData.LoginState.Logined
                && ClearItem.Instance().isClearFinish)
                ThreadPool.QueueUserWorkItem(ClearItem.Instance().ClearFun);
        }

        private void ShowMain()
        {
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
            BringToFront();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == MessageInfoClass.MAINFORM_MESSAGEINFO)
            {
                // The sender allocated the GCHandle; it is freed here.
                GCHandle gc = GCHandle.FromIntPtr(m.WParam);
                MessageInfoClass info = gc.Target as MessageInfoClass;
                gc.Free();
                if (info != null)
                    ShowMessage(info);
                return;
            }
            base.WndProc(ref m);
        }

        private void ShowMessage(MessageInfoClass info)
        {
            if (info.MessType < 1 || info.MessType >= m_Lists.Length)
                return;
            ListBox list = m_Lists[info.MessType];
            // Download progress shows only its latest line; an empty text clears it.
            if (info.MessType == MessageInfoClass.TYPE_SERVERDOWNINFO)
            {
                list.Items.Clear();
                if (string.IsNullOrEmpty(info.MessageText))
                    return;
            }
            if (list.Items.Count >= MAX_LINES)
                list.Items.RemoveAt(0);
            list.Items.Add(string.Format("{0} {1}", CommonTools.TimeToStringOwn(info.Dt), info.MessageText));
            list.TopIndex = list.Items.Count - 1;
            // A player's refresh command (hot key) brings the window to the front.
            if (info.MessType == (int)MessageInfoClass.LogLevel.Refresh)
                ShowMain();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing the window hides it in the tray; the tray's 退出 ends the program.
            if (e.CloseReason == CloseReason.UserClosing && !m_Exit)
            {
                e.Cancel = true;
                Hide();
                return;
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_ClearTimer.Stop();
            GlobeInstances.HeartDealerInstance().HeartEnabled = false;
            MessageInfoClass.MainHandle = IntPtr.Zero;
            if (GlobeInstances.SessionDataInstance().LoginFlag == SessionData.LoginState.Logined)
            {
                TerminalLogoutReq logoutReq = new TerminalLogoutReq();
                ProtocolRespBase logoutResp = null;
                int ret = HttpRequestService.ReqHttpXmlPack(logoutReq, ref logoutResp);
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, string.Format(ConstDef.SERVER_ASK_INFO, logoutReq.Tid, ret, "终端登出"));
            }
            m_TrayIcon.Dispose();
            base.OnFormClosed(e);
        }
    }
}

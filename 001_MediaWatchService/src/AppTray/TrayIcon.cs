/*
 * Puts an icon in the notification area whose menu items call the three handlers the caller passes
 * for show, hide and exit. The icon stays visible from construction until Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MediaWatchService.AppTray
{
    /// <summary>
    /// 托盘图标: 显示/隐藏 the main window, 退出 ends the program; a double click shows the window.
    /// </summary>
    public class TrayIcon : IDisposable
    {
        private NotifyIcon m_NotifyIcon;

        public TrayIcon(string text, EventHandler onShow, EventHandler onHide, EventHandler onExit)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("显示", null, onShow);
            menu.Items.Add("隐藏", null, onHide);
            menu.Items.Add("退出", null, onExit);
            m_NotifyIcon = new NotifyIcon();
            m_NotifyIcon.Icon = SystemIcons.Application;
            m_NotifyIcon.Text = text;
            m_NotifyIcon.ContextMenuStrip = menu;
            // Double-clicking the icon calls the same handler as the show menu item.
            m_NotifyIcon.DoubleClick += onShow;
            m_NotifyIcon.Visible = true;
        }

        public void Dispose()
        {
            // Hidden before disposal so the icon leaves the tray at once.
            m_NotifyIcon.Visible = false;
            m_NotifyIcon.Dispose();
        }
    }
}

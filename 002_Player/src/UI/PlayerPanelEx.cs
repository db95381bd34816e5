/*
 * Combines a web browser with a scrolling message bar in one panel. InitControl nests a filling
 * panel that hosts either an Internet Explorer WebBrowser or a Gecko browser. It also creates a
 * PanelMessageEx, either docked at this panel's bottom or inside a separate borderless, topmost,
 * half-transparent form kept over this panel's bottom edge. OpenUrl navigates the chosen browser;
 * StartMessage configures and starts the bar, StopMessage halts it and MessageOvered reports when
 * it has finished.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Skybound.Gecko;

namespace Player.UI
{
    public class PlayerPanelEx :Panel 
    {
        public  enum MessagePanelType
        {
            MessUnknow = 0, //窗体未知
            MessPanel = 1,//画布
            MessForm =2,//窗体
        }
         public enum WebBrowserType
        {
            BrowserUnknow = 0, //播放器未知
            BrowserIE = 1, //播放器IE
            BrowserFireFox = 2,//播放器FireFox
        }
        MessagePanelType m_MessagePanelType = MessagePanelType.MessUnknow;
        WebBrowserType m_WebBrowserType = WebBrowserType.BrowserUnknow;
        Panel m_MainPanel;
        Panel m_WebPanel1;
        Object m_WebBrowser1 = null;
        PanelMessageEx m_MessagePanel;
        Form m_MessageForm;


        /// <summary>
        /// Only MessPanel and MessForm create m_MessagePanel, and only BrowserIE and BrowserFireFox
        /// create a browser; MessUnknow and BrowserUnknow leave them null.
        /// </summary>
        private void InitControl(MessagePanelType Mpt,WebBrowserType Wbt)
        {
            m_MainPanel = new Panel();
            m_WebPanel1 = new Panel();
            m_MainPanel.Dock = DockStyle.Fill ;
            m_WebPanel1.Dock = DockStyle.Fill;
            
            m_MainPanel.Controls.Add(m_WebPanel1);
            m_WebPanel1.BringToFront();
            this.Controls.Add(m_MainPanel);

            m_MessagePanelType = Mpt;
            m_WebBrowserType = Wbt;

            if (m_MessagePanelType == MessagePanelType.MessPanel)
            {
                m_MessagePanel = new PanelMessageEx();
                m_MessagePanel.Dock = DockStyle.Bottom;
                this.Controls.Add(m_MessagePanel);
                // Hidden until StartMessage; PanelMessageEx.Start makes it visible.
                m_MessagePanel.Visible = false;
            }
            else if (m_MessagePanelType == MessagePanelType.MessForm)
           {
                m_MessageForm = new Form();
                m_MessageForm.TopMost = true;
                m_MessageForm.FormBorderStyle = FormBorderStyle.None;
                m_MessageForm.Opacity = 0.5 ;
                m_MessageForm.ShowInTaskbar = false;
                // Manual start position lets ChangeMessageFormSizeLocation and StartMessage place
                // it in screen coordinates.
                m_MessageForm.StartPosition = FormStartPosition.Manual;

                m_MessagePanel = new PanelMessageEx();
                m_MessagePanel.Dock = DockStyle.Fill;
                m_MessageForm.Controls.Add( m_MessagePanel );

                // Shown once and immediately hidden; StartMessage makes it visible again.
                m_MessageForm.Show();
                m_MessageForm.Visible =false;
            }

            if (m_WebBrowserType == WebBrowserType.BrowserIE)
            {
                WebBrowser webBrowser = new WebBrowser();
                webBrowser.ScrollBarsEnabled = false;
                webBrowser.IsWebBrowserContextMenuEnabled = false;
                webBrowser.Dock = DockStyle.Fill;
                m_WebPanel1.Controls.Add(webBrowser);
                this.m_WebBrowser1 = webBrowser;
            }
            else if (m_WebBrowserType == WebBrowserType.BrowserFireFox)
            {
                string xulRunnerPath = Application.StartupPath + "/xulrunner/";
                // XPCOM is initialized from the xulrunner folder beside the executable before the
                // Gecko browser is created.
                Skybound.Gecko.Xpcom.Initialize(xulRunnerPath);
                GeckoWebBrowser geckoBrowser = new GeckoWebBrowser();
                geckoBrowser.Dock = DockStyle.Fill;
                m_WebPanel1.Controls.Add(geckoBrowser);

                this.m_WebBrowser1 = geckoBrowser;
            }
        }

        public void ChangeMessageFormSizeLocation()
        {
            if (m_MessagePanelType == MessagePanelType.MessForm)
            {
                // The point is in this panel's own coordinates, as this panel's PointToScreen
                // expects.
                Point p = new Point(0, this.Height - m_MessageForm.Height);
                // Puts the form's bottom on this panel's bottom: with panel height 600 and form
                // height 40, the form's top-left is this panel's (0, 560) in screen coordinates.
                m_MessageForm.Location = this.PointToScreen(p);
                m_MessageForm.Width = this.Width;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Keeps the message form aligned after every resize; in docked mode nothing needs
            // moving.
            ChangeMessageFormSizeLocation();
        }
        public PlayerPanelEx()
        {
            InitControl(MessagePanelType.MessPanel, WebBrowserType.BrowserIE);
        }
        public PlayerPanelEx(MessagePanelType Mpt, WebBrowserType Wbt) 
        {
            InitControl(Mpt, Wbt);
        }
        public void OpenUrl(string Url)
        {
            // With BrowserUnknow no browser exists and the call does nothing.
            if (m_WebBrowserType == WebBrowserType.BrowserIE)
            {
                (m_WebBrowser1 as WebBrowser).Navigate(Url);
            }
            else if (m_WebBrowserType == WebBrowserType.BrowserFireFox)
            {
                (m_WebBrowser1 as GeckoWebBrowser).Navigate(Url);
            }
        }

        public void StopMessage()
        {
            // PanelMessageEx.Stop also hides a parent form, and in form mode the message form is
            // that parent.
            if(m_MessagePanelType == MessagePanelType.MessForm)
                m_MessageForm.Visible = false;
            m_MessagePanel.Stop();
        }

        /// <summary>
        /// 开始滚动消息
        /// </summary>
        /// <param name="StayTime">驻留时间</param>
        /// <param name="Speed">速度</param>
        /// <param name="MessageContent">消息内容</param>
        /// <param name="FontName">字体名称</param>
        /// <param name="FontSize">字体大小</param>
        /// <param name="FontColor">字体颜色</param>
        /// <param name="BgColor">背景颜色</param>
        public void StartMessage(int StayTime, string Speed, string MessageContent,string FontName,float FontSize,string FontColor, string BgColor,int Height)
        {
            if (m_MessagePanelType == MessagePanelType.MessForm)
            {
                // Height is set before the location so the bottom alignment uses the new height,
                // as in ChangeMessageFormSizeLocation.
                m_MessageForm.Height = Height;
                Point p = new Point(0, this.Height - m_MessageForm.Height);
                m_MessageForm.Location = this.PointToScreen(p);
                m_MessageForm.Width = this.Width;
                m_MessageForm.Visible = true;
            }
            m_MessagePanel.StayTime = StayTime;
            m_MessagePanel.Speed = Speed;
            // In form mode the bar is docked to fill the form; when docked to the bottom, only the
            // height from this size holds.
            m_MessagePanel.Size = new Size(this.Width,Height);
            // A new Font is made on each start; the previous font is disposed once replaced.
            Font oldFont = m_MessagePanel.MessageFont;
            m_MessagePanel.MessageFont = new Font(FontName, FontSize, FontStyle.Bold);
            oldFont.Dispose();
            // Colors come as hex digits without the leading #, e.g. "FF0000" becomes red;
            // ColorTranslator.FromHtml throws on text it cannot read.
            m_MessagePanel.FontColor = ColorTranslator.FromHtml("#" + FontColor);
            m_MessagePanel.BackGroundColor = ColorTranslator.FromHtml("#" + BgColor);
            m_MessagePanel.Message = MessageContent;
           
            // Start runs last because it reads the panel's Width for the starting position.
            m_MessagePanel.Start();
        }

        public bool MessageOvered
        {
            get
            {
                // True before the first StartMessage and after the bar stops.
                return m_MessagePanel.IsOvered;
            }
        }
    }
}

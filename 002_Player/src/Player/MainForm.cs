/*
 * Runs a full-screen signage player window. It shows a welcome page, then a default page, then
 * drives a browser panel through a channel's timed schedule of steps, projects and scenes; it can
 * also play projects pushed in by pipe commands, projects from a local list, or a typed URL. All
 * playback state lives in fCurrentProject, whose Type picks which tick handler acts: 1 for the
 * channel schedule, 2 for an inserted project, 3 for the local list and 4 for a URL. A one-second
 * startup timer hands over to a 1.5-second play timer, and every mode ends in Play, which turns
 * the current scene into a path under GlobeVar.ItemRootPath and opens it. Pipe events 1001 to 1008
 * go to handlers that change that state and reply on the sender's pipe, while a separate timer
 * sends heartbeats describing what is on screen. Two trees mirror the next seven days of the
 * schedule and the local list, and menus, context menus and hotkeys switch modes, import packages
 * and toggle full screen.
 */
using DevComponents.DotNetBar;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Timers;
using System.IO;
using Player.UI;
using Player.Common;
using System.Runtime.InteropServices;
using Player.Protocol;
using Node = DevComponents.AdvTree.Node;

namespace Player.Player
{
    public  class MainForm : DevComponents.DotNetBar.Office2007Form
    {
        #region 字段
        /// <summary>
        /// 主面板
        /// </summary> 
        private DevComponents.DotNetBar.PanelEx MainPanel;
        private DevComponents.DotNetBar.PanelEx PanelLeft;
        private DevComponents.DotNetBar.ExpandableSplitter splitLeft;
        private DevComponents.DotNetBar.PanelEx PanelTop;
        private DevComponents.DotNetBar.RibbonBar ribbonBar1;
        private DevComponents.DotNetBar.ButtonItem butLeftVisible;
        private DevComponents.DotNetBar.TabControl tabControlLeft;
        private DevComponents.DotNetBar.TabControlPanel tabControlPanel1;
        private DevComponents.DotNetBar.TabItem tabItemOnline;
        private DevComponents.DotNetBar.TabControlPanel tabControlPanel2;
        private DevComponents.DotNetBar.TabItem tabItemLocal;
        private DevComponents.DotNetBar.ButtonItem buttonItem3;
        private DevComponents.DotNetBar.ButtonItem buttonItem4;
        private DevComponents.DotNetBar.ButtonItem buttonItem5;
        private DevComponents.DotNetBar.ButtonItem buttonItem7;
        private DevComponents.DotNetBar.ButtonItem butOpenItm;
        private DevComponents.DotNetBar.ButtonItem butImportItm;
        private DevComponents.DotNetBar.ButtonItem butOpenURL;
        private DevComponents.DotNetBar.ButtonItem butExit;
        private DevComponents.DotNetBar.ButtonItem butFullScreen;
        private DevComponents.DotNetBar.ButtonItem butNormalScreen;
        private DevComponents.DotNetBar.ButtonItem butTopScreen;
        private DevComponents.DotNetBar.ButtonItem butShortCutKey;
        private DevComponents.DotNetBar.ButtonItem butCutScreen;
        private DevComponents.DotNetBar.ButtonItem butPlaySet;
        private DevComponents.DotNetBar.ButtonItem butUpdate;
        private DevComponents.DotNetBar.ButtonItem butHelp;
        private DevComponents.DotNetBar.ButtonItem butAbout;
        private DevComponents.AdvTree.AdvTree AdTree;
        private DevComponents.AdvTree.Node node1;
        private DevComponents.AdvTree.NodeConnector nodeConnector1;
        private DevComponents.DotNetBar.ElementStyle elementStyle1;
        private System.Windows.Forms.ImageList imageList1;
        private DevComponents.AdvTree.AdvTree AdTreeLocal;
        private DevComponents.AdvTree.Node node2;
        private DevComponents.AdvTree.NodeConnector nodeConnector2;
        private DevComponents.DotNetBar.ElementStyle elementStyle2;
        private OpenFileDialog openFileItmXml;
        private OpenFileDialog openFileZip;
        private ContextMenuStrip cms_AdTree;
        private ToolStripMenuItem 查看节目信息ToolStripMenuItem;
        private ToolStripMenuItem 添加到本地播放ToolStripMenuItem;
        private ContextMenuStrip cms_AdTreeLocal;
        private ToolStripMenuItem 查看节目信息ToolStripMenuItem1;
        private ToolStripMenuItem 播放节目ToolStripMenuItem;
        private ToolStripMenuItem 停止播放ToolStripMenuItem;
        private ToolStripMenuItem 删除节目ToolStripMenuItem;
        private ToolStripMenuItem 导入节目ToolStripMenuItem;
        private DevComponents.DotNetBar.ButtonItem butOnline;
        /// <summary>
        /// Main play timer, every 1500 ms. Each tick runs the schedule, insert and local handlers
        /// in that order. It is created stopped and is started by ADPlayTick, by StartPlay, or by
        /// any user action that picks something to play.
        /// </summary>
        private System.Windows.Forms.Timer tTimer;
        /// <summary>
        /// Startup timer, every 1000 ms, that drives ADPlayTick through the welcome and default
        /// pages. It is stopped once the main timer takes over or the user picks something to play,
        /// and nothing here starts it again.
        /// </summary>
        private System.Windows.Forms.Timer tTimerTemp;
        /// <summary>
        /// Moment the form finished loading. ADPlayTick and the no-step branch of isNextStep
        /// measure the startup phases from it.
        /// </summary>
        private DateTime BegDateTime;
        /// <summary>
        /// Browser panel that shows every page and also hosts the scrolling insert message.
        /// </summary>
        private PlayerPanelEx MainPlayerPanelEx;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Heartbeat timer. Its callbacks run on thread-pool threads, not on the UI thread.
        /// </summary>
        private System.Threading.Timer tTimerHeartBeat = null;
        /// <summary>
        /// Channel schedule. Its ChnStepList holds the timed steps and its ProjectList maps project
        /// ids to ProjectPropertyInfo. ProjectUpdate swaps in a new channel's lists, and
        /// InsertProject loads extra projects into it.
        /// </summary>
        private LoadChnItm loadChnItm = null;
        /// <summary>
        /// Set while a heartbeat is being built and sent, so that a timer callback arriving
        /// meanwhile returns without sending.
        /// </summary>
        private bool bHeartBeat = false;
        private SaveFileDialog saveFileCutScreen;
        /// <summary>
        /// The single playback state. Type 1 plays the channel schedule from CurrNormalProjectInfo,
        /// 2 an inserted project from CurrInsertProjectInfo, 3 the local list from
        /// CurrLocalProjectInfo and 4 the URL in CurrLocalURLInfo. Each info records its project,
        /// its current scene and the times at which they started.
        /// </summary>
        private CurrProjectInfo fCurrentProject = null;
        /// <summary>
        /// Text of the running insert message, reported in heartbeats until StopInsertMsg clears
        /// it.
        /// </summary>
        private string strInsertMsg = string.Empty;
        /// <summary>
        /// Cleared once ADPlayTick has shown the default page, so that it is shown only once during
        /// startup.
        /// </summary>
        private bool isAdFirst = true;
        /// <summary>
        /// Last value returned by ShowCursor, which is the Windows cursor display count. SetMouse
        /// reads it to decide whether a call is needed at all.
        /// </summary>
        private int iMouseCount = 0;
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainForm()
        {
            // 初始化
            InitializeComponent();

            //定义 主体面板
            GlobeInstances.InitGlobeInstance();
            AppConfig.Instace();

            // The panel's message kind and browser kind come from integers in the configuration,
            // cast straight to the panel's enums.
            MainPlayerPanelEx = new PlayerPanelEx((PlayerPanelEx.MessagePanelType)AppConfig.Instace().MessageType, (PlayerPanelEx.WebBrowserType)AppConfig.Instace().WebBrowserType);
            this.MainPlayerPanelEx.Dock = DockStyle.Fill;
            

            // The panel is added only after InitializeComponent has run, so it is null while the
            // designer code executes. OnSizeChanged and OnMove check for that.
            this.MainPanel.Controls.Add(this.MainPlayerPanelEx);
            

            // Must exist before Init subscribes the pipe handlers and before the first heartbeat
            // below, because all of them read it.
            fCurrentProject = new CurrProjectInfo();

            Init();

            //初始化媒体文件到树形列表
            loadChnItm = new LoadChnItm(AppConfig.Instace().ChanelId);
            // Created disabled. The startup sequence in ADPlayTick starts it once the welcome and
            // default pages have had their time.
            tTimer = new System.Windows.Forms.Timer();
            this.tTimer.Tick += new System.EventHandler(this.tTimer_Tick);
            tTimer.Interval = 1500;
            tTimer.Enabled = false;
            tTimer.Stop();

            // Ticks every second. ADPlayTick compares the time since BegDateTime against the
            // configured startup durations.
            tTimerTemp = new System.Windows.Forms.Timer();
            this.tTimerTemp.Tick += new System.EventHandler(this.tTimerTemp_Tick);
            tTimerTemp.Interval = 1000;
            tTimerTemp.Enabled = true;
            tTimerTemp.Start();
            // One heartbeat is sent synchronously during construction, before the timer's first
            // callback two seconds later.
            HeartBeatTick(null);
            //启动心跳监测定时器
            tTimerHeartBeat = new System.Threading.Timer(new System.Threading.TimerCallback(this.HeartBeatTick), null, 2000, 2000);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The heartbeat timer is not part of components, so it has to be disposed separately
            // here.
            if (disposing && (tTimerHeartBeat != null))
            {
                tTimerHeartBeat.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// Designer layout. The left panel has two tabs, each holding one tree: the online schedule
        /// and the local list. Both trees use imageList1, whose indices 0, 1 and 2 are the day,
        /// time-range and project icons that InitTree assigns. The sample nodes node1 and node2 are
        /// discarded when those trees are rebuilt. It also builds the four drop-down menus, the
        /// dialogs and both context menus, and it wires the form's Load, Activated, Deactivate and
        /// FormClosed events.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.MainPanel = new DevComponents.DotNetBar.PanelEx();
            this.PanelLeft = new DevComponents.DotNetBar.PanelEx();
            this.tabControlLeft = new DevComponents.DotNetBar.TabControl();
            this.tabControlPanel1 = new DevComponents.DotNetBar.TabControlPanel();
            this.AdTree = new DevComponents.AdvTree.AdvTree();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.node1 = new DevComponents.AdvTree.Node();
            this.nodeConnector1 = new DevComponents.AdvTree.NodeConnector();
            this.elementStyle1 = new DevComponents.DotNetBar.ElementStyle();
            this.tabItemOnline = new DevComponents.DotNetBar.TabItem(this.components);
            this.tabControlPanel2 = new DevComponents.DotNetBar.TabControlPanel();
            this.AdTreeLocal = new DevComponents.AdvTree.AdvTree();
            this.node2 = new DevComponents.AdvTree.Node();
            this.nodeConnector2 = new DevComponents.AdvTree.NodeConnector();
            this.elementStyle2 = new DevComponents.DotNetBar.ElementStyle();
            this.tabItemLocal = new DevComponents.DotNetBar.TabItem(this.components);
            this.cms_AdTree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.查看节目信息ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.添加到本地播放ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitLeft = new DevComponents.DotNetBar.ExpandableSplitter();
            this.PanelTop = new DevComponents.DotNetBar.PanelEx();
            this.ribbonBar1 = new DevComponents.DotNetBar.RibbonBar();
            this.butLeftVisible = new DevComponents.DotNetBar.ButtonItem();
            this.buttonItem3 = new DevComponents.DotNetBar.ButtonItem();
            this.butOpenItm = new DevComponents.DotNetBar.ButtonItem();
            this.butOpenURL = new DevComponents.DotNetBar.ButtonItem();
            this.butImportItm = new DevComponents.DotNetBar.ButtonItem();
            this.butExit = new DevComponents.DotNetBar.ButtonItem();
            this.buttonItem4 = new DevComponents.DotNetBar.ButtonItem();
            this.butFullScreen = new DevComponents.DotNetBar.ButtonItem();
            this.butNormalScreen = new DevComponents.DotNetBar.ButtonItem();
            this.butTopScreen = new DevComponents.DotNetBar.ButtonItem();
            this.butOnline = new DevComponents.DotNetBar.ButtonItem();
            this.buttonItem5 = new DevComponents.DotNetBar.ButtonItem();
            this.butShortCutKey = new DevComponents.DotNetBar.ButtonItem();
            this.butCutScreen = new DevComponents.DotNetBar.ButtonItem();
            this.butPlaySet = new DevComponents.DotNetBar.ButtonItem();
            this.buttonItem7 = new DevComponents.DotNetBar.ButtonItem();
            this.butUpdate = new DevComponents.DotNetBar.ButtonItem();
            this.butHelp = new DevComponents.DotNetBar.ButtonItem();
            this.butAbout = new DevComponents.DotNetBar.ButtonItem();
            this.openFileItmXml = new System.Windows.Forms.OpenFileDialog();
            this.openFileZip = new System.Windows.Forms.OpenFileDialog();
            this.cms_AdTreeLocal = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.查看节目信息ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.播放节目ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.停止播放ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.删除节目ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.导入节目ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveFileCutScreen = new System.Windows.Forms.SaveFileDialog();
            this.PanelLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlLeft)).BeginInit();
            this.tabControlLeft.SuspendLayout();
            this.tabControlPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AdTree)).BeginInit();
            this.tabControlPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AdTreeLocal)).BeginInit();
            this.cms_AdTree.SuspendLayout();
            this.PanelTop.SuspendLayout();
            this.cms_AdTreeLocal.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainPanel
            // 
            this.MainPanel.CanvasColor = System.Drawing.SystemColors.Control;
            this.MainPanel.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(197, 27);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(769, 594);
            this.MainPanel.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.MainPanel.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.MainPanel.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.MainPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.MainPanel.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.MainPanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.MainPanel.Style.GradientAngle = 90;
            this.MainPanel.TabIndex = 0;
            this.MainPanel.Text = "MainPanel";
            // 
            // PanelLeft
            // 
            this.PanelLeft.CanvasColor = System.Drawing.SystemColors.Control;
            this.PanelLeft.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.PanelLeft.Controls.Add(this.tabControlLeft);
            this.PanelLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.PanelLeft.Location = new System.Drawing.Point(0, 0);
            this.PanelLeft.Name = "PanelLeft";
            this.PanelLeft.Size = new System.Drawing.Size(194, 621);
            this.PanelLeft.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.PanelLeft.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.PanelLeft.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.PanelLeft.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.PanelLeft.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.PanelLeft.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.PanelLeft.Style.GradientAngle = 90;
            this.PanelLeft.TabIndex = 1;
            this.PanelLeft.Text = "PanelLeft";
            // 
            // tabControlLeft
            // 
            this.tabControlLeft.BackColor = System.Drawing.Color.Transparent;
            this.tabControlLeft.CanReorderTabs = true;
            this.tabControlLeft.Controls.Add(this.tabControlPanel1);
            this.tabControlLeft.Controls.Add(this.tabControlPanel2);
            this.tabControlLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlLeft.Location = new System.Drawing.Point(0, 0);
            this.tabControlLeft.Name = "tabControlLeft";
            this.tabControlLeft.SelectedTabFont = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold);
            this.tabControlLeft.SelectedTabIndex = 0;
            this.tabControlLeft.Size = new System.Drawing.Size(194, 621);
            this.tabControlLeft.Style = DevComponents.DotNetBar.eTabStripStyle.Office2007Dock;
            this.tabControlLeft.TabIndex = 0;
            this.tabControlLeft.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FitContainer;
            this.tabControlLeft.Tabs.Add(this.tabItemOnline);
            this.tabControlLeft.Tabs.Add(this.tabItemLocal);
            this.tabControlLeft.Text = "tabControl1";
            // 
            // tabControlPanel1
            // 
            this.tabControlPanel1.Controls.Add(this.AdTree);
            this.tabControlPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel1.Location = new System.Drawing.Point(0, 25);
            this.tabControlPanel1.Name = "tabControlPanel1";
            this.tabControlPanel1.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel1.Size = new System.Drawing.Size(194, 596);
            this.tabControlPanel1.Style.BackColor1.Color = System.Drawing.Color.FromArgb(253, 253, 254);
            this.tabControlPanel1.Style.BackColor2.Color = System.Drawing.Color.FromArgb(157, 188, 227);
            this.tabControlPanel1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel1.Style.BorderColor.Color = System.Drawing.Color.FromArgb(146, 165, 199);
            this.tabControlPanel1.Style.BorderSide = DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right | DevComponents.DotNetBar.eBorderSide.Bottom;
            this.tabControlPanel1.Style.GradientAngle = 90;
            this.tabControlPanel1.TabIndex = 1;
            this.tabControlPanel1.TabItem = this.tabItemOnline;
            this.tabControlPanel1.Text = "树形";
            // 
            // AdTree
            // 
            this.AdTree.AccessibleRole = System.Windows.Forms.AccessibleRole.Outline;
            this.AdTree.AllowDrop = true;
            this.AdTree.BackColor = System.Drawing.SystemColors.Window;
            this.AdTree.BackgroundStyle.Class = "TreeBorderKey";
            this.AdTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AdTree.ImageList = this.imageList1;
            this.AdTree.Location = new System.Drawing.Point(1, 1);
            this.AdTree.Name = "AdTree";
            this.AdTree.Nodes.AddRange(new DevComponents.AdvTree.Node[] {
            this.node1});
            this.AdTree.NodesConnector = this.nodeConnector1;
            this.AdTree.NodeStyle = this.elementStyle1;
            this.AdTree.PathSeparator = ";";
            this.AdTree.Size = new System.Drawing.Size(192, 594);
            this.AdTree.Styles.Add(this.elementStyle1);
            this.AdTree.TabIndex = 1;
            this.AdTree.Text = "advTree";
            this.AdTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AdTree_MouseDown);
            this.AdTree.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.AdTree_MouseDoubleClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "日期.png");
            this.imageList1.Images.SetKeyName(1, "时间.png");
            this.imageList1.Images.SetKeyName(2, "节目.png");
            // 
            // node1
            // 
            this.node1.Checked = true;
            this.node1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.node1.Expanded = true;
            this.node1.Name = "node1";
            this.node1.Text = "node1";
            // 
            // nodeConnector1
            // 
            this.nodeConnector1.LineColor = System.Drawing.SystemColors.ControlText;
            // 
            // elementStyle1
            // 
            this.elementStyle1.Name = "elementStyle1";
            this.elementStyle1.TextColor = System.Drawing.SystemColors.ControlText;
            // 
            // tabItemOnline
            // 
            this.tabItemOnline.AttachedControl = this.tabControlPanel1;
            this.tabItemOnline.Name = "tabItemOnline";
            this.tabItemOnline.Text = "网络";
            // 
            // tabControlPanel2
            // 
            this.tabControlPanel2.Controls.Add(this.AdTreeLocal);
            this.tabControlPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel2.Location = new System.Drawing.Point(0, 25);
            this.tabControlPanel2.Name = "tabControlPanel2";
            this.tabControlPanel2.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel2.Size = new System.Drawing.Size(194, 596);
            this.tabControlPanel2.Style.BackColor1.Color = System.Drawing.Color.FromArgb(253, 253, 254);
            this.tabControlPanel2.Style.BackColor2.Color = System.Drawing.Color.FromArgb(157, 188, 227);
            this.tabControlPanel2.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel2.Style.BorderColor.Color = System.Drawing.Color.FromArgb(146, 165, 199);
            this.tabControlPanel2.Style.BorderSide = DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right | DevComponents.DotNetBar.eBorderSide.Bottom;
            this.tabControlPanel2.Style.GradientAngle = 90;
            this.tabControlPanel2.TabIndex = 2;
            this.tabControlPanel2.TabItem = this.tabItemLocal;
            this.tabControlPanel2.Text = "列表";
            // 
            // AdTreeLocal
            // 
            this.AdTreeLocal.AccessibleRole = System.Windows.Forms.AccessibleRole.Outline;
            this.AdTreeLocal.AllowDrop = true;
            this.AdTreeLocal.BackColor = System.Drawing.SystemColors.Window;
            this.AdTreeLocal.BackgroundStyle.Class = "TreeBorderKey";
            this.AdTreeLocal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AdTreeLocal.ImageList = this.imageList1;
            this.AdTreeLocal.Location = new System.Drawing.Point(1, 1);
            this.AdTreeLocal.Name = "AdTreeLocal";
            this.AdTreeLocal.Nodes.AddRange(new DevComponents.AdvTree.Node[] {
            this.node2});
            this.AdTreeLocal.NodesConnector = this.nodeConnector2;
            this.AdTreeLocal.NodeStyle = this.elementStyle2;
            this.AdTreeLocal.PathSeparator = ";";
            this.AdTreeLocal.Size = new System.Drawing.Size(192, 594);
            this.AdTreeLocal.Styles.Add(this.elementStyle2);
            this.AdTreeLocal.TabIndex = 2;
            this.AdTreeLocal.Text = "advTree1";
            this.AdTreeLocal.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AdTreeLocal_MouseDown);
            this.AdTreeLocal.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.AdTreeLocal_MouseDoubleClick);
            // 
            // node2
            // 
            this.node2.Checked = true;
            this.node2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.node2.Expanded = true;
            this.node2.Name = "node2";
            this.node2.Text = "node1";
            // 
            // nodeConnector2
            // 
            this.nodeConnector2.LineColor = System.Drawing.SystemColors.ControlText;
            // 
            // elementStyle2
            // 
            this.elementStyle2.Name = "elementStyle2";
            this.elementStyle2.TextColor = System.Drawing.SystemColors.ControlText;
            // 
            // tabItemLocal
            // 
            this.tabItemLocal.AttachedControl = this.tabControlPanel2;
            this.tabItemLocal.Name = "tabItemLocal";
            this.tabItemLocal.Text = "本地";
            // 
            // cms_AdTree
            // 
            this.cms_AdTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.查看节目信息ToolStripMenuItem,
            this.添加到本地播放ToolStripMenuItem});
            this.cms_AdTree.Name = "cms_AdTree";
            this.cms_AdTree.Size = new System.Drawing.Size(155, 48);
            // 
            // 查看节目信息ToolStripMenuItem
            // 
            this.查看节目信息ToolStripMenuItem.Name = "查看节目信息ToolStripMenuItem";
            this.查看节目信息ToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.查看节目信息ToolStripMenuItem.Text = "查看节目信息";
            this.查看节目信息ToolStripMenuItem.Click += new System.EventHandler(this.查看节目信息ToolStripMenuItem_Click);
            // 
            // 添加到本地播放ToolStripMenuItem
            // 
            this.添加到本地播放ToolStripMenuItem.Name = "添加到本地播放ToolStripMenuItem";
            this.添加到本地播放ToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.添加到本地播放ToolStripMenuItem.Text = "添加到本地播放";
            this.添加到本地播放ToolStripMenuItem.Click += new System.EventHandler(this.添加到本地播放ToolStripMenuItem_Click);
            // 
            // splitLeft
            // 
            this.splitLeft.BackColor2 = System.Drawing.Color.FromArgb(194, 217, 247);
            this.splitLeft.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.MenuBackground;
            this.splitLeft.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.splitLeft.ExpandFillColor = System.Drawing.Color.FromArgb(0, 45, 150);
            this.splitLeft.ExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.splitLeft.ExpandLineColor = System.Drawing.SystemColors.ControlText;
            this.splitLeft.ExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.splitLeft.GripDarkColor = System.Drawing.SystemColors.ControlText;
            this.splitLeft.GripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.splitLeft.GripLightColor = System.Drawing.Color.FromArgb(223, 237, 254);
            this.splitLeft.GripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.splitLeft.HotBackColor = System.Drawing.Color.FromArgb(254, 142, 75);
            this.splitLeft.HotBackColor2 = System.Drawing.Color.FromArgb(255, 207, 139);
            this.splitLeft.HotBackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
            this.splitLeft.HotBackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground;
            this.splitLeft.HotExpandFillColor = System.Drawing.Color.FromArgb(0, 45, 150);
            this.splitLeft.HotExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.splitLeft.HotExpandLineColor = System.Drawing.SystemColors.ControlText;
            this.splitLeft.HotExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.splitLeft.HotGripDarkColor = System.Drawing.Color.FromArgb(0, 45, 150);
            this.splitLeft.HotGripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.splitLeft.HotGripLightColor = System.Drawing.Color.FromArgb(223, 237, 254);
            this.splitLeft.HotGripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.splitLeft.Location = new System.Drawing.Point(194, 0);
            this.splitLeft.Name = "splitLeft";
            this.splitLeft.Size = new System.Drawing.Size(3, 621);
            this.splitLeft.TabIndex = 2;
            this.splitLeft.TabStop = false;
            // 
            // PanelTop
            // 
            this.PanelTop.CanvasColor = System.Drawing.SystemColors.Control;
            this.PanelTop.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.PanelTop.Controls.Add(this.ribbonBar1);
            this.PanelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelTop.Location = new System.Drawing.Point(197, 0);
            this.PanelTop.Name = "PanelTop";
            this.PanelTop.Size = new System.Drawing.Size(769, 27);
            this.PanelTop.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.PanelTop.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.PanelTop.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.PanelTop.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.PanelTop.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.PanelTop.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.PanelTop.Style.GradientAngle = 90;
            this.PanelTop.TabIndex = 3;
            this.PanelTop.Text = "PanelTop";
            // 
            // ribbonBar1
            // 
            this.ribbonBar1.AutoOverflowEnabled = true;
            this.ribbonBar1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ribbonBar1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.butLeftVisible,
            this.buttonItem3,
            this.buttonItem4,
            this.buttonItem5,
            this.buttonItem7});
            this.ribbonBar1.ItemSpacing = 0;
            this.ribbonBar1.Location = new System.Drawing.Point(0, 0);
            this.ribbonBar1.Name = "ribbonBar1";
            this.ribbonBar1.Size = new System.Drawing.Size(769, 27);
            this.ribbonBar1.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.ribbonBar1.TabIndex = 0;
            this.ribbonBar1.Text = "ribbonBar1";
            this.ribbonBar1.TitleVisible = false;
            // 
            // butLeftVisible
            // 
            this.butLeftVisible.ImagePaddingHorizontal = 8;
            this.butLeftVisible.Name = "butLeftVisible";
            this.butLeftVisible.SubItemsExpandWidth = 14;
            this.butLeftVisible.Text = "<<";
            this.butLeftVisible.Click += new System.EventHandler(this.butLeftVisible_Click);
            // 
            // buttonItem3
            // 
            this.buttonItem3.ImagePaddingHorizontal = 8;
            this.buttonItem3.Name = "buttonItem3";
            this.buttonItem3.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.butOpenItm,
            this.butOpenURL,
            this.butImportItm,
            this.butExit});
            this.buttonItem3.SubItemsExpandWidth = 14;
            this.buttonItem3.Text = "文本";
            // 
            // butOpenItm
            // 
            this.butOpenItm.ImagePaddingHorizontal = 8;
            this.butOpenItm.Name = "butOpenItm";
            this.butOpenItm.Text = "打开节目(&O)";
            this.butOpenItm.Click += new System.EventHandler(this.butOpenItm_Click);
            // 
            // butOpenURL
            // 
            this.butOpenURL.ImagePaddingHorizontal = 8;
            this.butOpenURL.Name = "butOpenURL";
            this.butOpenURL.Text = "打开URL(&U)";
            this.butOpenURL.Click += new System.EventHandler(this.butOpenURL_Click);
            // 
            // butImportItm
            // 
            this.butImportItm.ImagePaddingHorizontal = 8;
            this.butImportItm.Name = "butImportItm";
            this.butImportItm.Text = "导入节目(&I)";
            this.butImportItm.Click += new System.EventHandler(this.butImportItm_Click);
            // 
            // butExit
            // 
            this.butExit.ImagePaddingHorizontal = 8;
            this.butExit.Name = "butExit";
            this.butExit.Text = "退出(&E)";
            this.butExit.Click += new System.EventHandler(this.butExit_Click);
            // 
            // buttonItem4
            // 
            this.buttonItem4.ImagePaddingHorizontal = 8;
            this.buttonItem4.Name = "buttonItem4";
            this.buttonItem4.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.butFullScreen,
            this.butNormalScreen,
            this.butTopScreen,
            this.butOnline});
            this.buttonItem4.SubItemsExpandWidth = 14;
            this.buttonItem4.Text = "播放";
            // 
            // butFullScreen
            // 
            this.butFullScreen.ImagePaddingHorizontal = 8;
            this.butFullScreen.Name = "butFullScreen";
            this.butFullScreen.Text = "全屏(&F)";
            this.butFullScreen.Click += new System.EventHandler(this.butFullScreen_Click);
            // 
            // butNormalScreen
            // 
            this.butNormalScreen.ImagePaddingHorizontal = 8;
            this.butNormalScreen.Name = "butNormalScreen";
            this.butNormalScreen.Text = "普通(&N)";
            this.butNormalScreen.Click += new System.EventHandler(this.butNormalScreen_Click);
            // 
            // butTopScreen
            // 
            this.butTopScreen.ImagePaddingHorizontal = 8;
            this.butTopScreen.Name = "butTopScreen";
            this.butTopScreen.Text = "窗口置顶(&T)";
            this.butTopScreen.Click += new System.EventHandler(this.butTopScreen_Click);
            // 
            // butOnline
            // 
            this.butOnline.ImagePaddingHorizontal = 8;
            this.butOnline.Name = "butOnline";
            this.butOnline.Text = "播放网络节目(&O)";
            this.butOnline.Click += new System.EventHandler(this.butOnline_Click);
            // 
            // buttonItem5
            // 
            this.buttonItem5.ImagePaddingHorizontal = 8;
            this.buttonItem5.Name = "buttonItem5";
            this.buttonItem5.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.butShortCutKey,
            this.butCutScreen,
            this.butPlaySet});
            this.buttonItem5.SubItemsExpandWidth = 14;
            this.buttonItem5.Text = "工具";
            // 
            // butShortCutKey
            // 
            this.butShortCutKey.ImagePaddingHorizontal = 8;
            this.butShortCutKey.Name = "butShortCutKey";
            this.butShortCutKey.Text = "快捷键(&A)";
            this.butShortCutKey.Click += new System.EventHandler(this.butShortCutKey_Click);
            // 
            // butCutScreen
            // 
            this.butCutScreen.ImagePaddingHorizontal = 8;
            this.butCutScreen.Name = "butCutScreen";
            this.butCutScreen.Text = "截图(&K)";
            this.butCutScreen.Click += new System.EventHandler(this.butCutScreen_Click);
            // 
            // butPlaySet
            // 
            this.butPlaySet.ImagePaddingHorizontal = 8;
            this.butPlaySet.Name = "butPlaySet";
            this.butPlaySet.Text = "播放设置(&S)";
            this.butPlaySet.Click += new System.EventHandler(this.butPlaySet_Click);
            // 
            // buttonItem7
            // 
            this.buttonItem7.ImagePaddingHorizontal = 8;
            this.buttonItem7.Name = "buttonItem7";
            this.buttonItem7.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.butUpdate,
            this.butHelp,
            this.butAbout});
            this.buttonItem7.SubItemsExpandWidth = 14;
            this.buttonItem7.Text = "服务";
            // 
            // butUpdate
            // 
            this.butUpdate.ImagePaddingHorizontal = 8;
            this.butUpdate.Name = "butUpdate";
            this.butUpdate.Text = "升级(&U)";
            this.butUpdate.Click += new System.EventHandler(this.butUpdate_Click);
            // 
            // butHelp
            // 
            this.butHelp.ImagePaddingHorizontal = 8;
            this.butHelp.Name = "butHelp";
            this.butHelp.Text = "帮助(&H)";
            this.butHelp.Click += new System.EventHandler(this.butHelp_Click);
            // 
            // butAbout
            // 
            this.butAbout.ImagePaddingHorizontal = 8;
            this.butAbout.Name = "butAbout";
            this.butAbout.Text = "关于WinPlayer(&A)";
            this.butAbout.Click += new System.EventHandler(this.butAbout_Click);
            // 
            // openFileItmXml
            // 
            this.openFileItmXml.FileName = "打开播放文件XML";
            // 
            // openFileZip
            // 
            this.openFileZip.FileName = "打开导入DSIS文件";
            // 
            // cms_AdTreeLocal
            // 
            this.cms_AdTreeLocal.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.查看节目信息ToolStripMenuItem1,
            this.播放节目ToolStripMenuItem,
            this.停止播放ToolStripMenuItem,
            this.删除节目ToolStripMenuItem,
            this.导入节目ToolStripMenuItem});
            this.cms_AdTreeLocal.Name = "cms_AdTree";
            this.cms_AdTreeLocal.Size = new System.Drawing.Size(143, 114);
            // 
            // 查看节目信息ToolStripMenuItem1
            // 
            this.查看节目信息ToolStripMenuItem1.Name = "查看节目信息ToolStripMenuItem1";
            this.查看节目信息ToolStripMenuItem1.Size = new System.Drawing.Size(142, 22);
            this.查看节目信息ToolStripMenuItem1.Text = "查看节目信息";
            this.查看节目信息ToolStripMenuItem1.Click += new System.EventHandler(this.查看节目信息ToolStripMenuItem1_Click);
            // 
            // 播放节目ToolStripMenuItem
            // 
            this.播放节目ToolStripMenuItem.Name = "播放节目ToolStripMenuItem";
            this.播放节目ToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.播放节目ToolStripMenuItem.Text = "播放节目";
            this.播放节目ToolStripMenuItem.Click += new System.EventHandler(this.播放节目ToolStripMenuItem_Click);
            // 
            // 停止播放ToolStripMenuItem
            // 
            this.停止播放ToolStripMenuItem.Name = "停止播放ToolStripMenuItem";
            this.停止播放ToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.停止播放ToolStripMenuItem.Text = "停止播放";
            this.停止播放ToolStripMenuItem.Click += new System.EventHandler(this.停止播放ToolStripMenuItem_Click);
            // 
            // 删除节目ToolStripMenuItem
            // 
            this.删除节目ToolStripMenuItem.Name = "删除节目ToolStripMenuItem";
            this.删除节目ToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.删除节目ToolStripMenuItem.Text = "删除节目";
            this.删除节目ToolStripMenuItem.Click += new System.EventHandler(this.删除节目ToolStripMenuItem_Click);
            // 
            // 导入节目ToolStripMenuItem
            // 
            this.导入节目ToolStripMenuItem.Name = "导入节目ToolStripMenuItem";
            this.导入节目ToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.导入节目ToolStripMenuItem.Text = "导入节目";
            this.导入节目ToolStripMenuItem.Click += new System.EventHandler(this.导入节目ToolStripMenuItem_Click);
            // 
            // saveFileCutScreen
            // 
            this.saveFileCutScreen.FileName = "截图保存";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(966, 621);
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.PanelTop);
            this.Controls.Add(this.splitLeft);
            this.Controls.Add(this.PanelLeft);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DSIS播放器";
            this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.PanelLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlLeft)).EndInit();
            this.tabControlLeft.ResumeLayout(false);
            this.tabControlPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.AdTree)).EndInit();
            this.tabControlPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.AdTreeLocal)).EndInit();
            this.cms_AdTree.ResumeLayout(false);
            this.PanelTop.ResumeLayout(false);
            this.cms_AdTreeLocal.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// 窗口大小改变时调整消息窗口
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Keeps the separate message window lined up with the form. The null check is needed
            // because setting ClientSize inside InitializeComponent raises this event before the
            // constructor creates the panel.
            if (MainPlayerPanelEx != null) MainPlayerPanelEx.ChangeMessageFormSizeLocation();
        }
        /// <summary>
        /// 窗口移动时调整消息窗口
        /// </summary>
        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            // Moving the form has to move the message window with it, for the same reason as in
            // OnSizeChanged.
            if (MainPlayerPanelEx != null) MainPlayerPanelEx.ChangeMessageFormSizeLocation();
        }

        /// <summary>
        /// All three handlers run on every tick, but each returns unless fCurrentProject.Type
        /// matches its mode (1, 2 or 3). When the insert or local handler ends its mode, it sets
        /// Type to 1 and calls PlayTick itself, so any handler that runs later in the same tick
        /// sees Type 1 and does nothing. Type 4 has no handler, so a URL stays on screen until
        /// something else changes the mode.
        /// </summary>
        private void tTimer_Tick(object sender, EventArgs e)
        {
            //根据节目，场景播放规则播放节目
            PlayTick(null, null);
            //插播节目
            InsertPlayTick(null, null);
            //播放本地节目
            LocalPlayTick(null, null);
        }
        /// <summary>
        /// Used only during startup. ADPlayTick stops this timer when it hands over to tTimer.
        /// </summary>
        private void tTimerTemp_Tick(object sender, EventArgs e)
        {
            
            ADPlayTick(null, null);
        }
        private void MainForm_Load(object sender, EventArgs e)
        {
            //树形列表
            InitTree(loadChnItm);

            //本地播放列表
            InitTreeLocal();


            #region 窗口显示
            // ShowSet is read as four ';'-separated parts: a flag, the position as "x,y", the
            // width and the height. Any other number of parts leaves all four empty, and the code
            // then falls through to plain full screen.
            string strFlag = string.Empty;
            string strPostion = string.Empty;
            string strWidth = string.Empty;
            string strHeight = string.Empty;
            if (!string.IsNullOrEmpty(AppConfig.Instace().ShowSet))
            {
                string[] strAry = AppConfig.Instace().ShowSet.Split(';');
                if (strAry.Length == 4)
                {
                    strFlag = strAry[0];
                    strPostion = strAry[1];
                    strWidth = strAry[2];
                    strHeight = strAry[3];
                }

            }
            // Flag "1" with every part present places a borderless window at the stored rectangle,
            // with the side and top bars hidden. This is the only case in which the form may start
            // without SetFullScreen(true).
            if (!string.IsNullOrEmpty(strFlag) && strFlag == "1" && !string.IsNullOrEmpty(strPostion) && !string.IsNullOrEmpty(strWidth) && !string.IsNullOrEmpty(strHeight))
            {
                this.FormBorderStyle = FormBorderStyle.None;
                this.PanelLeft.Visible = false;
                this.PanelTop.Visible = false;
                this.splitLeft.Visible = false;
                int left, top, width, height;
                // int.TryParse leaves 0 for any part that does not parse, so a bad number becomes
                // coordinate 0 or size 0.
                int.TryParse(strPostion.Split(',')[0], out left);
                int.TryParse(strPostion.Split(',')[1], out top);
                int.TryParse(strWidth, out width);
                int.TryParse(strHeight, out height);
                this.Location = new Point(left, top);
                this.Width = width;
                this.Height = height;
                // The stored rectangle still counts as full screen if it exactly covers a monitor.
                // The list holds running sums of monitor widths in AllScreens order. With two
                // 1920-wide monitors the list is 0, 1920, 3840, so "1;1920,0;1920;1080" against a
                // 1920x1080 monitor matches and switches to real full screen. Top must be 0.
                Screen[] arrScreen = System.Windows.Forms.Screen.AllScreens;
                List<int> lstScreenXPostion = new List<int>();
                int iXPostion = 0;
                lstScreenXPostion.Add(iXPostion);
                foreach (Screen screen in arrScreen)
                {
                    Rectangle rect = screen.Bounds;
                    iXPostion += rect.Width;
                    lstScreenXPostion.Add(iXPostion);
                }
                foreach (Screen screen in arrScreen)
                {
                    Rectangle rect = screen.Bounds;
                    if (lstScreenXPostion.Contains(left) && top == 0 && width == rect.Width && height == rect.Height)
                    {
                        SetFullScreen(true);
                        break;
                    }
                }


            }
            else
            {
                // Without a usable ShowSet the form always starts maximized and borderless, with
                // the cursor hidden.
                SetFullScreen(true);
            }
            #endregion

            // Starts the startup clock for ADPlayTick. Play with type 1 and no project opens the
            // welcome page, which stays until ADTime has passed.
            BegDateTime = DateTime.Now;
            Play(null,1);
        }

        #region 信息初始化

        /// <summary>
        /// Win32 ShowCursor changes the cursor display count by one and returns the new count. The
        /// cursor is visible only while the count is 0 or more. SetMouse calls it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowCursor(bool bShow);
        
        /// <summary>
        /// Turns on pipe listening and binds each command id to its handler. Those handlers share
        /// fCurrentProject and loadChnItm with the timer ticks.
        /// </summary>
        private void Init()
        {
            GlobeInstances.PipeInstance().Listened = true;
            //监听 #1001心跳检测指令
            GlobeInstances.EventDealerInstance().EventTid1001 += new EventDealer.CommDelegate(HeartBeat);
            //监听 #1002频道消息更新指令
            GlobeInstances.EventDealerInstance().EventTid1002 += new EventDealer.CommDelegate(ProjectUpdate);
            //监听 #1003启动命令
            GlobeInstances.EventDealerInstance().EventTid1003 += new EventDealer.CommDelegate(StartPlay);
            //监听 #1004停止命令
            GlobeInstances.EventDealerInstance().EventTid1004 += new EventDealer.CommDelegate(StopPlay);
            //监听 #1005插播信息
            GlobeInstances.EventDealerInstance().EventTid1005 += new EventDealer.CommDelegate(InsertMsg);
            //监听 #1006插播节目
            GlobeInstances.EventDealerInstance().EventTid1006 += new EventDealer.CommDelegate(InsertProject);
            //监听 #1007停止插播节目
            GlobeInstances.EventDealerInstance().EventTid1007 += new EventDealer.CommDelegate(StopInsertProject);
            //监听 #1008停止插播消息
            GlobeInstances.EventDealerInstance().EventTid1008 += new EventDealer.CommDelegate(StopInsertMsg);
        }
        /// <summary>
        /// 广告播放定时器
        /// </summary>
        private void ADPlayTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Three phases are measured from BegDateTime. With ADTime 5 and ADTime1 10: before 5 s
            // nothing changes and the welcome page stays; between 5 s and 15 s the default page is
            // opened once; from 15 s on, the schedule takes over.
            TimeSpan span = DateTime.Now - BegDateTime;
            if (span.TotalSeconds < AppConfig.Instace().ADTime)
            {
                return;
            }
            // isAdFirst limits this branch to a single Play call. With ADTime1 at 0 the window is
            // empty and the default page is skipped here.
            if ((span.TotalSeconds >= AppConfig.Instace().ADTime) && (span.TotalSeconds < (AppConfig.Instace().ADTime + AppConfig.Instace().ADTime1) && isAdFirst))
            {
                //播放广告
                Play(null,0);
                isAdFirst = false;
            }
            // Hand-over to the schedule. One PlayTick runs right away so the schedule starts
            // without waiting 1.5 s, then this timer stops and the main timer runs from then on.
            if (span.TotalSeconds >= AppConfig.Instace().ADTime + AppConfig.Instace().ADTime1)
            {
                PlayTick(null, null);
                tTimerTemp.Enabled = false;
                tTimerTemp.Stop();
                tTimer.Enabled = true;
                tTimer.Start();
            }
        }

        /// <summary>
        /// 播放列表中节目
        /// </summary>
        private void PlayTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Only the channel schedule is driven here. The other modes have their own tick
            // handlers.
            if (fCurrentProject.Type != 1)
            {
                return;
            }
            // Checks run from the widest unit to the narrowest (step, then project, then scene),
            // and every change returns, so one tick makes at most one change. A new step or
            // project already starts its first scene, so skipping the later checks loses nothing.
            try
            {
                //播放时段切换？
                if (isNextStep())
                {
                    ChangeStep();
                    return;
                }
                //播放节目切换
                if (isNextProgram())
                {
                    //切换节目
                    ChangeProgram();
                    return;
                }
                //播放场景切换
                if (isNextScene())
                {
                    //切换场景
                    ChangeScene();
                    return;
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, and the next tick tries again.
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, ex.Message + ex.StackTrace);
            }

        }
        /// <summary>
        /// 节目播放时间到？
        /// </summary>
        private bool isNextProgram()
        {
            // Having no project counts as time up, which sends PlayTick on to ChangeProgram unless
            // a step change came first.
            ProjectPropertyInfo projectInfo = fCurrentProject.CurrNormalProjectInfo.ProjectInfo;
            if (projectInfo == null)
            {
                return true;
            }
            // Project PlayTime is in seconds, counted from ProjectBegTime. With PlayTime 30 the
            // switch happens on the first tick after 30 s, so up to 1.5 s late.
            TimeSpan span = DateTime.Now - fCurrentProject.CurrNormalProjectInfo.ProjectBegTime;
            //如果是真，说明该节目的播放时间到达，该播放下节目了
            if (span.TotalSeconds > projectInfo.PlayTime)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 播放场景播放时间到
        /// </summary>
        private bool isNextScene()
        {
            // Having no scene counts as time up. ChangeScene then returns early when there is no
            // project, and does nothing when IndexOf cannot find the scene.
            if (fCurrentProject.CurrNormalProjectInfo.CurrScreenItem == null)
            {
                return true;
            }
            // Scene PlayTime is also in seconds, counted from ScreenBegTime. Every scene, project
            // or step change resets that time.
            TimeSpan span = DateTime.Now - fCurrentProject.CurrNormalProjectInfo.ScreenBegTime;
            //如果是真，说明该场景的播放时间到达，该播放下场景了
            if (span.TotalSeconds > fCurrentProject.CurrNormalProjectInfo.CurrScreenItem.PlayTime)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 播放节表（计划节目表）是否需要切换？
        /// </summary>
        private bool isNextStep()
        {
            // A step is active when BeginTime <= now < EndTime, and both are full date-times. The
            // method returns false as soon as an active step equals the stored StepBegTime and
            // StepEndTime, even if a different active step was seen earlier. Otherwise, any active
            // step makes it return true.
            bool bIsStep = false;
            //先查询是否还在播放当前Step中，
            foreach (ChnStep step in loadChnItm.ChnStepList)
            {
                //BeginTime和EndTime带年月日
                if (step.BeginTime <= DateTime.Now && DateTime.Now < step.EndTime)
                {
                    if (fCurrentProject.CurrNormalProjectInfo.StepBegTime == step.BeginTime && fCurrentProject.CurrNormalProjectInfo.StepEndTime == step.EndTime)
                    {
                        //还在之前的Step
                        return false;
                    }
                    //新的可以播放的Step已经找到
                    bIsStep = true;
                }
            }
            if (bIsStep)
            {
                return true;
            }
            // No step matches today's real dates, so the schedule is replayed by day offset. iDay
            // is the number of days from the last step's begin date to today. If the last step
            // began three days ago, every step is tested as if it were moved three days later.
            if (loadChnItm.ChnStepList.Count > 0)
            {
                ChnStep lasetStep = loadChnItm.ChnStepList[loadChnItm.ChnStepList.Count - 1];
                int iDay = (DateTime.Now.Date - lasetStep.BeginTime.Date).Days;
                foreach (ChnStep step in loadChnItm.ChnStepList)
                {
                    //BeginTime和EndTime带年月日
                    if (step.BeginTime.AddDays(iDay) <= DateTime.Now && DateTime.Now < step.EndTime.AddDays(iDay))
                    {
                        if (fCurrentProject.CurrNormalProjectInfo.StepBegTime == step.BeginTime && fCurrentProject.CurrNormalProjectInfo.StepEndTime == step.EndTime)
                        {
                            //还在之前的Step
                            return false;
                        }
                    }
                }
                // This is reached whenever steps exist but none is current, including the case
                // where no shifted step covers now. ChangeStep then finds nothing, and that tick
                // makes no project or scene check.
                return true;
            }
            //没有播放时段时播放默认页面
            if (AppConfig.Instace().ADTime1 != 0)
            {
                TimeSpan span = DateTime.Now - BegDateTime;
                if (span.TotalSeconds > AppConfig.Instace().ADTime && isAdFirst)
                {
                    Play(null, 0);
                }
            }
            return false;

        }
        /// <summary>
        /// 切换场景
        /// </summary>
        private void ChangeScene()
        {

            if (fCurrentProject.CurrNormalProjectInfo.ProjectInfo == null)
            {
                return;
            }
            // Scenes advance in list order and wrap to the first after the last. A three-scene
            // project at index 2 goes back to index 0. The project's own PlayTime, not the scene
            // count, ends the loop.
            int iIndex = fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ScreenItemList.IndexOf(fCurrentProject.CurrNormalProjectInfo.CurrScreenItem);
            if (iIndex >= 0)
            {
                if (iIndex <= fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ScreenItemList.Count - 1)
                {
                    if (iIndex == fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ScreenItemList.Count - 1)
                    {
                        //最后一个场景再播放直到时间
                        fCurrentProject.CurrNormalProjectInfo.CurrScreenItem = fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ScreenItemList[0];
                        GlobeInstances.PlayLogerInstance().WriteLog("已经播完最后个场景，剩余时间重新播放场景，ID：" + fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ScreenItemList[0].Id + "名称：" + fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ScreenItemList[0].FileName);
                    }
                    else
                    {
                        fCurrentProject.CurrNormalProjectInfo.CurrScreenItem = fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ScreenItemList[iIndex + 1];
                        GlobeInstances.PlayLogerInstance().WriteLog("节目" + fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ItemId + "换场景,从场景:" + fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ScreenItemList[iIndex].FileName + "切换到:" + fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ScreenItemList[iIndex + 1].FileName);
                    }
                   
                    // Restarting the scene clock makes isNextScene measure the new scene's
                    // PlayTime from now.
                    fCurrentProject.CurrNormalProjectInfo.ScreenBegTime = DateTime.Now;

                    GlobeInstances.LoggerInstance().WriteLog("换场景:节目" + fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ItemId + ",场景:" + fCurrentProject.CurrNormalProjectInfo.CurrScreenItem.FileName);
                    Play(fCurrentProject, 0);
                    // The tree is rebuilt on every change so that its red marks follow what is
                    // playing.
                    InitTree(loadChnItm);
                }
            }
        }
        /// <summary>
        /// 切换节目
        /// </summary>
        private void ChangeProgram()
        {
            //先取得Step
            foreach (ChnStep item in loadChnItm.ChnStepList)
            {
                // Only the step matching the stored StepBegTime and StepEndTime is used. Those
                // fields hold the step's own unshifted times even when the step was chosen by day
                // offset, so this match still works.
                if (fCurrentProject.CurrNormalProjectInfo.StepBegTime == item.BeginTime && fCurrentProject.CurrNormalProjectInfo.StepEndTime == item.EndTime)
                {
                    //取得节目
                    int iIndex = item.ChnStepItemList.IndexOf(fCurrentProject.CurrNormalProjectInfo.CurrChnStepItem);
                    // When IndexOf returns -1 because the current item is not in this step's list,
                    // nothing changes.
                    if (iIndex >= 0 && iIndex <= item.ChnStepItemList.Count - 1)
                    {
                        // After the last item the step starts over. In a step with items A, B and
                        // C, leaving C plays A.
                        if (iIndex == item.ChnStepItemList.Count - 1)
                        {
                            //播放第一个节目
                            iIndex = 0;
                            // ProjectList is a Hashtable keyed by item id. An id missing from it
                            // yields null rather than an exception.
                            ProjectPropertyInfo pItem = loadChnItm.ProjectList[item.ChnStepItemList[iIndex].ItemId] as ProjectPropertyInfo;
                            //切换ChnStepItem
                            fCurrentProject.CurrNormalProjectInfo.CurrChnStepItem = item.ChnStepItemList[iIndex];
                            // CurrChnStepItem moves on even when the project is missing or has no
                            // scenes. ProjectInfo and ProjectBegTime then stay as they were, so
                            // the next tick again finds the time up and moves on, skipping one
                            // unusable item per tick.
                            if (pItem != null && pItem.ScreenItemList != null && pItem.ScreenItemList.Count > 0)
                            {
                                fCurrentProject.CurrNormalProjectInfo.ProjectInfo = pItem;
                                fCurrentProject.CurrNormalProjectInfo.ProjectBegTime = DateTime.Now;
                                //在第一个场景中，ScreenBegTime所使用
                                fCurrentProject.CurrNormalProjectInfo.CurrScreenItem = pItem.ScreenItemList[0];
                                fCurrentProject.CurrNormalProjectInfo.ScreenBegTime = DateTime.Now;

                                GlobeInstances.PlayLogerInstance().WriteLog("播放节目第一个场景,ID：" + pItem.ScreenItemList[0].Id + "名称：" + pItem.ScreenItemList[0].FileName);
                                Play(fCurrentProject, 0);
                                InitTree(loadChnItm);
                            }
                        }
                        else
                        {
                            // This null check guards only the two log lines.
                            if (item.ChnStepItemList[iIndex + 1] != null)
                            {
                                GlobeInstances.LoggerInstance().WriteLog("从节目" + fCurrentProject.CurrNormalProjectInfo.CurrChnStepItem.ItemId + "切换到节目" + item.ChnStepItemList[iIndex + 1].ItemId);
                                GlobeInstances.PlayLogerInstance().WriteLog("从节目" + fCurrentProject.CurrNormalProjectInfo.CurrChnStepItem.ItemId + "切换到节目" + item.ChnStepItemList[iIndex + 1].ItemId);
                            }
                            ProjectPropertyInfo pItem = loadChnItm.ProjectList[item.ChnStepItemList[iIndex + 1].ItemId] as ProjectPropertyInfo;
                            //切换ChnStepItem
                            fCurrentProject.CurrNormalProjectInfo.CurrChnStepItem = item.ChnStepItemList[iIndex + 1];
                            if (pItem != null && pItem.ScreenItemList != null && pItem.ScreenItemList.Count > 0)
                            {
                                fCurrentProject.CurrNormalProjectInfo.ProjectInfo = pItem;
                                fCurrentProject.CurrNormalProjectInfo.ProjectBegTime = DateTime.Now;
                                //在第一个场景中，ScreenBegTime所使用
                                fCurrentProject.CurrNormalProjectInfo.CurrScreenItem = pItem.ScreenItemList[0];
                                fCurrentProject.CurrNormalProjectInfo.ScreenBegTime = DateTime.Now;

                                GlobeInstances.PlayLogerInstance().WriteLog("播放节目第一个场景,ID：" + pItem.ScreenItemList[0].Id + "名称：" + pItem.ScreenItemList[0].FileName);
                                Play(fCurrentProject, 0);
                                InitTree(loadChnItm);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 切换时段
        /// </summary>
        private void ChangeStep()
        {
            // Runs the same search as isNextStep, but commits the result: the active step's times
            // are stored and its first item's project starts at its first scene. Every active step
            // is applied in list order, so when steps overlap, the last one in the list ends up
            // playing.
            bool bIsStep = false;
            foreach (ChnStep step in loadChnItm.ChnStepList)
            {
                //BeginTime和EndTime带年月日
                if (step.BeginTime <= DateTime.Now && step.EndTime > DateTime.Now)
                {
                    bIsStep = true;
                    GlobeInstances.LoggerInstance().WriteLog("从Step:BeginTime" + fCurrentProject.CurrNormalProjectInfo.StepBegTime + "EndTime" + fCurrentProject.CurrNormalProjectInfo.StepEndTime +
                                    "切换到Step:BeginTime" + step.BeginTime + "EndTime" + step.EndTime);
                    GlobeInstances.PlayLogerInstance().WriteLog("从Step:BeginTime" + fCurrentProject.CurrNormalProjectInfo.StepBegTime + "EndTime" + fCurrentProject.CurrNormalProjectInfo.StepEndTime +
                                       "切换到Step:BeginTime" + step.BeginTime + "EndTime" + step.EndTime);
                    // Step times are stored before the project check, so isNextStep treats this
                    // step as current even when its first project cannot play. Later ticks then
                    // reach ChangeProgram once the previous ProjectInfo is null or its time is up,
                    // and move on to the step's next item.
                    fCurrentProject.CurrNormalProjectInfo.StepBegTime = step.BeginTime;
                    fCurrentProject.CurrNormalProjectInfo.StepEndTime = step.EndTime;
                    if (step.ChnStepItemList != null && step.ChnStepItemList.Count > 0)
                    {
                        //播放第一个场景
                        fCurrentProject.CurrNormalProjectInfo.CurrChnStepItem = step.ChnStepItemList[0];
                        long projectId = step.ChnStepItemList[0].ItemId;
                        ProjectPropertyInfo item = loadChnItm.ProjectList[projectId] as ProjectPropertyInfo;
                        if (item != null && item.ScreenItemList != null && item.ScreenItemList.Count > 0)
                        {
                            fCurrentProject.CurrNormalProjectInfo.ProjectInfo = item;
                            fCurrentProject.CurrNormalProjectInfo.ProjectBegTime = DateTime.Now;
                            GlobeInstances.PlayLogerInstance().WriteLog("播放Step第一个节目,ID：" + item.ItemId + "名称：" + item.ItemName);
                            //在第一个场景中，ScreenBegTime所使用
                            fCurrentProject.CurrNormalProjectInfo.CurrScreenItem = item.ScreenItemList[0];
                            fCurrentProject.CurrNormalProjectInfo.ScreenBegTime = DateTime.Now;
                            GlobeInstances.PlayLogerInstance().WriteLog("播放节目第一个场景,ID：" + item.ScreenItemList[0].Id + "名称：" + item.ScreenItemList[0].FileName);

                            Play(fCurrentProject, 0);
                            InitTree(loadChnItm);
                        }
                        else
                        {
                            GlobeInstances.LoggerInstance().WriteLog("节目" + projectId + "场景为空");
                            GlobeInstances.PlayLogerInstance().WriteLog("节目,ID：" + projectId + "为空或场景为空");
                        }
                    }
                    else
                    {
                        GlobeInstances.LoggerInstance().WriteLog("Step节目列表为空");
                        GlobeInstances.PlayLogerInstance().WriteLog("Step节目列表为空");
                    }
                }
            }
            // No step is active by real dates, so the offset search from isNextStep is repeated.
            // The step covering now is applied, and its unshifted times are stored.
            if (!bIsStep)
            {
                if (loadChnItm.ChnStepList.Count > 0)
                {
                    ChnStep lasetStep = loadChnItm.ChnStepList[loadChnItm.ChnStepList.Count - 1];
                    int iDay = (DateTime.Now.Date - lasetStep.BeginTime.Date).Days;
                    foreach (ChnStep step in loadChnItm.ChnStepList)
                    {
                        //BeginTime和EndTime带年月日
                        if (step.BeginTime.AddDays(iDay) <= DateTime.Now && step.EndTime.AddDays(iDay) > DateTime.Now)
                        {
                            bIsStep = true;
                            GlobeInstances.LoggerInstance().WriteLog("从Step:BeginTime" + fCurrentProject.CurrNormalProjectInfo.StepBegTime + "EndTime" + fCurrentProject.CurrNormalProjectInfo.StepEndTime +
                                           "切换到Step:BeginTime" + step.BeginTime + "EndTime" + step.EndTime);
                            GlobeInstances.PlayLogerInstance().WriteLog("从Step:BeginTime" + fCurrentProject.CurrNormalProjectInfo.StepBegTime + "EndTime" + fCurrentProject.CurrNormalProjectInfo.StepEndTime +
                                              "切换到Step:BeginTime" + step.BeginTime + "EndTime" + step.EndTime);
                            fCurrentProject.CurrNormalProjectInfo.StepBegTime = step.BeginTime;
                            fCurrentProject.CurrNormalProjectInfo.StepEndTime = step.EndTime;
                            if (step.ChnStepItemList != null && step.ChnStepItemList.Count > 0)
                            {
                                //播放第一个场景
                                fCurrentProject.CurrNormalProjectInfo.CurrChnStepItem = step.ChnStepItemList[0];
                                long projectId = step.ChnStepItemList[0].ItemId;
                                ProjectPropertyInfo item = loadChnItm.ProjectList[projectId] as ProjectPropertyInfo;
                                if (item != null && item.ScreenItemList != null && item.ScreenItemList.Count > 0)
                                {
                                    fCurrentProject.CurrNormalProjectInfo.ProjectInfo = item;
                                    fCurrentProject.CurrNormalProjectInfo.ProjectBegTime = DateTime.Now;
                                    GlobeInstances.PlayLogerInstance().WriteLog("播放Step第一个节目,ID：" + item.ItemId + "名称：" + item.ItemName);
                                    //在第一个场景中，ScreenBegTime所使用
                                    fCurrentProject.CurrNormalProjectInfo.CurrScreenItem = item.ScreenItemList[0];
                                    fCurrentProject.CurrNormalProjectInfo.ScreenBegTime = DateTime.Now;
                                    GlobeInstances.PlayLogerInstance().WriteLog("播放节目第一个场景,ID：" + item.ScreenItemList[0].Id + "名称：" + item.ScreenItemList[0].FileName);

                                    Play(fCurrentProject, 0);
                                    InitTree(loadChnItm);
                                }
                                else
                                {
                                    GlobeInstances.LoggerInstance().WriteLog("节目" + projectId + "场景为空");
                                    GlobeInstances.PlayLogerInstance().WriteLog("节目,ID：" + projectId + "为空或场景为空");
                                }
                            }
                            else
                            {
                                GlobeInstances.LoggerInstance().WriteLog("Step节目列表为空");
                                GlobeInstances.PlayLogerInstance().WriteLog("Step节目列表为空");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 心跳
        /// </summary>
        /// <param name="o"></param>
        private void HeartBeatTick(object o)
        {
            // Runs once from the constructor and then every 2 s from the thread-pool timer. The
            // flag makes a callback that overlaps a running one return at once.
            if (bHeartBeat)
            {
                return;
            }
            bHeartBeat = true;
            HeartBeatReq heartBeat = new HeartBeatReq();
            // Each field comes from the normal info when Type is 1 and from the insert info for
            // any other Type, so local and URL play report the insert info's values.
            heartBeat.CurrentProjectName = fCurrentProject.Type == 1 ? fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ItemName : fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ItemName; 
            heartBeat.ItemId = fCurrentProject.Type == 1? fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ItemId :fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ItemId;
            heartBeat.CurrentSecneName = fCurrentProject.Type == 1 ? fCurrentProject.CurrNormalProjectInfo.CurrScreenItem.FileName : fCurrentProject.CurrInsertProjectInfo.CurrScreenItem.FileName; 
            heartBeat.PageId = fCurrentProject.Type == 1 ? fCurrentProject.CurrNormalProjectInfo.CurrScreenItem.Id : fCurrentProject.CurrInsertProjectInfo.CurrScreenItem.Id;
            // When the panel's MessageOvered is true, an empty text is reported instead of
            // strInsertMsg.
            heartBeat.InsertMsg = MainPlayerPanelEx.MessageOvered ? string.Empty : strInsertMsg;
            heartBeat.ProjectBegPlayTime = fCurrentProject.Type == 1 ? fCurrentProject.CurrNormalProjectInfo.ProjectBegTime : fCurrentProject.CurrInsertProjectInfo.ProjectBegTime;
            heartBeat.SecneBegPlayTime = fCurrentProject.Type == 1 ? fCurrentProject.CurrNormalProjectInfo.ScreenBegTime : fCurrentProject.CurrInsertProjectInfo.ScreenBegTime;
            // Sent to the fixed local pipe name, the same one that hotkey 12 uses. Heartbeat
            // responses arrive through event 1001 and are only logged by HeartBeat.
            ClassPipe.SendProData("\\\\.\\pipe\\ValsatoPipeServer7758521\\", heartBeat);
            bHeartBeat = false;
        }

        /// <summary>
        /// 播放节目
        /// </summary>
        /// <param name="item"></param>
        public void Play(CurrProjectInfo item,int type)
        {
            try
            {
                #region 获取当前播放的页面
                // type only chooses the fallback page: 0 gives the resolution-specific default
                // page, and any other value gives the welcome page. The fallback is used when item
                // is null or lacks the project or scene that its Type needs.
                string mediaPath =type==0?setDefault:setWelcome;
                if (item != null)
                {
                    if (item.Type == 1)
                    {
                        if (item.CurrNormalProjectInfo != null && item.CurrNormalProjectInfo.ProjectInfo != null && item.CurrNormalProjectInfo.CurrScreenItem != null)
                        {
                            // The path is GlobeVar.ItemRootPath, then "itm-" and the project id,
                            // then a backslash and the scene file name. Project 42 with scene
                            // a.html gives ItemRootPath followed by itm-42\a.html. No separator is
                            // added after ItemRootPath.
                            mediaPath = string.Format("{0}itm-{1}\\{2}", GlobeVar.ItemRootPath, item.CurrNormalProjectInfo.ProjectInfo.ItemId, item.CurrNormalProjectInfo.CurrScreenItem.FileName);
                        }
                    }
                    else if (item.Type == 2)
                    {
                        if (item.CurrInsertProjectInfo != null && item.CurrInsertProjectInfo.ProjectInfo != null && item.CurrInsertProjectInfo.CurrScreenItem != null)
                        {
                            mediaPath = string.Format("{0}itm-{1}\\{2}", GlobeVar.ItemRootPath, item.CurrInsertProjectInfo.ProjectInfo.ItemId, item.CurrInsertProjectInfo.CurrScreenItem.FileName);
                        }
                    }
                    else if (item.Type == 3)
                    {
                        // Refreshes the red mark in the local tree before the page changes. This
                        // runs even if the local info turns out to be incomplete.
                        RefreshLocalTreeMark();
                        if (item.CurrLocalProjectInfo != null && item.CurrLocalProjectInfo.ProjectInfo != null && item.CurrLocalProjectInfo.CurrScreenItem != null)
                        {
                            mediaPath = string.Format("{0}itm-{1}\\{2}", GlobeVar.ItemRootPath, item.CurrLocalProjectInfo.ProjectInfo.ItemId, item.CurrLocalProjectInfo.CurrScreenItem.FileName);
                        }
                    }
                    else if (item.Type == 4)
                    {
                        // The URL string is handed to the panel as it is.
                        if (item.CurrLocalURLInfo != null && item.CurrLocalURLInfo.strUrl != string.Empty)
                        {
                            mediaPath = item.CurrLocalURLInfo.strUrl;
                        }
                    }
                }
                #endregion
               
                    // Every mode, and every fallback page, goes through this one call to the
                    // browser panel.
                    MainPlayerPanelEx.OpenUrl(mediaPath);
            }
            catch (System.Exception ex)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, ex.Message + ex.StackTrace);
            }
        }
        /// <summary>
        /// 处理心跳监控包
        /// </summary>
        /// <param name="obj"></param>
        private void HeartBeat(object obj)
        {
            // Only logs the fields of the heartbeat response. No playback state changes.
            HeartBeatResp heartBeatResp = obj as HeartBeatResp;

            string strRet = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
                heartBeatResp.Tid, 
                heartBeatResp.ScreenCode,
                heartBeatResp.PipeName,
                "收到心跳监控回包"
                );
            GlobeInstances.LoggerInstance().WriteLog(strRet);
        }
        /// <summary>
        /// 处理通知包
        /// </summary>
        /// <param name="eventArg"></param>
        public void ProjectUpdate(object obj)
        {
            ProjectUpdateResp projectUpdateResp = obj as ProjectUpdateResp;
            long chanelId = projectUpdateResp.ChanelId;

            // The new channel's schedule and projects are loaded first. The existing loader then
            // takes over its lists, so loadChnItm stays the same object for the other methods.
            LoadChnItm loadChnItmNew = new LoadChnItm(chanelId);

            // The old lists are cleared before they are replaced, so anything still holding the
            // old list objects sees them empty.
            loadChnItm.ChnStepList.Clear();
            loadChnItm.ChnStepList = loadChnItmNew.ChnStepList;
            loadChnItm.ProjectList.Clear();
            loadChnItm.ProjectList = loadChnItmNew.ProjectList;

            // The normal and insert infos are replaced with new objects, which drops the old step,
            // project and scene positions, so the schedule is entered afresh on the next PlayTick.
            // Type is left as it was.
            fCurrentProject.CurrNormalProjectInfo = new NormalProjectInfo();
            fCurrentProject.CurrInsertProjectInfo = new InsertProjectInfo();
            //回复客户端
            ProjectUpdateReq projectUpdateReq = new ProjectUpdateReq();
            // ReturnCode 0 is sent back on the pipe named in the request.
            projectUpdateReq.ReturnCode = 0;//成功
            ClassPipe.SendProData(projectUpdateResp.PipeName, projectUpdateReq);
            // The new channel id is stored in the configuration, which the constructor reads to
            // create loadChnItm.
            AppConfig.Instace().ChanelId = chanelId;
            AppConfig.Instace().SaveCfg();
            //树形列表初始化
            InitTree(loadChnItm);
            string strRet = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},频道号:{3},详细信息:{4}",
                projectUpdateResp.Tid,
                projectUpdateResp.ScreenCode,
                projectUpdateResp.PipeName,
                chanelId,
                "收到更新频道包"
                );
            GlobeInstances.LoggerInstance().WriteLog(strRet);
        }
        /// <summary>
        /// 处理开始播放包
        /// </summary>
        /// <param name="eventArg"></param>
        public void StartPlay(object obj)
        {
            StartPlayResp startPlayResp = obj as StartPlayResp;

            // Runs one PlayTick at once so the schedule appears without waiting, then makes sure
            // the main timer runs. The startup timer is left alone.
            PlayTick(null, null);
            if (!tTimer.Enabled)
            {
                tTimer.Enabled = true;
                tTimer.Start();
            }
            //回复客户端
            StartPlayReq startPlayReq = new StartPlayReq();
            startPlayReq.ReturnCode = 0;//成功
            ClassPipe.SendProData(startPlayResp.PipeName, startPlayReq);

            string strRet = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
                startPlayResp.Tid,
                startPlayResp.ScreenCode,
                startPlayResp.PipeName,
                "收到开始播放包"
                );
            GlobeInstances.LoggerInstance().WriteLog(strRet);
        }
        /// <summary>
        /// 处理停止播放包
        /// </summary>
        /// <param name="eventArg"></param>
        public void StopPlay(object obj)
        {
            StopPlayResp stopPlayResp = obj as StopPlayResp;
            // The default page is shown only if the main timer was running; otherwise the screen
            // keeps what it shows. If the startup timer is still active, ADPlayTick later starts
            // the main timer again.
            if (tTimer.Enabled)
            {
                tTimer.Enabled = false;
                tTimer.Stop();
                Play(null,0);
            }

            // Resetting to Type 1 with new infos means that a later StartPlay begins again at the
            // current step's first project.
            fCurrentProject.CurrNormalProjectInfo = new NormalProjectInfo();
            fCurrentProject.CurrInsertProjectInfo = new InsertProjectInfo();
            fCurrentProject.Type = 1;
            //回复客户端
            StopPlayReq stopPlayReq = new StopPlayReq();
            stopPlayReq.ReturnCode = 0;//成功
            ClassPipe.SendProData(stopPlayResp.PipeName, stopPlayReq);

            string strRet = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
                stopPlayResp.Tid,
                stopPlayResp.ScreenCode,
                stopPlayResp.PipeName,
                "收到停止播放包"
                );
            GlobeInstances.LoggerInstance().WriteLog(strRet);
        }
        /// <summary>
        /// 插播消息
        /// </summary>
        /// <param name="eventArg"></param>
        public void InsertMsg(object obj)
        {
            InsertMsgResp insertMsgResp = obj as InsertMsgResp;

            // Any running message is stopped first, so a new insert replaces the old one.
            MainPlayerPanelEx.StopMessage();
            MainPlayerPanelEx.StartMessage(insertMsgResp.PlayTime,
                        insertMsgResp.PlaySpeed,
                        insertMsgResp.ContentText,
                        insertMsgResp.FontName,
                        insertMsgResp.FontSize,
                        insertMsgResp.FontColor,
                        insertMsgResp.BgColor,
                        insertMsgResp.Height);
            // Kept for the heartbeat.
            strInsertMsg = insertMsgResp.ContentText;

            InsertMsgReq insertMsgReq = new InsertMsgReq();
            insertMsgReq.ReturnCode = 0;//成功
            ClassPipe.SendProData(insertMsgResp.PipeName, insertMsgReq);

            string strRet = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
                insertMsgResp.Tid,
                insertMsgResp.ScreenCode,
                insertMsgResp.PipeName,
                "收到插播消息包"
                );
            GlobeInstances.LoggerInstance().WriteLog(strRet);
        }

        /// <summary>
        /// 停止插播消息
        /// </summary>
        /// <param name="eventArg"></param>
        public void StopInsertMsg(object obj)
        {
            StopInsertMsgResp stopInsertMsgResp = obj as StopInsertMsgResp;

            MainPlayerPanelEx.StopMessage();
            strInsertMsg = string.Empty;
            StopInsertMsgReq stopInsertMsgReq = new StopInsertMsgReq();
            stopInsertMsgReq.ReturnCode = 0;//成功
            ClassPipe.SendProData(stopInsertMsgResp.PipeName, stopInsertMsgReq);

            string strRet = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
                stopInsertMsgResp.Tid,
                stopInsertMsgResp.ScreenCode,
                stopInsertMsgResp.PipeName,
                "收到停止插播消息包"
                );
            GlobeInstances.LoggerInstance().WriteLog(strRet);
        }
        /// <summary>
        /// 插播节目
        /// </summary>
        /// <param name="eventArg"></param>
        public void InsertProject(object obj)
        {
            InsertProjectResp insertProjectResp = obj as InsertProjectResp;

            // Switches to insert mode at once. The schedule's position is not kept, because ending
            // the insert resets the normal info.
            fCurrentProject.Type = 2;
            fCurrentProject.CurrInsertProjectInfo = new InsertProjectInfo();
            // This PlayTime is the whole insert's duration in seconds. isNextProgram_Insert uses
            // it instead of the project's own PlayTime.
            fCurrentProject.CurrInsertProjectInfo.PlayTime = insertProjectResp.PlayTime;
            // The project is loaded into the channel's ProjectList by id and then read back by the
            // same long id. The id is converted to long through its string form.
            loadChnItm.LoadItm(long.Parse(insertProjectResp.ProjectId.ToString()));
            fCurrentProject.CurrInsertProjectInfo.ProjectInfo = loadChnItm.ProjectList[long.Parse(insertProjectResp.ProjectId.ToString())] as ProjectPropertyInfo;
            // Only starts the first scene. Advancing and ending depend on tTimer running, and this
            // handler does not start it.
            ChangeProgram_Insert();
            InsertProjectReq insertProjectReq = new InsertProjectReq();
            insertProjectReq.ReturnCode = 0;//成功
            ClassPipe.SendProData(insertProjectResp.PipeName, insertProjectReq);

            string strRet = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},节目ID:{3},播放时间:{4},详细信息:{5}",
                insertProjectResp.Tid,
                insertProjectResp.ScreenCode,
                insertProjectResp.PipeName,
                insertProjectResp.ProjectId,
                insertProjectResp.PlayTime,
                "收到插播节目包"
                );
            GlobeInstances.LoggerInstance().WriteLog(strRet);
        }
        private void InsertPlayTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (fCurrentProject.Type != 2)
            {
                return;
            }
            try
            {
                //播放节目切换
                if (isNextProgram_Insert())
                {
                    // When the insert's time is up, or it has no project, both infos are reset and
                    // Type returns to 1. The immediate PlayTick then restarts the schedule at the
                    // current step's first project.
                    GlobeInstances.LoggerInstance().WriteLog("插播节目结束");
                    GlobeInstances.PlayLogerInstance().WriteLog("插播节目结束");
                    fCurrentProject.CurrInsertProjectInfo = new InsertProjectInfo();
                    fCurrentProject.CurrNormalProjectInfo = new NormalProjectInfo();
                    fCurrentProject.Type = 1;
                    PlayTick(null, null);
                    return;
                }
                //播放场景切换
                if (isNextScene_Insert())
                {
                    //切换场景
                    ChangeScene_Insert();
                    return;
                }
            }
            catch (System.Exception ex)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, ex.Message + ex.StackTrace);
            }

        }
        /// <summary>
        /// 插播节目播放时间到？
        /// </summary>
        private bool isNextProgram_Insert()
        {
            ProjectPropertyInfo projectInfo = fCurrentProject.CurrInsertProjectInfo.ProjectInfo;
            if (projectInfo == null)
            {
                return true;
            }
            // With PlayTime 60, the insert ends on the first tick more than 60 s after the
            // ProjectBegTime that ChangeProgram_Insert set.
            TimeSpan span = DateTime.Now - fCurrentProject.CurrInsertProjectInfo.ProjectBegTime;
            //如果是真，说明该节目的播放时间到达，该播放下节目了
            if (span.TotalSeconds > fCurrentProject.CurrInsertProjectInfo.PlayTime)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 播放场景播放时间到
        /// </summary>
        private bool isNextScene_Insert()
        {
            // Having no scene counts as time up. ChangeScene_Insert then does nothing, because
            // IndexOf finds no matching scene.
            if (fCurrentProject.CurrInsertProjectInfo.CurrScreenItem == null)
            {
                return true;
            }
            TimeSpan span = DateTime.Now - fCurrentProject.CurrInsertProjectInfo.ScreenBegTime;
            //如果是真，说明该场景的播放时间到达，该播放下场景了
            if (span.TotalSeconds > fCurrentProject.CurrInsertProjectInfo.CurrScreenItem.PlayTime)
            {
                return true;
            }
            return false;
        }
        private void ChangeProgram_Insert()
        {
            if (fCurrentProject.CurrInsertProjectInfo.ProjectInfo != null)
            {
                GlobeInstances.LoggerInstance().WriteLog("插播节目开始播放");
                GlobeInstances.PlayLogerInstance().WriteLog("插播节目开始播放,ID：" + fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ItemId + "名称" + fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ItemName);
            }
            //需要插播的节目场景不为空，立即播放该节目
            if (fCurrentProject.CurrInsertProjectInfo.ProjectInfo != null && fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList != null && fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList.Count > 0)
            {
                // Both clocks start now: ProjectBegTime for the insert's total PlayTime and
                // ScreenBegTime for the first scene. If the project had no scenes, this block is
                // skipped, nothing is played, and the previous page stays on screen.
                fCurrentProject.CurrInsertProjectInfo.CurrScreenItem = fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList[0];
                fCurrentProject.CurrInsertProjectInfo.ProjectBegTime = DateTime.Now;
                fCurrentProject.CurrInsertProjectInfo.ScreenBegTime = DateTime.Now;
                GlobeInstances.PlayLogerInstance().WriteLog("插播节目第一个场景,ID：" + fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList[0].Id + "名称" + fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList[0].FileName);
                Play(fCurrentProject, 0);
            }
        }
        /// <summary>
        /// 切换场景
        /// </summary>
        private void ChangeScene_Insert()
        {

            if (fCurrentProject.CurrInsertProjectInfo.ProjectInfo == null)
            {
                return;
            }
            // Uses the same wrap-around as ChangeScene: scenes cycle until the insert's PlayTime
            // ends it. The online tree is not rebuilt here.
            int iIndex = fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList.IndexOf(fCurrentProject.CurrInsertProjectInfo.CurrScreenItem);
            if (iIndex >= 0)
            {
                if (iIndex <= fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList.Count - 1)
                {
                    if (iIndex == fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList.Count - 1)
                    {
                        //最后一个场景再播放直到时间
                        fCurrentProject.CurrInsertProjectInfo.CurrScreenItem = fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList[0];
                        GlobeInstances.PlayLogerInstance().WriteLog("已经播完最后个场景，剩余时间重新播放场景，ID：" + fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList[0].Id + "名称：" + fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList[0].FileName);
                    }
                    else
                    {
                        fCurrentProject.CurrInsertProjectInfo.CurrScreenItem = fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList[iIndex + 1];
                        GlobeInstances.PlayLogerInstance().WriteLog("插播节目" + fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ItemId + "换场景,从场景:" + fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList[iIndex].FileName + "切换到:" + fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ScreenItemList[iIndex + 1].FileName);
                    }
                    
                    fCurrentProject.CurrInsertProjectInfo.ScreenBegTime = DateTime.Now;

                    GlobeInstances.LoggerInstance().WriteLog("换场景:插播节目" + fCurrentProject.CurrInsertProjectInfo.ProjectInfo.ItemId + ",场景:" + fCurrentProject.CurrInsertProjectInfo.CurrScreenItem.FileName);
                    Play(fCurrentProject, 0);
                }
            }
        }

        /// <summary>
        /// 停止插播节目
        /// </summary>
        /// <param name="eventArg"></param>
        public void StopInsertProject(object obj)
        {
            StopInsertProjectResp stopInsertProjectResp = obj as StopInsertProjectResp;

            // Nothing is played here. The next main-timer tick sees Type 1 with a new normal info,
            // and PlayTick starts the current step again.
            fCurrentProject.Type = 1;
            fCurrentProject.CurrInsertProjectInfo = new InsertProjectInfo();
            fCurrentProject.CurrNormalProjectInfo = new NormalProjectInfo();
            StopInsertProjectReq stopInsertProjectReq = new StopInsertProjectReq();
            stopInsertProjectReq.ReturnCode = 0;//成功
            ClassPipe.SendProData(stopInsertProjectResp.PipeName, stopInsertProjectReq);

            string strRet = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
                stopInsertProjectResp.Tid,
                stopInsertProjectResp.ScreenCode,
                stopInsertProjectResp.PipeName,
                "收到停止插播节目包"
                );
            GlobeInstances.LoggerInstance().WriteLog(strRet);
        }
        #region 属性

        /// <summary>
        /// 节目默认路径
        /// </summary>
        public string setDefault
        {
            get
            {
                // Uses the primary screen size. At 1920x1080 it looks for default.1920x1080.html
                // under default\default in the startup folder, and returns default.1024x768.html
                // when that file is missing. The fallback path is returned without an existence
                // check.
                int iWidth = Screen.PrimaryScreen.Bounds.Width;
                int iheight = Screen.PrimaryScreen.Bounds.Height;
                string resolution = iWidth.ToString() + "x" + iheight.ToString();
                string strPath = string.Format("{0}\\default\\default\\default.{1}.html", Application.StartupPath,resolution);
                if (File.Exists(strPath))
                {
                    return strPath;
                }
                return string.Format("{0}\\default\\default\\default.1024x768.html", Application.StartupPath);

            }
        }
        /// <summary>
        /// 欢迎页面路径
        /// </summary>
        public string setWelcome
        {
            get
            {
                // Fixed page that Play opens for any type other than 0 when no project is given,
                // as happens at load.
                return string.Format("{0}\\default\\HomeProject\\HomeProject.html", Application.StartupPath);
            }
        }
        #endregion

        #endregion
        /// <summary>
        /// 窗体设置全屏，或普通窗口
        /// </summary>
        /// <param name="fullscreen">true:全屏 false:普通窗口</param>
        public void SetFullScreen(bool fullscreen)
        {
            if (fullscreen)
            {
                //设置全屏
                this.PanelLeft.Visible = false;
                this.PanelTop.Visible = false;
                this.splitLeft.Visible = false;

                this.FormBorderStyle = FormBorderStyle.None;
                // Going through Normal first makes the Maximized assignment a real state change
                // even when the window was already maximized, so Windows maximizes the now
                // borderless window again.
                if (this.WindowState == FormWindowState.Maximized)
                {
                    this.WindowState = FormWindowState.Normal;
                }
                this.WindowState = FormWindowState.Maximized;
                
                // Full screen hides the cursor, and leaving full screen shows it again. SetMouse
                // keeps the display count from drifting.
                SetMouse(false);

                
            }
            else
            {
                //退出全屏

                this.PanelLeft.Visible = true;
                this.PanelTop.Visible = true;
                this.splitLeft.Visible = true;
                this.FormBorderStyle = FormBorderStyle.Sizable;
       

                this.WindowState = FormWindowState.Normal;
                SetMouse(true);

            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing goes through SetFullScreen(false), so a hidden cursor is shown again.
            SetFullScreen(false);
        }

        #region 树形相关
        /// <summary>
        /// Rebuilds the online tree from scratch on each call, covering today and the next six
        /// days. A day node is added only if some step touches that day.
        /// </summary>
        private void InitTree(LoadChnItm loadChnItmTree)
        {
            this.AdTree.Nodes.Clear();
            List<ChnStep> stepList = loadChnItmTree.ChnStepList;
            Hashtable prolist = loadChnItmTree.ProjectList;
            for (int i = 0; i < 7; i++)
            {
                bool bHasStep = false;
                DateTime dt = DateTime.Today.AddDays(i);
                Node nodeDay = new Node();
                nodeDay.Text = dt.ToString("yyyy-MM-dd");
                nodeDay.ImageIndex = 0;
                foreach (ChnStep item in stepList)
                {
                    // A step is listed under every day from its begin date to its end date.
                    if (item.BeginTime.Date <= dt && dt <= item.EndTime.Date)
                    {
                        // A step that ends exactly at midnight gets no empty 00:00:00-00:00:00
                        // entry on its end day.
                        if (item.EndTime.Date == dt && item.EndTime.ToString("HH:mm:ss") == "00:00:00") continue;
                        string strBegTime = string.Empty;
                        string strEndTime = string.Empty;
                        // Labels clip the step to the day. A step from 22:00 one day to 02:00 the
                        // next shows as 22:00:00-24:00:00 and then 00:00:00-02:00:00.
                        // DateTime.Today formatted as a time always gives 00:00:00.
                        if (item.BeginTime.Date == dt)
                        {
                            strBegTime = item.BeginTime.ToString("HH:mm:ss");
                        }
                        else
                        {
                            strBegTime = DateTime.Today.ToString("HH:mm:ss");
                        }
                        if (item.EndTime.Date == dt)
                        {
                            strEndTime = item.EndTime.ToString("HH:mm:ss");
                        }
                        else
                        {
                            strEndTime = "24:00:00";
                        }
                        Node nodeDuan = new Node();
                        nodeDuan.Text = strBegTime + "-" + strEndTime;
                        nodeDuan.ImageIndex = 1;
                        nodeDay.Nodes.Add(nodeDuan);
                        // Red marks the day and time range that are active now, and only in
                        // today's node. Here the end time counts as inside the step, unlike in
                        // isNextStep.
                        if (item.BeginTime <= DateTime.Now && DateTime.Now <= item.EndTime && i == 0)
                        {
                            nodeDay.Expanded = true;
                            nodeDuan.Expanded = true;
                            nodeDay.Style = new ElementStyle();
                            nodeDay.Style.TextColor = Color.Red;
                            nodeDuan.Style = new ElementStyle();
                            nodeDuan.Style.TextColor = Color.Red;
                        }
                        bool bFind = false;
                        foreach (ChnStepItem stepItm in item.ChnStepItemList)
                        {
                            // Items whose project id is not in ProjectList are left out of the
                            // tree.
                            if (prolist[stepItm.ItemId] != null)
                            {
                                ProjectPropertyInfo ppi = prolist[stepItm.ItemId] as ProjectPropertyInfo;
                                string strName = ppi.ItemName;
                                Node nodeItem = new Node();
                                nodeItem.Text = "节目(" + stepItm.ItemId + ")" + strName;
                                nodeItem.ImageIndex = 2;
                                // The Tag is what the double-click and the context menu read. Day
                                // and time-range nodes have no Tag, and that is how those handlers
                                // tell them apart.
                                nodeItem.Tag = ppi;
                                nodeDuan.Nodes.Add(nodeItem);
                                // Only the first node of the playing project inside today's active
                                // step is marked; ids are compared as strings. bFind stops later
                                // nodes of the same project from being marked too.
                                if (!bFind &&
                                    fCurrentProject.CurrNormalProjectInfo.ProjectInfo != null
                                     && i == 0
                                     && (stepItm.ItemId.ToString() == fCurrentProject.CurrNormalProjectInfo.ProjectInfo.ItemId.ToString()
                                     && item.BeginTime <= DateTime.Now
                                      && DateTime.Now <= item.EndTime))
                                {
                                    nodeItem.Style = new ElementStyle();
                                    nodeItem.Style.TextColor = Color.Red;
                                    bFind = true;
                                }
                            }

                        }

                        if (!bHasStep) bHasStep = true;
                    }

                }
                if (bHasStep)
                {
                    AdTree.Nodes.Add(nodeDay);
                }
            }
        }
        private void AdTree_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Point p1 = new Point(e.X, e.Y);
            Node EditNode = AdTree.GetNodeAt(p1);
            if (EditNode != null)
            {
                // Only project nodes carry a ProjectPropertyInfo Tag, so double-clicking a day or
                // time range does nothing.
                ProjectPropertyInfo ppi = EditNode.Tag as ProjectPropertyInfo;
                if (ppi != null)
                {
                    FrmShowProject.ShowFrmShowProject(ppi);
                }
            }
        }
       
        /// <summary>
        /// 本地列表
        /// </summary>
        private void InitTreeLocal()
        {
            // Rebuilds the local tree as a single root holding one node per LocalProjectList
            // entry, in list order. Many handlers reach the entries through AdTreeLocal.Nodes[0],
            // so that root has to stay the first top-level node.
            AdTreeLocal.Nodes.Clear();
            Node nodeProject = new Node();
            nodeProject.Text = "播放列表";
            nodeProject.ImageIndex = 0;
            //载入本地计划列表
            GlobeInstances.LocalXmlDealInstance();
            foreach (ProjectPropertyInfo item in GlobeInstances.LocalXmlDealInstance().LocalProjectList)
            {
                Node nodeItem = new Node();
                nodeItem.Text = string.Format("({0}){1}", item.ItemId, item.ItemName);
                nodeItem.Tag = item;
                nodeItem.ImageIndex = 2;
                nodeProject.Nodes.Add(nodeItem);
            }
            nodeProject.Expanded = true;
            AdTreeLocal.Nodes.Add(nodeProject);
        }
        /// <summary>
        /// 播放本地节目
        /// </summary>
        private void LocalPlayTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (fCurrentProject.Type != 3)
            {
                return;
            }
            try
            {
                //播放节目切换
                if (isNextProgram_Local())
                {
                    // The next project is the one after the current project in LocalProjectList.
                    // IndexOf gives -1 when the current project was deleted or there is none yet,
                    // so play restarts at the first entry.
                    int iIndex = GlobeInstances.LocalXmlDealInstance().LocalProjectList.IndexOf(fCurrentProject.CurrLocalProjectInfo.ProjectInfo);
                    // After the last entry, or with an empty list, local play ends: the online tab
                    // is shown, Type goes back to 1, PlayTick restarts the schedule, and the red
                    // marks are cleared. With entries A, B and C, the end of C ends local play.
                    if (GlobeInstances.LocalXmlDealInstance().LocalProjectList.Count <= 0 || (iIndex + 1) >= GlobeInstances.LocalXmlDealInstance().LocalProjectList.Count)
                    {
                        GlobeInstances.PlayLogerInstance().WriteLog("本地播放节目结束");
                        fCurrentProject.CurrNormalProjectInfo = new NormalProjectInfo();
                        this.tabControlLeft.SelectedTabIndex = 0;
                        fCurrentProject.Type = 1;
                        PlayTick(null, null);
                        // elementStyle1 belongs to the online tree but serves here as the plain
                        // style for local nodes.
                        foreach (Node node in this.AdTreeLocal.Nodes[0].Nodes)
                        {
                            node.Style = this.elementStyle1;
                        }
                        return;
                    }
                    ProjectPropertyInfo item = GlobeInstances.LocalXmlDealInstance().LocalProjectList[iIndex + 1];
                    {
                        // A next project without scenes is not started. The current project stays
                        // set, and the same next entry is tried again when the time check next
                        // fires.
                        if (item != null && item.ScreenItemList != null && item.ScreenItemList.Count > 0)
                        {
                            fCurrentProject.CurrLocalProjectInfo.ProjectInfo = item;
                            fCurrentProject.CurrLocalProjectInfo.ProjectBegTime = DateTime.Now;
                            fCurrentProject.CurrLocalProjectInfo.CurrScreenItem = item.ScreenItemList[0];
                            fCurrentProject.CurrLocalProjectInfo.ScreenBegTime = DateTime.Now;
                            GlobeInstances.PlayLogerInstance().WriteLog("切换本地节目，播放节目" + item.ItemId + "第一个场景,ID：" + item.ScreenItemList[0].Id + "名称：" + item.ScreenItemList[0].FileName);
                            Play(fCurrentProject, 0);
                        }
                    }
                }
                //播放场景切换
                if (isNextScene_Local())
                {
                    //切换场景
                    ChangeScene_Local();
                    return;
                }
            }
            catch (System.Exception ex)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, ex.Message + ex.StackTrace);
            }


        }
        /// <summary>
        /// 本地节目播放时间到
        /// </summary>
        private bool isNextProgram_Local()
        {
            ProjectPropertyInfo projectInfo = fCurrentProject.CurrLocalProjectInfo.ProjectInfo;
            if (projectInfo == null)
            {
                return true;
            }
            // Uses the project's own PlayTime in seconds, as the schedule does.
            TimeSpan span = DateTime.Now - fCurrentProject.CurrLocalProjectInfo.ProjectBegTime;
            //如果是真，说明该节目的播放时间到达，该播放下节目了
            if (span.TotalSeconds > projectInfo.PlayTime)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 播放本地场景播放时间到
        /// </summary>
        private bool isNextScene_Local()
        {
            if (fCurrentProject.CurrLocalProjectInfo.CurrScreenItem == null)
            {
                return true;
            }
            TimeSpan span = DateTime.Now - fCurrentProject.CurrLocalProjectInfo.ScreenBegTime;
            //如果是真，说明该场景的播放时间到达，该播放下场景了
            if (span.TotalSeconds > fCurrentProject.CurrLocalProjectInfo.CurrScreenItem.PlayTime)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 切换场景
        /// </summary>
        private void ChangeScene_Local()
        {

            if (fCurrentProject.CurrLocalProjectInfo.ProjectInfo == null)
            {
                return;
            }
            // Scenes wrap to the first after the last, as in ChangeScene. The local tree mark is
            // refreshed by Play.
            int iIndex = fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ScreenItemList.IndexOf(fCurrentProject.CurrLocalProjectInfo.CurrScreenItem);
            if (iIndex >= 0)
            {
                if (iIndex <= fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ScreenItemList.Count - 1)
                {
                    if (iIndex == fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ScreenItemList.Count - 1)
                    {
                        //最后一个场景再播放直到时间
                        fCurrentProject.CurrLocalProjectInfo.CurrScreenItem = fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ScreenItemList[0];
                        GlobeInstances.PlayLogerInstance().WriteLog("已经播完最后个场景，剩余时间重新播放场景，ID：" + fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ScreenItemList[0].Id + "名称：" + fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ScreenItemList[0].FileName);
                    }
                    else
                    {
                        fCurrentProject.CurrLocalProjectInfo.CurrScreenItem = fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ScreenItemList[iIndex + 1];
                        GlobeInstances.PlayLogerInstance().WriteLog("本地节目" + fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ItemId + "换场景,从场景:" + fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ScreenItemList[iIndex].FileName + "切换到:" + fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ScreenItemList[iIndex + 1].FileName);
                    }
                    fCurrentProject.CurrLocalProjectInfo.ScreenBegTime = DateTime.Now;
                    Play(fCurrentProject, 0);
                }
            }
        }


        #endregion

        #region 菜单界面
        private void butLeftVisible_Click(object sender, EventArgs e)
        {
            // The text is chosen from the state before the toggle: hiding the panel sets ">>" and
            // showing it sets "<<". The splitter follows the panel.
            this.butLeftVisible.Text = this.PanelLeft.Visible ? ">>" : "<<";
            this.PanelLeft.Visible = this.PanelLeft.Visible ? false : true;
            this.splitLeft.Visible = this.PanelLeft.Visible ? true : false;

        }
        private void butOpenItm_Click(object sender, EventArgs e)
        {
            //暂停播放计划列表
            if (tTimerTemp.Enabled)
            {
                // Any user choice ends the startup pages. The startup timer stops for good and the
                // main timer runs, so the chosen project can advance. The other handlers that play
                // something use the same pattern.
                tTimerTemp.Enabled = false;
                tTimerTemp.Stop();
            }
            if (!tTimer.Enabled)
            {
                tTimer.Enabled = true;
                tTimer.Start();
            }
            if (this.WindowState == FormWindowState.Maximized)
            {
                // The cursor is hidden only in the maximized full-screen state, so it is shown for
                // the dialog and hidden again afterwards. The settings, hotkey and about dialogs
                // do the same.
                SetMouse(true);
            }
            this.openFileItmXml.Filter = "XML(*.xml)|*.xml";
            this.openFileItmXml.FileName = string.Empty;
            if (openFileItmXml.ShowDialog() == DialogResult.OK)
            {
                string strPath = openFileItmXml.FileName;
                //载入，播放XML 
                ProjectPropertyInfo item = GlobeInstances.LocalXmlDealInstance().LoadItm(strPath);
                // A file that fails to load, or has no scenes, is ignored.
                if (item == null || item.ScreenItemList.Count <= 0)
                    return;
                //播放列表重复节目判断
                foreach (ProjectPropertyInfo info in GlobeInstances.LocalXmlDealInstance().LocalProjectList)
                {
                    // An id that is already in the local list is neither added again nor played.
                    if (info.ItemId == item.ItemId)
                        return;
                }
                Node nodeItem = new Node();
                nodeItem.Text = string.Format("({0}){1}", item.ItemId, item.ItemName);
                nodeItem.Tag = item;
                nodeItem.ImageIndex = 2;
                AdTreeLocal.Nodes[0].Nodes.Add(nodeItem);
                GlobeInstances.LocalXmlDealInstance().LocalProjectList.Add(item);
                // The id is recorded through LocalXmlDeal as well as in the in-memory list and the
                // tree.
                GlobeInstances.LocalXmlDealInstance().AddLocalXmlItm(item.ItemId);

                this.tabControlLeft.SelectedTabIndex = 1;
                // Switches to local mode and starts the new project's first scene right away. A
                // new LocalProjectInfo drops the previous local position.
                fCurrentProject.Type = 3;
                fCurrentProject.CurrLocalProjectInfo = new LocalProjectInfo();
                fCurrentProject.CurrLocalProjectInfo.ProjectInfo = item;
                GlobeInstances.PlayLogerInstance().WriteLog("本地节目开始播放,ID：" + item.ItemId + "名称" + item.ItemName);
                if (item.ScreenItemList != null && item.ScreenItemList.Count > 0)
                {
                    fCurrentProject.CurrLocalProjectInfo.CurrScreenItem = item.ScreenItemList[0];
                    fCurrentProject.CurrLocalProjectInfo.ProjectBegTime = DateTime.Now;
                    fCurrentProject.CurrLocalProjectInfo.ScreenBegTime = DateTime.Now;
                    GlobeInstances.PlayLogerInstance().WriteLog("本地节目第一个场景,ID：" + item.ScreenItemList[0].Id + "名称" + item.ScreenItemList[0].FileName);
                    Play(fCurrentProject, 0);
                }

            }
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(false);
            }
        }
        private void butImportItm_Click(object sender, EventArgs e)
        {
            //暂停播放计划列表
            if (tTimerTemp.Enabled)
            {
                tTimerTemp.Enabled = false;
                tTimerTemp.Stop();
            }
            if (!tTimer.Enabled)
            {
                tTimer.Enabled = true;
                tTimer.Start();
            }
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(true);
            }
            // A disabled button means an import is still running on the thread pool. This check
            // also covers the hotkey and the context menu, which call this method directly.
            if (!this.butImportItm.Enabled)
                return;
            this.openFileZip.Filter = "DSIS(*.dsis)|*.dsis";
            if (openFileZip.ShowDialog() == DialogResult.OK)
            {
                // The button stays disabled until ImportItmDeal calls SetEnabled.
                this.butImportItm.Enabled = false;
                this.butImportItm.Text = "节目正在导入";
                string strPath = openFileZip.FileName;
               
                //后台导入节目包
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ImportItmDeal), strPath);
            }
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(false);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. The local list, the tree, the play state and message boxes
        /// go through Invoke, and every exit path must call SetEnabled so the import button comes
        /// back.
        /// </summary>
        private void ImportItmDeal(object strPathName)
        {
            string strPath = strPathName as string;
            // Extraction goes to a sibling of the startup folder, named after it with "ItmTemp"
            // appended: a startup folder called Player gives ..\PlayerItmTemp. Any leftover from
            // an earlier import is deleted first.
            string strTemPath = string.Format("{0}\\..\\{1}ItmTemp", Application.StartupPath, Application.StartupPath.Substring(Application.StartupPath.LastIndexOf(Path.DirectorySeparatorChar) + 1));
            string strParentPath = string.Format("{0}\\..\\", Application.StartupPath);
            try
            {
                if (Directory.Exists(strTemPath))
                {
                    ToolFuns.DeleteDir(strTemPath);
                }
                Directory.CreateDirectory(strTemPath);
                ToolFuns.UnZipFile(strPath, strTemPath);

            }
            catch (System.Exception e)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, e.Message + e.StackTrace);
                SetEnabled();
                ShowFun("导入节目文件解压出错！");
                return;
            }
            ProjectPropertyInfo firstItm = null;
            try
            {
                // Each subfolder X of the package's itm folder is read as one project from
                // X\X.xml. Loose files are skipped.
                string strXmlPath = string.Format("{0}\\itm\\", strTemPath);
                string[] strFiles = Directory.GetFileSystemEntries(strXmlPath);
                foreach (string item in strFiles)
                {
                    if (Directory.Exists(item))//判断是否文件夹
                    {
                        string strXmlFile = string.Format("{0}{1}\\{1}.xml", strXmlPath, Path.GetFileName(item));
                        ProjectPropertyInfo itmNew = GlobeInstances.LocalXmlDealInstance().LoadItm(strXmlFile);
                        // Projects that fail to load or have no scenes are logged and skipped, and
                        // the rest of the package still imports.
                        if (itmNew == null || itmNew.ScreenItemList.Count <= 0)
                        {
                            GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "导入节目" + strXmlFile + "节目为空或这场景为空！");
                            continue;
                        }  
                        // The local list and its tree are changed on the UI thread, where the local play
                        // tick reads them.
                        this.Invoke(new MethodInvoker(delegate
                        {
                            //播放列表重复节目判断
                            for (int i = 0; i < GlobeInstances.LocalXmlDealInstance().LocalProjectList.Count; i++)
                            {
                                ProjectPropertyInfo info = GlobeInstances.LocalXmlDealInstance().LocalProjectList[i];
                                // A re-imported id replaces the old entry. Matching list entries
                                // and tree nodes are removed, the index steps back after each
                                // removal so no entry is skipped, and the new entry is appended at
                                // the end.
                                if (info.ItemId == itmNew.ItemId)
                                    //删除
                                {
                                    GlobeInstances.LocalXmlDealInstance().LocalProjectList.Remove(info);
                                    i--;
                                }
                            }
                            for (int i = 0; i < this.AdTreeLocal.Nodes[0].Nodes.Count; i++)
                            {
                                Node nodItemOld = this.AdTreeLocal.Nodes[0].Nodes[i];
                                ProjectPropertyInfo info = nodItemOld.Tag as ProjectPropertyInfo;
                                if (info.ItemId == itmNew.ItemId)
                                    //删除
                                {
                                    // This code already runs on the UI thread, so the Invoke
                                    // inside RemoveNode and AddNode calls its delegate directly.
                                    RemoveNode(nodItemOld);
                                    i--;
                                }
                            }

                            GlobeInstances.LocalXmlDealInstance().DelLocalXmlItm(itmNew.ItemId);

                            Node nodeItem = new Node();
                            nodeItem.Text = string.Format("({0}){1}", itmNew.ItemId, itmNew.ItemName);
                            nodeItem.Tag = itmNew;
                            nodeItem.ImageIndex = 2;
                            AddNode(nodeItem);
                            GlobeInstances.LocalXmlDealInstance().LocalProjectList.Add(itmNew);
                            GlobeInstances.LocalXmlDealInstance().AddLocalXmlItm(itmNew.ItemId);
                        }));

                        // The first valid project in the package is the one played after import.
                        if (firstItm == null) firstItm = itmNew;

                        // A DealerFlag.txt file holding "2" is written into each imported
                        // project's folder.
                        string strDealerFlag = string.Format("{0}{1}\\DealerFlag.txt", strXmlPath, Path.GetFileName(item));
                        FileStream fileFlag = null;
                        StreamWriter sw = null;
                        try
                        {
                            fileFlag = new FileStream(strDealerFlag, FileMode.OpenOrCreate, FileAccess.Write);
                            sw = new StreamWriter(fileFlag);
                            sw.WriteLine("2");
                        }
                        catch (System.Exception e)
                        {
                            GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, e.Message + e.StackTrace);
                            // Failing to write the flag file only leaves the programme unmarked. The
                            // import goes on.
                        }
                        finally
                        {
                            if (sw != null) sw.Close();
                            if (fileFlag != null) fileFlag.Close();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelError, ex.Message + ex.StackTrace);
                SetEnabled();
                ShowFun("导入节目文件分析出错！");
                return;
            }
            // The extracted tree is copied into the startup folder's parent, and the temp folder
            // is removed before anything is played. Play builds paths under GlobeVar.ItemRootPath,
            // not under the temp folder.
            ToolFuns.CopyFolder(strTemPath, strParentPath);
            ToolFuns.DeleteDir(strTemPath);
            // A package with no usable project only re-enables the button.
            if (firstItm == null)
            {
                SetEnabled();
                return;
            }
            // The play state and the browser panel belong to the UI thread, where the play timer
            // reads them.
            this.Invoke(new MethodInvoker(delegate
            {
                fCurrentProject.Type = 3;
                fCurrentProject.CurrLocalProjectInfo = new LocalProjectInfo();
                fCurrentProject.CurrLocalProjectInfo.ProjectInfo = firstItm;
                GlobeInstances.PlayLogerInstance().WriteLog("本地节目开始播放,ID：" + firstItm.ItemId + "名称" + firstItm.ItemName);
                if (firstItm.ScreenItemList != null && firstItm.ScreenItemList.Count > 0)
                {
                    fCurrentProject.CurrLocalProjectInfo.CurrScreenItem = firstItm.ScreenItemList[0];
                    fCurrentProject.CurrLocalProjectInfo.ProjectBegTime = DateTime.Now;
                    fCurrentProject.CurrLocalProjectInfo.ScreenBegTime = DateTime.Now;
                    GlobeInstances.PlayLogerInstance().WriteLog("本地节目第一个场景,ID：" + firstItm.ScreenItemList[0].Id + "名称" + firstItm.ScreenItemList[0].FileName);
                    Play(fCurrentProject, 0);
                }
            }));
            SetEnabled();
        }
        public delegate void RemoveNodeDel(DevComponents.AdvTree.Node ItmNode);
        /// <summary>
        /// Marshals the removal to the UI thread and waits for it to finish. AddNode, SetEnabled
        /// and ShowFun follow the same pattern.
        /// </summary>
        public void RemoveNode(DevComponents.AdvTree.Node ItmNode)
        {
            this.Invoke(new RemoveNodeDel(RemoveNodeFun), ItmNode);
        }
        /// <summary>
        /// Works on the local tree's root, AdTreeLocal.Nodes[0].
        /// </summary>
        public void RemoveNodeFun(DevComponents.AdvTree.Node ItmNode)
        {
            AdTreeLocal.Nodes[0].Nodes.Remove(ItmNode);
        }
        public delegate void AddNodeDel(DevComponents.AdvTree.Node ItmNode);
        public void AddNode(DevComponents.AdvTree.Node ItmNode)
        {
            this.Invoke(new AddNodeDel(AddNodeFun), ItmNode);
        }
        public void AddNodeFun(DevComponents.AdvTree.Node ItmNode)
        {
            AdTreeLocal.Nodes[0].Nodes.Add(ItmNode);
        }
        public delegate void SetEnabledDel();
        public void SetEnabled()
        {
            this.Invoke(new SetEnabledDel(SetEnabledFun));
        }
        /// <summary>
        /// Restores the import button and shows the local tab so the imported entries are visible.
        /// </summary>
        public void SetEnabledFun()
        {
            this.butImportItm.Enabled = true;
            this.butImportItm.Text = "导入节目";
            this.tabControlLeft.SelectedTabIndex = 1;
        }
        public delegate void Showdele(string strex);
        public void ShowEx(string strex)
        {
            System.Windows.Forms.MessageBox.Show(strex);
        }
        /// <summary>
        /// Blocks the calling worker until the message box is closed, because Invoke waits for the
        /// delegate to finish.
        /// </summary>
        public void ShowFun(string strex)
        {
            this.Invoke(new Showdele(ShowEx), strex);
        }
        private void butOpenURL_Click(object sender, EventArgs e)
        {
            //暂停播放计划列表
            if (tTimerTemp.Enabled)
            {
                tTimerTemp.Enabled = false;
                tTimerTemp.Stop();
            }
            if (!tTimer.Enabled)
            {
                tTimer.Enabled = true;
                tTimer.Start();
            }
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(true);
            }
            string url = string.Empty;
            bool bTopMost = false;
            // The dialog fills url through ref. Only a true result switches modes.
            if (FrmOpenUrl.ShowFrmOpenUrl(ref url, bTopMost))
            {
                // Type 4 has no tick handler, so the page stays until another mode is chosen. The
                // existing CurrLocalURLInfo object is reused, not recreated.
                fCurrentProject.Type = 4;
                fCurrentProject.CurrLocalURLInfo.strUrl = url;
                GlobeInstances.PlayLogerInstance().WriteLog("打开播放URL：" + url);
                // Local entries lose their red mark, because local play has stopped.
                foreach (Node node in this.AdTreeLocal.Nodes[0].Nodes)
                {
                    node.Style = this.elementStyle1;
                }
                Play(fCurrentProject, 0);
            }
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(false);
            }
        }
        private void butExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void butFullScreen_Click(object sender, EventArgs e)
        {
            SetFullScreen(true);
        }
        private void butNormalScreen_Click(object sender, EventArgs e)
        {
            SetFullScreen(false);
        }
        private void butTopScreen_Click(object sender, EventArgs e)
        {
            // Toggles TopMost along with a check prefix: "窗口置顶(&T)" becomes "√ 窗口置顶(&T)". Removing
            // the mark keeps the text after the first space, and the unmarked text contains no
            // space.
            this.TopMost = this.TopMost ? false : true;
            this.butTopScreen.Text = this.TopMost ? "√ " + this.butTopScreen.Text : this.butTopScreen.Text.Substring(this.butTopScreen.Text.IndexOf(" ") + 1);
       }
        private void butShortCutKey_Click(object sender, EventArgs e)
        {
            
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(true);
            }
            FrmHotKeySet.ShowFrmHotKeySet(this.TopMost);
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(false);
            }          

           
        }

        #region 截屏

        private void butCutScreen_Click(object sender, EventArgs e)
        {
            // The primary screen is captured before the save dialog opens, so the dialog does not
            // appear in the image. The bitmap is disposed at the end.
            Screen sc = Screen.PrimaryScreen;
            Rectangle rect = sc.Bounds;
            int iWidth = rect.Width;
            int iheight = rect.Height;
            Image myImage = new Bitmap(iWidth, iheight);
            Graphics graphics = Graphics.FromImage(myImage);
            graphics.CopyFromScreen(new Point(0, 0), new Point(0, 0), new Size(iWidth, iheight));
            graphics.Dispose();
            bool bValidFormat = true;
            this.saveFileCutScreen.Title = "截图保存";
            this.saveFileCutScreen.Filter = "jpeg|*.jpg|bmp|*.bmp|gif|*.gif";
            if (saveFileCutScreen.ShowDialog() == DialogResult.OK)
            {
                string strFileName = saveFileCutScreen.FileName;
                if (strFileName != "")
                {
                    if (strFileName != null)
                    {
                        // The format comes from the text after the last dot, matched
                        // case-sensitively. "shot.jpg" saves as JPEG, while "shot.JPG" or
                        // "shot.png" shows the format message and saves nothing. A name without a
                        // dot uses the whole name as its extension.
                        string postfix = strFileName.Substring(strFileName.LastIndexOf(".") + 1);
                        System.Drawing.Imaging.ImageFormat imgFormat = null;
                        if (postfix != "")
                        {
                            switch (postfix)
                            {
                                case "jpg":
                                    imgFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                                    break;
                                case "bmp":
                                    imgFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                                    break;
                                case "gif":
                                    imgFormat = System.Drawing.Imaging.ImageFormat.Gif;
                                    break;
                                default:
                                    MessageBox.Show("只能存取为: jpg,bmp,gif 格式");
                                    bValidFormat = false;
                                    break;
                            }
                        }
                        // JPEG is used only when the extension is empty, as for a name ending in a
                        // dot.
                        if (imgFormat == null)
                        {
                            imgFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                        }
                        if (bValidFormat)
                        {
                            try
                            {
                                myImage.Save(strFileName, imgFormat);
                            }
                            catch
                            {
                                MessageBox.Show("保存失败,你还没有截取过图片或已经清空图片!");
                            }
                        }
                    }
                }
            }
            myImage.Dispose();
        }
        #endregion

        private void butPlaySet_Click(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(true);
            }
            FrmInsertProject.ShowFrmInsertProject(this.TopMost);
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(false);
            }      
            
        }
        private void butUpdate_Click(object sender, EventArgs e)
        {
            // The updater sits in the startup folder's parent. A running copy found by its path is
            // killed first, and a new one is started if the file exists.
            string strPath = Application.StartupPath + "\\..\\AutoUpdate.exe";
            Process processNew=null;
            if (ToolFuns.FindProcess(strPath, ref processNew))
            {
                processNew.Kill();
            }
            if (File.Exists(strPath))
                System.Diagnostics.Process.Start(strPath);
        }
        private void butHelp_Click(object sender, EventArgs e)
        {
        }
        private void butAbout_Click(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(true);
            }
            About.ShowAbout(this.TopMost);
            if (this.WindowState == FormWindowState.Maximized)
            {
                SetMouse(false);
            }            

        }

        #endregion
        #region advTree
        private void AdTree_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The menu is cleared and chosen again on every right-button press, so only nodes
                // with a Tag (the project nodes) get cms_AdTree. A right-click on a day, a time
                // range or empty space shows no menu.
                this.AdTree.ContextMenuStrip = null;
                Point p1 = new Point(e.X, e.Y);
                Node EditNode = this.AdTree.GetNodeAt(p1);
                // Selecting the node here lets the menu handlers act on AdTree.SelectedNode.
                this.AdTree.SelectedNode = EditNode;
                if (EditNode != null && EditNode.Tag != null)
                {
                    this.AdTree.ContextMenuStrip = cms_AdTree;
                }
            }
        }
        private void 查看节目信息ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Node EditNode = this.AdTree.SelectedNode;
            if (EditNode != null)
            {
                ProjectPropertyInfo ppi = EditNode.Tag as ProjectPropertyInfo;
                if (ppi != null)
                {
                    FrmShowProject.ShowFrmShowProject(ppi);
                }
            }
        }
        private void 添加到本地播放ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //暂停播放计划列表
            if (tTimerTemp.Enabled)
            {
                tTimerTemp.Enabled = false;
                tTimerTemp.Stop();
            }
            if (!tTimer.Enabled)
            {
                tTimer.Enabled = true;
                tTimer.Start();
            }
            Node EditNode = this.AdTree.SelectedNode;
            if (EditNode != null)
            {
                ProjectPropertyInfo item = EditNode.Tag as ProjectPropertyInfo;
                if (item != null)
                {
                    // Adding a project that is already in the local list moves it: entries with
                    // the same id are removed from the list and the tree, the project is appended
                    // at the end, and it plays at once.
                    for (int i = 0; i < GlobeInstances.LocalXmlDealInstance().LocalProjectList.Count; i++)
                    {
                        ProjectPropertyInfo info =GlobeInstances.LocalXmlDealInstance().LocalProjectList[i];
                        if (info.ItemId == item.ItemId)
                            //删除
                        {
                            GlobeInstances.LocalXmlDealInstance().LocalProjectList.Remove(info);
                            i--;
                        }
                    }
                    for (int i = 0; i < this.AdTreeLocal.Nodes[0].Nodes.Count; i++)
                    {
                        Node nodItemOld = this.AdTreeLocal.Nodes[0].Nodes[i];
                        ProjectPropertyInfo info = nodItemOld.Tag as ProjectPropertyInfo;
                        if (info.ItemId == item.ItemId)
                            //删除
                        {
                            this.AdTreeLocal.Nodes[0].Nodes.Remove(nodItemOld);
                            i--;
                        }
                    }

                    GlobeInstances.LocalXmlDealInstance().DelLocalXmlItm(item.ItemId);
                    Node nodeItem = new Node();
                    nodeItem.Text = string.Format("({0}){1}", item.ItemId, item.ItemName);
                    nodeItem.Tag = item;
                    nodeItem.ImageIndex = 2;
                    AdTreeLocal.Nodes[0].Nodes.Add(nodeItem);
                    GlobeInstances.LocalXmlDealInstance().LocalProjectList.Add(item);
                    GlobeInstances.LocalXmlDealInstance().AddLocalXmlItm(item.ItemId);

                    this.tabControlLeft.SelectedTabIndex = 1;
                    fCurrentProject.Type = 3;
                    fCurrentProject.CurrLocalProjectInfo = new LocalProjectInfo();
                    fCurrentProject.CurrLocalProjectInfo.ProjectInfo = item;
                    GlobeInstances.PlayLogerInstance().WriteLog("本地节目开始播放,ID：" + item.ItemId + "名称" + item.ItemName);
                    if (item.ScreenItemList != null && item.ScreenItemList.Count > 0)
                    {
                        fCurrentProject.CurrLocalProjectInfo.CurrScreenItem = item.ScreenItemList[0];
                        fCurrentProject.CurrLocalProjectInfo.ProjectBegTime = DateTime.Now;
                        fCurrentProject.CurrLocalProjectInfo.ScreenBegTime = DateTime.Now;
                        GlobeInstances.PlayLogerInstance().WriteLog("本地节目第一个场景,ID：" + item.ScreenItemList[0].Id + "名称" + item.ScreenItemList[0].FileName);
                        Play(fCurrentProject, 0);
                    }
                }
            }
        }
        #endregion

        #region advTreeLocal
        private void AdTreeLocal_MouseDown(object sender, MouseEventArgs e)
        {

            if (e.Button == MouseButtons.Right)
            {
                this.AdTreeLocal.ContextMenuStrip = null;
                Point p1 = new Point(e.X, e.Y);
                Node EditNode = this.AdTreeLocal.GetNodeAt(p1);
                this.AdTreeLocal.SelectedNode = EditNode;
                if (EditNode != null && EditNode.Tag != null)
                {
                    this.AdTreeLocal.ContextMenuStrip = cms_AdTreeLocal;
                    ProjectPropertyInfo ppi = EditNode.Tag as ProjectPropertyInfo;
                    // Stop is enabled only for the entry whose id matches the local project while
                    // Type is 3.
                    if (ppi.ItemId == fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ItemId && fCurrentProject.Type == 3)
                    {
                        停止播放ToolStripMenuItem.Enabled = true;
                    }
                    else
                    {
                        停止播放ToolStripMenuItem.Enabled = false;
                    }
                    this.查看节目信息ToolStripMenuItem1.Visible = true;
                    this.播放节目ToolStripMenuItem.Visible = true;
                    this.停止播放ToolStripMenuItem.Visible = true;
                    this.删除节目ToolStripMenuItem.Visible = true;
                }
                else
                {
                    // On the root or on empty space, the same menu opens with only the import item
                    // visible.
                    this.AdTreeLocal.ContextMenuStrip = cms_AdTreeLocal;
                    this.查看节目信息ToolStripMenuItem1.Visible = false;
                    this.播放节目ToolStripMenuItem.Visible = false;
                    this.停止播放ToolStripMenuItem.Visible = false;
                    this.删除节目ToolStripMenuItem.Visible = false;
                }
            }
        }
        private void 查看节目信息ToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Node EditNode = this.AdTreeLocal.SelectedNode;
            if (EditNode != null)
            {
                ProjectPropertyInfo ppi = EditNode.Tag as ProjectPropertyInfo;
                if (ppi != null)
                {
                    FrmShowProject.ShowFrmShowProject(ppi);
                }
            }
        }
        private void 播放节目ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //暂停播放计划列表
            if (tTimerTemp.Enabled)
            {
                tTimerTemp.Enabled = false;
                tTimerTemp.Stop();
            }
            if (!tTimer.Enabled)
            {
                tTimer.Enabled = true;
                tTimer.Start();
            }
            Node EditNode = this.AdTreeLocal.SelectedNode;
            if (EditNode != null)
            {
                ProjectPropertyInfo item = EditNode.Tag as ProjectPropertyInfo;
                if (item != null)
                {
                    // Plays the chosen entry from its first scene. Later entries then follow in
                    // list order through LocalPlayTick.
                    fCurrentProject.Type = 3;
                    fCurrentProject.CurrLocalProjectInfo = new LocalProjectInfo();
                    fCurrentProject.CurrLocalProjectInfo.ProjectInfo = item;
                    GlobeInstances.PlayLogerInstance().WriteLog("本地节目开始播放,ID：" + item.ItemId + "名称" + item.ItemName);
                    if (item.ScreenItemList != null && item.ScreenItemList.Count > 0)
                    {
                        fCurrentProject.CurrLocalProjectInfo.CurrScreenItem = item.ScreenItemList[0];
                        fCurrentProject.CurrLocalProjectInfo.ProjectBegTime = DateTime.Now;
                        fCurrentProject.CurrLocalProjectInfo.ScreenBegTime = DateTime.Now;
                        GlobeInstances.PlayLogerInstance().WriteLog("本地节目第一个场景,ID：" + item.ScreenItemList[0].Id + "名称" + item.ScreenItemList[0].FileName);
                        Play(fCurrentProject, 0);
                    }
                }
            }
        }
        private void 停止播放ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //暂停播放计划列表
            if (tTimerTemp.Enabled)
            {
                tTimerTemp.Enabled = false;
                tTimerTemp.Stop();
            }
            if (!tTimer.Enabled)
            {
                tTimer.Enabled = true;
                tTimer.Start();
            }
            // Only local mode is stopped. All infos are reset so that PlayTick restarts the
            // schedule at the current step, and the red marks are cleared. Hotkey 11 also calls
            // this, with null arguments, which it does not use.
            if (fCurrentProject.Type == 3)
            {
                fCurrentProject.Type = 1;
                fCurrentProject.CurrInsertProjectInfo = new InsertProjectInfo();
                fCurrentProject.CurrNormalProjectInfo = new NormalProjectInfo();
                fCurrentProject.CurrLocalProjectInfo = new LocalProjectInfo();               
                foreach (Node node in this.AdTreeLocal.Nodes[0].Nodes)
                {
                    node.Style = this.elementStyle1;
                }
                PlayTick(null, null);
            }
            
        }
        private void 删除节目ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Node EditNode = this.AdTreeLocal.SelectedNode;
            if (EditNode != null)
            {
                ProjectPropertyInfo item = EditNode.Tag as ProjectPropertyInfo;
                if (item != null)
                {
                    // Removes every list entry and tree node with this id and drops the id through
                    // DelLocalXmlItm. Playback is not stopped. If the deleted entry was the
                    // current project, LocalPlayTick later finds no index for it and continues
                    // with the first entry.
                    for (int i = 0; i < GlobeInstances.LocalXmlDealInstance().LocalProjectList.Count; i++)
                    {
                        ProjectPropertyInfo info = GlobeInstances.LocalXmlDealInstance().LocalProjectList[i];
                        if (info.ItemId == item.ItemId)
                            //删除
                        {
                            GlobeInstances.LocalXmlDealInstance().LocalProjectList.Remove(info);
                            i--;
                        }
                    }
                    for (int i = 0; i < this.AdTreeLocal.Nodes[0].Nodes.Count; i++)
                    {
                        Node nodItemOld = this.AdTreeLocal.Nodes[0].Nodes[i];
                        ProjectPropertyInfo info = nodItemOld.Tag as ProjectPropertyInfo;
                        if (info.ItemId == item.ItemId)
                            //删除
                        {
                            this.AdTreeLocal.Nodes[0].Nodes.Remove(nodItemOld);
                            i--;
                        }
                    }

                    GlobeInstances.LocalXmlDealInstance().DelLocalXmlItm(item.ItemId);
                }
            }
        }
        private void AdTreeLocal_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            //暂停播放计划列表
            if (tTimerTemp.Enabled)
            {
                // The timers switch even when the click lands on the root or on empty space and
                // nothing is played.
                tTimerTemp.Enabled = false;
                tTimerTemp.Stop();
            }
            if (!tTimer.Enabled)
            {
                tTimer.Enabled = true;
                tTimer.Start();
            }
            Point p1 = new Point(e.X, e.Y);
            Node EditNode = this.AdTreeLocal.GetNodeAt(p1);
            this.AdTreeLocal.SelectedNode = EditNode;
            if (EditNode != null)
            {
                ProjectPropertyInfo item = EditNode.Tag as ProjectPropertyInfo;
                if (item != null)
                {
                    fCurrentProject.Type = 3;                  
                    fCurrentProject.CurrLocalProjectInfo = new LocalProjectInfo();
                    fCurrentProject.CurrLocalProjectInfo.ProjectInfo = item;
                    GlobeInstances.PlayLogerInstance().WriteLog("本地节目开始播放,ID：" + item.ItemId + "名称" + item.ItemName);
                    if (item.ScreenItemList != null && item.ScreenItemList.Count > 0)
                    {
                        fCurrentProject.CurrLocalProjectInfo.CurrScreenItem = item.ScreenItemList[0];
                        fCurrentProject.CurrLocalProjectInfo.ProjectBegTime = DateTime.Now;
                        fCurrentProject.CurrLocalProjectInfo.ScreenBegTime = DateTime.Now;
                        GlobeInstances.PlayLogerInstance().WriteLog("本地节目第一个场景,ID：" + item.ScreenItemList[0].Id + "名称" + item.ScreenItemList[0].FileName);
                        Play(fCurrentProject, 0);
                    }
                }
            }
        }
        /// <summary>
        /// 更改本地树形菜单标记
        /// </summary>
        private void RefreshLocalTreeMark()
        {
            if (fCurrentProject.CurrLocalProjectInfo == null || fCurrentProject.CurrLocalProjectInfo.ProjectInfo == null)
                return;
            foreach (Node node in this.AdTreeLocal.Nodes[0].Nodes)
            {
                ProjectPropertyInfo ppi = node.Tag as ProjectPropertyInfo;
                // Each marked node gets its own ElementStyle, so the red does not spread to the
                // shared elementStyle1 that the other nodes get back.
                if (fCurrentProject.CurrLocalProjectInfo.ProjectInfo.ItemId == ppi.ItemId)
                {
                    node.Style = new ElementStyle();
                    node.Style.TextColor = Color.Red;
                }
                else
                {
                    node.Style = this.elementStyle1;
                }
            }
        }
        #endregion

        #region 消息处理
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            const int WM_HOTKEY = 0x0312;//窗口消息－热键 
            switch (m.Msg)
            {
                case WM_HOTKEY:
                    // The WParam is the hotkey id registered by HotKeySet. Id 12 sends a command
                    // with MsgType 1 to the local pipe service.
                    switch (m.WParam.ToInt32())
                    {
                        // Ids 1 to 11 run the same handlers as the menu items, with null sender
                        // and arguments.
                        case 1:
                            //打开节目
                            butOpenItm_Click(null, null);
                            break;
                        case 2:
                            //播放指定路径内容？
                            butOpenURL_Click(null, null);
                            break;
                        case 3:
                            //导入节目
                            butImportItm_Click(null, null);
                            break;
                        case 4:
                            //退出
                            butExit_Click(null, null);
                            break;
                        case 5:
                            //全屏Or窗口？
                            butFullScreen_Click(null, null);
                            break;
                        case 6:
                            butNormalScreen_Click(null, null);
                            break;
                        case 7:
                            //窗口置顶
                            butTopScreen_Click(null, null);
                            break;
                        case 8:
                            //快捷键设置
                            butShortCutKey_Click(null, null);
                            break;
                        case 9:
                            //截屏
                            butCutScreen_Click(null, null);
                            break;
                        case 10:
                            //插播节目？
                            butPlaySet_Click(null, null);
                            break;
                        case 11:
                            //停止本地播放
                            停止播放ToolStripMenuItem_Click(null, null);
                            break;
                            case 12:
                            CmdReq cmdReq = new CmdReq();
                            cmdReq.MsgType = 1;
                            ClassPipe.SendProData("\\\\.\\pipe\\ValsatoPipeServer7758521\\", cmdReq);
                            break;
                    }
                    break;
                default:
                    break;
            }
            // Every message, hotkeys included, still reaches the base handler.
            base.WndProc(ref m);
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
            // HotKeySet's RHotKey is called with this window's handle on every activation, and
            // UHotKey on every deactivation.
            GlobeInstances.HotKeySetInstance().RHotKey(this.Handle);
        }
        private void MainForm_Deactivate(object sender, EventArgs e)
        {
            GlobeInstances.HotKeySetInstance().UHotKey(this.Handle);
        }
        #endregion

        private void 导入节目ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            butImportItm_Click(null, null);
        }

        private void butOnline_Click(object sender, EventArgs e)
        {
            //暂停播放计划列表
            if (tTimerTemp.Enabled)
            {
                tTimerTemp.Enabled = false;
                tTimerTemp.Stop();
            }
            if (!tTimer.Enabled)
            {
                tTimer.Enabled = true;
                tTimer.Start();
            }
            // Returns to the channel schedule from insert, local or URL mode with all infos reset,
            // so the current step starts from its first project. Already in mode 1, nothing is
            // restarted.
            if (fCurrentProject.Type != 1)
            {
                fCurrentProject.Type = 1;
                fCurrentProject.CurrInsertProjectInfo = new InsertProjectInfo();
                fCurrentProject.CurrNormalProjectInfo = new NormalProjectInfo();
                fCurrentProject.CurrLocalProjectInfo = new LocalProjectInfo();
                foreach (Node node in this.AdTreeLocal.Nodes[0].Nodes)
                {
                    node.Style = this.elementStyle1;
                }
                PlayTick(null, null);
            }
        }
        private void SetMouse(bool isShow)
        {
            // Calls ShowCursor only when the last returned count disagrees with the wanted state,
            // so repeated hides or shows do not keep moving the count. From a count of 0, hiding
            // returns -1 and a second hide is skipped; showing then returns 0.
            if (isShow)
            {
                if (iMouseCount < 0)
                {
                    iMouseCount = ShowCursor(true);
                }

            }
            else
            {
                if (iMouseCount >= 0)
                {
                    iMouseCount = ShowCursor(false);
                }
            }
        }
    }
}

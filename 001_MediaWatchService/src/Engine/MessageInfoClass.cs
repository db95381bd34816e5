/*
 * Carries status text from any thread to the main window as a Windows message. PostSelfMessage
 * stamps a new MessageInfoClass with the current time, a type code and the text. It then allocates
 * a GCHandle for the object and passes that handle as wParam of SendMessage, using message id
 * MAINFORM_MESSAGEINFO and the window in MainHandle. Until MainHandle is set to a non-zero window,
 * every call is dropped silently.
 */
using MediaWatchService.AppTray;
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// 传递消息类
    /// </summary>
    public class MessageInfoClass
    {
        /// <summary>
        /// 主窗口句柄
        /// </summary>
        public static IntPtr MainHandle = IntPtr.Zero;

        /// <summary>
        /// 向主窗口发送消息的类型
        /// </summary>
        public const int MAINFORM_MESSAGEINFO = 0x0BB9;

        /// <summary>
        /// 处理流程消息类型
        /// </summary>
        public const int TYPE_PROCDES = 1;

        /// <summary>
        /// 窗口播放控制消息
        /// </summary>
        public const int TYPE_PLAYER = 2;

        /// <summary>
        /// 服务器下载信息消息
        /// </summary>
        public const int TYPE_SERVERDOWNINFO = 3;

        /// <summary>
        /// 播放器指令消息
        /// </summary>
        public const int TYPE_PLAYERCMD = 4;

        /// <summary>
        /// Each level reuses a type constant: Error is 1, Alarm is 2 and Refresh is 4.
        /// TYPE_SERVERDOWNINFO (3) has no level, so it can only be sent through the int overload.
        /// </summary>
        public enum LogLevel { Error = TYPE_PROCDES, Alarm = TYPE_PLAYER, Refresh = TYPE_PLAYERCMD }
        /// <summary>
        /// Casts the level to its int value and forwards it, so a LogLevel call and an int call
        /// with the same code produce the same message.
        /// </summary>
        public static void PostSelfMessage(LogLevel Level, string Info) { PostSelfMessage((int)Level, Info); }

        public int MessType;
        public DateTime Dt;
        public string MessageText;

        /// <summary>
        /// 发送Windows消息
        /// </summary>
        /// <param name="hwnd">接收消息的窗体句柄</param>
        /// <param name="wMsg">消息类型</param>
        /// <param name="wParam">参数类型</param>
        /// <param name="lParam">参数类型</param>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// 发送自身消息
        /// </summary>
        /// <param name="MInfo"></param>
        private static void PostSelfMessage(MessageInfoClass MInfo)
        {
            if (MainHandle != IntPtr.Zero && MInfo!=null)
            {
                GCHandle gc = GCHandle.Alloc(MInfo);
                SendMessage(MainHandle, MAINFORM_MESSAGEINFO, (IntPtr)gc, IntPtr.Zero);
            }
        }

        /// <summary>
        /// 发Windows自身消息
        /// </summary>
        /// <param name="InfoType"></param>
        /// <param name="Info"></param>
        public static void PostSelfMessage(int InfoType, string Info)
        {
            MessageInfoClass MInfo = new MessageInfoClass();
            MInfo.Dt = DateTime.Now;
            MInfo.MessType = InfoType;
            MInfo.MessageText = Info;
            // When no main window is registered, the object is built but never sent.
            if (MainHandle != IntPtr.Zero && MInfo != null)
            {
                // wParam carries a GCHandle to the object, not the object itself, so the receiver
                // needs GCHandle.FromIntPtr to reach the text. Win32 SendMessage does not return
                // until the window procedure has processed the message, so a worker thread calling
                // here waits for the UI thread.
                GCHandle gc = GCHandle.Alloc(MInfo);
                SendMessage(MainHandle, MAINFORM_MESSAGEINFO, (IntPtr)gc, IntPtr.Zero);
            }
        }
    }
}

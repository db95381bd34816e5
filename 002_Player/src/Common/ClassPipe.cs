/*
 * Carries XML documents between processes over a Windows named pipe, framing each one as a
 * four-byte length followed by the saved XML bytes. The constructor creates the server end of the
 * pipe. Setting Listened to true starts a background thread that accepts one client at a time,
 * reads one framed document, hands it to the global message dispatcher and disconnects. Setting
 * Listened to false wakes and stops that thread. Senders use the static SendProData, which turns a
 * protocol object into XML and writes it as one frame to the named pipe. SendData and ReadPipeInfo
 * must keep the same frame layout.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using System.IO;
using System.Diagnostics;
using Player.Protocol;
namespace Player.Common
{
    /// <summary>
    /// 管道类
    /// </summary>
    public class ClassPipe
    {

        #region 操作API定义

        #region 常量
        /// <summary>
        /// Win32 flag and error values passed to, or compared against, the kernel32 calls below;
        /// the server end is a duplex byte-mode pipe in blocking (wait) mode.
        /// </summary>
        private const uint PIPE_ACCESS_DUPLEX = 0x00000003;
        private const uint PIPE_TYPE_BYTE = 0x00000000;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint PIPE_READMODE_MESSAGE = 0x00000002;
        private const uint PIPE_TYPE_MESSAGE = 0x00000004;
        private const uint PIPE_WAIT = 0x00000000;
        private const uint PIPE_UNLIMITED_INSTANCES = 255;
        private const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// This code and ERROR_NO_DATA are the last-error values that PipeProcess still treats as a
        /// usable connection when ConnectNamedPipe returns false.
        /// </summary>
        private const ulong ERROR_PIPE_CONNECTED = 535;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint GENERIC_READ = 0x80000000;
        private const uint OPEN_EXISTING = 0x00000003;
        private const ulong ERROR_PIPE_BUSY = 231;
        private const ulong ERROR_NO_DATA = 232;
        #endregion

        #region 架构
        // 以下為相關 Windows API
        [StructLayout(LayoutKind.Sequential)]
        private class SECURITY_ATTRIBUTES
        {

        }
        [StructLayout(LayoutKind.Sequential)]
        private class OVERLAPPED
        {

        }
        #endregion

        #region 流程API
        /// <summary>
        /// Opens the client end of an existing pipe by name; it is used for sending and for the
        /// wake-up connection made when listening stops.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFile(String lpFileName,
          UInt32 dwDesiredAccess,
          UInt32 dwShareMode,
          SECURITY_ATTRIBUTES attr,
          UInt32 dwCreationDisposition,
          UInt32 dwFlagsAndAttributes,
          UInt32 hTemplateFile);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateNamedPipe(String lpName,
          uint dwOpenMode,
          uint dwPipeMode,
          uint nMaxInstances,
          uint nOutBufferSize,
          uint nInBufferSize,
          uint nDefaultTimeOut,
                  IntPtr pipeSecurityDescriptor
                );
        /// <summary>
        /// It is only ever called with a null OVERLAPPED, so it blocks the listening thread until a
        /// client connects.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ConnectNamedPipe(IntPtr hHandle,
          OVERLAPPED lpOverlapped);
        /// <summary>
        /// It is called with no overlapped structure, so each read blocks until some data arrives
        /// or the read fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ReadFile(
                 IntPtr hHandle,       // handle to file
                 byte[] lpBuffer,      // data buffer
                 uint nNumberOfBytesToRead, // number of bytes to read
                 ref uint lpNumberOfBytesRead, // number of bytes read
                 IntPtr lpOverlapped    // overlapped buffer );
           );
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteFile(
                  IntPtr hHandle,        // handle to file
                  byte[] lpBuffer,       // data buffer
                  uint nNumberOfBytesToWrite,  // number of bytes to write
                  ref uint lpNumberOfBytesWritten, // number of bytes written
                  IntPtr lpOverlapped    // overlapped buffer );
                  );
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean FlushFileBuffers(IntPtr hHandle);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean DisconnectNamedPipe(IntPtr hHandle);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean SetNamedPipeHandleState(IntPtr hHandle, ref uint mode, IntPtr cc, IntPtr cd);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WaitNamedPipe(
               string name,
                      int timeout
                      );

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean CloseHandle(IntPtr hHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetLastError();
        #endregion

        #endregion
        /// <summary>
        /// 管道名称
        /// </summary>
        String m_PipeName;
        /// <summary>
        /// 管道句柄
        /// </summary>
        IntPtr m_HPipe;
        /// <summary>
        /// 管道侦听线程
        /// </summary>
        private System.Threading.Thread m_ReadThread;
        /// <summary>
        /// 侦听开关
        /// </summary>
        volatile bool ReadFlag = true;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="PipeName"></param>
        public ClassPipe(String PipeName)
        {
            // The pipe allows at most two instances, with 64 KB in and out buffers and a 150 ms
            // default wait timeout. Because it is a byte-mode pipe, one frame can arrive split
            // over several reads, and ReadPipeInfo loops to handle that.
            m_HPipe = CreateNamedPipe(PipeName, PIPE_ACCESS_DUPLEX,
                  PIPE_TYPE_BYTE | PIPE_WAIT,
                  2, 1024 * 64, 1024 * 64, 150, IntPtr.Zero);
            // m_PipeName is set only when creation succeeded, and it is the marker that Listened
            // checks.
            if (m_HPipe.ToInt32() != INVALID_HANDLE_VALUE)
            {
                m_PipeName = PipeName;
            }
        }
        /// <summary>
        /// 析构函数
        /// </summary>
        ~ClassPipe()
        {
            // m_HPipe is closed only here, when the object is finalized.
            if (m_HPipe.ToInt32() != INVALID_HANDLE_VALUE)
            {
                CloseHandle(m_HPipe);
            }
        }

        #region 管道处理
        /// <summary>
        /// 管道数据处理
        /// </summary>
        private void PipeProcess()
        {
            // ReadFlag is checked only between connections, because ConnectNamedPipe blocks
            // until a client arrives (Listened = false connects once to wake it).
            while (ReadFlag )
            {
                try
                {
                    bool connected = false;
                    // Each connection carries one message: it is read, passed on with code 1025,
                    // and then the pipe is disconnected so the next client can connect. A client
                    // that came before the call makes it return false with ERROR_PIPE_CONNECTED
                    // (ERROR_NO_DATA once it has closed), yet it is connected and is read too.
                    connected = ConnectNamedPipe(m_HPipe, null);
                    // The error is read at once because later calls could overwrite the last-error
                    // value captured through SetLastError.
                    ulong error = connected ? 0 : (ulong)Marshal.GetLastWin32Error();
                    if (connected || error == ERROR_PIPE_CONNECTED || error == ERROR_NO_DATA)
                    {
                        // A failed, short or unparsable read gives null; that message is dropped,
                        // but the client is still disconnected below.
                        XmlDocument doc = ReadPipeInfo(m_HPipe);
                        if (doc != null)
                            GlobeInstances.MessageDealInstance().PeekMessage(doc, MessageDeal.WM_RECEIVE_PIPEMSG);
                        // Without this disconnect, ConnectNamedPipe cannot accept the next client
                        // on this pipe instance.
                        DisconnectNamedPipe(m_HPipe);
                    }
                }
                catch (Exception e)
                {
                    // An exception drops this message only; later commands are still received.
                    Console.Write(e.Message);
                }
            }
        }

        /// <summary>
        /// 接收检测数据
        /// </summary>
        /// <param name="HPipe"></param>
        /// <returns></returns>
        XmlDocument ReadPipeInfo(IntPtr HPipe)
        {
            try
            {
                // The frame header is four bytes holding the body length in BitConverter byte
                // order, which SendData writes the same way.
                byte[] buf = new byte[4];//返回的字节数
                uint cbRead = 0;
                if (ReadFile(HPipe, buf, 4, ref cbRead, IntPtr.Zero) == true)
                {
                    // A header shorter than four bytes is treated as no message.
                    if (cbRead != 4)
                        return null;
                    System.UInt32 len = BitConverter.ToUInt32(buf, 0);// 接收到的数据长度
                    MemoryStream stream = new MemoryStream();
                    byte[] abData = new byte[1024 * 64];
                    uint total = 0;
                    // Reads in chunks of up to 64 KB until the declared length is reached; for a
                    // length of 100000 it asks for 65536 bytes, then 34464.
                    while (total < len)
                    {
                        uint toRead = Math.Min((uint)abData.Length, len - total);
                        cbRead = 0;
                        // A failed read or a zero-byte read before the full length ends the
                        // message with null instead of looping without progress.
                        if (ReadFile(HPipe, abData, toRead, ref cbRead, IntPtr.Zero) != true || cbRead == 0)
                            return null;
                        stream.Write(abData, 0, (int)cbRead);
                        total += cbRead;
                    }
                    // The stream is rewound because writing left the position at the end, and Load
                    // must read from the start.
                    stream.Position = 0;
                    XmlDocument xmldoc = new XmlDocument();
                    // With no resolver, external references inside the received XML are not
                    // fetched while it is loaded.
                    xmldoc.XmlResolver = null;
                    xmldoc.Load(stream);
                    return xmldoc;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, including malformed XML, is logged and turned into null.
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelWaring, "ReadPipeInfo管道读文件失败" + ex.Message + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="PipeName"></param>
        /// <param name="xmldoc"></param>
        /// <returns></returns>
        static bool SendData(String PipeName, XmlDocument xmldoc)
        {
            // Share mode 0 with OPEN_EXISTING; the open fails, and false is returned, when the
            // pipe does not exist or no instance is free.
            IntPtr clientHPipe = CreateFile(PipeName, GENERIC_READ | GENERIC_WRITE,
                0, null, OPEN_EXISTING,
                FILE_ATTRIBUTE_NORMAL, 0);
            if (clientHPipe.ToInt32() != INVALID_HANDLE_VALUE)
            {
                try
                {
                    System.IO.MemoryStream stream = new System.IO.MemoryStream();
                    xmldoc.Save(stream);
                    // The length excludes the four header bytes, so a 300-byte document gives a
                    // 304-byte frame whose header reads 300.
                    int len = (int)stream.Length;
                    byte[] lenBytes = System.BitConverter.GetBytes(len);
                    byte[] data = new byte[len + 4];//数据包大小
                    System.Array.Copy(lenBytes, 0, data, 0, 4);//设置数据长度
                    // The stream is rewound because Save leaves the position at the end.
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    stream.Read(data, 4, len);
                    uint cbWritten = 0;
                    // The whole frame goes in one write, and the result is WriteFile's success
                    // flag.
                    return WriteFile(clientHPipe, data, (uint)data.Length, ref cbWritten, IntPtr.Zero);
                }
                catch
                {
                    return false;
                }
                finally
                {
                    // The client handle is closed on every path once it has been opened, including
                    // after an exception.
                    CloseHandle(clientHPipe);
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Converts the object with its ObjectToXml and sends it; if that returns null, nothing is
        /// sent and the result is false.
        /// </summary>
        public static bool SendProData(String PipeName, ProtocolSendBase Data)
        {
            XmlDocument xmldoc = Data.ObjectToXml();
            if (xmldoc != null)
            {
                return SendData(PipeName, xmldoc);    
            }
            return false;

        }
        #endregion
        #region 属性
        /// <summary>
        /// 侦听状态
        /// </summary>
        public bool Listened
        {
            get
            {
                // Reports only whether a thread reference is held: true from start until a stop
                // has finished.
                return m_ReadThread != null;
            }
            set
            {
                // Starting while already listening, or stopping while already stopped, does
                // nothing; without a created pipe nothing starts.
                if (m_ReadThread == null)
                {
                    if (value == true && m_PipeName != null)
                    {
                        // ReadFlag is reset before starting, so a flag left false by an earlier
                        // stop does not end the new loop at once.
                        ReadFlag = true;
                        m_ReadThread = new Thread(new ThreadStart(PipeProcess));
                        // The thread runs in the background so that a listening thread does not
                        // keep the process alive on exit.
                        m_ReadThread.IsBackground = true;
                        m_ReadThread.Start();
                    }
                }
                else
                {
                    if (value == false)
                    {
                        ReadFlag = false;
                        // ReadFlag is rechecked only after a connection ends: one connection to
                        // the own pipe wakes the thread, and Join waits until PipeProcess returns.
                        CloseHandle(CreateFile(m_PipeName, GENERIC_READ | GENERIC_WRITE, 0, null, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, 0));
                        m_ReadThread.Join();
                        m_ReadThread.Abort();
                        // The reference is cleared so Listened reads false and a later set to true
                        // can start a fresh thread.
                        m_ReadThread= null;
                    }
                }
            }
        }
        #endregion
    }

    
}

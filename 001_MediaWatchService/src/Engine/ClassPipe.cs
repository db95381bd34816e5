/*
 * Runs a named-pipe server that receives XML messages, each framed as a four-byte length followed
 * by that many bytes of XML. The constructor creates the pipe, and setting Listened to true starts
 * a background thread looping in PipeProcess. Each pass waits for a client, reads one frame
 * through ReadPipeInfo, hands the parsed document to the message dealer with WM_RECEIVE_PIPEMSG,
 * and disconnects. SendData and SendProData are the client side: they open an existing pipe by
 * name, write one frame and close the handle. Setting Listened to false clears ReadFlag and
 * connects once, so the blocked wait returns and the loop ends.
 */
using System;
using System.Xml;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using MediaWatchService.ClientProtocol;
using System.IO;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// 命名管道类
    /// </summary>
    public class ClassPipe
    {
        private const uint PIPE_ACCESS_DUPLEX = 0x00000003;
        private const uint PIPE_TYPE_BYTE = 0x00000000;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint PIPE_READMODE_MESSAGE = 0x00000002;
        private const uint PIPE_TYPE_MESSAGE = 0x00000004;
        private const uint PIPE_WAIT = 0x00000000;
        private const uint PIPE_UNLIMITED_INSTANCES = 255;
        private const int INVALID_HANDLE_VALUE = (-1);
        private const ulong ERROR_PIPE_CONNECTED = 535;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint GENERIC_READ = 0x80000000;
        private const uint OPEN_EXISTING = 3;
        private const ulong ERROR_PIPE_BUSY = 231;
        private const ulong ERROR_NO_DATA = 232;
        /// <summary>
        /// 1024 * 64 = 65536 bytes; it sets both pipe buffer sizes and is also the largest payload
        /// length ReadPipeInfo accepts.
        /// </summary>
        private const uint PIPE_BUFFER_SIZE = 1024 * 64;

        /// <summary>
        /// Passed only as null, so CreateFile receives a null security-attributes pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SecurityAttributes
        {
        }

        /// <summary>
        /// Passed only as null, so ConnectNamedPipe runs synchronously and blocks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class Overlapped
        {
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            SecurityAttributes attr, uint dwCreationDisposition, uint dwFlagsAndAttributes, uint hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateNamedPipe(string lpName, uint dwOpenMode, uint dwPipeMode,
            uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize,
            uint nDefaultTimeOut, IntPtr pipeSecurityDescriptor);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ConnectNamedPipe(IntPtr hHandle, Overlapped lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ReadFile(IntPtr hHandle, byte[] lpBuffer, uint nNumberOfBytesToRead,
            ref uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteFile(IntPtr hHandle, byte[] lpBuffer, uint nNumberOfBytesToWrite,
            ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FlushFileBuffers(IntPtr hHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DisconnectNamedPipe(IntPtr hHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetNamedPipeHandleState(IntPtr hHandle, ref uint mode, IntPtr cc, IntPtr cd);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WaitNamedPipe(string name, int timeout);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetLastError();

        /// <summary>
        /// Stays null when pipe creation fails, and the Listened setter then refuses to start the
        /// reader.
        /// </summary>
        private string m_PipeName = null;

        private IntPtr m_HPipe;

        private Thread m_ReadThread = null;
        /// <summary>
        /// Volatile so the reader thread sees the false written by the Listened setter on another
        /// thread.
        /// </summary>
        private volatile bool ReadFlag = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ClassPipe(string PipeName)
        {
            // Byte-type blocking pipe with at most 2 instances, 64 KB buffers and a 150 ms default
            // timeout; messages are delimited by the length prefix, not by pipe message
            // boundaries.
            m_HPipe = CreateNamedPipe(PipeName, PIPE_ACCESS_DUPLEX, PIPE_TYPE_BYTE | PIPE_WAIT,
                2, PIPE_BUFFER_SIZE, PIPE_BUFFER_SIZE, 150, IntPtr.Zero);
            // The handle is compared as a 32-bit value against -1, the failure result of
            // CreateNamedPipe.
            if (m_HPipe.ToInt32() != INVALID_HANDLE_VALUE)
            {
                m_PipeName = PipeName;
            }
        }

        ~ClassPipe()
        {
            if (m_HPipe.ToInt32() != INVALID_HANDLE_VALUE)
            {
                CloseHandle(m_HPipe);
            }
        }

        /// <summary>
        /// 管道处理线程的委托.
        /// </summary>
        private void PipeProcess()
        {
            while (ReadFlag)
            {
                try
                {
                    // Blocks until a client connects because the pipe was created with PIPE_WAIT.
                    // A client that came before the call makes it fail with ERROR_PIPE_CONNECTED
                    // (ERROR_NO_DATA once it has closed), but that client is connected as well.
                    bool nRet = ConnectNamedPipe(m_HPipe, null);
                    // The import sets SetLastError, so GetLastWin32Error returns the code saved
                    // right after the call; on success the code is forced to 0.
                    ulong nErr = nRet ? 0 : (ulong)Marshal.GetLastWin32Error();
                    if (nRet || nErr == ERROR_PIPE_CONNECTED || nErr == ERROR_NO_DATA)
                    {
                        XmlDocument doc = ReadPipeInfo(m_HPipe);
                        if (doc != null)
                            GlobeInstances.MessageDealInstance().PeekMessage(doc, MessageDeal.WM_RECEIVE_PIPEMSG);
                        // Disconnecting frees this single pipe instance so the next loop pass can
                        // accept another client; it runs even when the read returned null.
                        DisconnectNamedPipe(m_HPipe);
                    }
                }
                catch (Exception err)
                {
                    // An exception drops this message only; the loop goes on with the next client.
                    Console.Write(err.Message);
                }
            }
        }

        /// <summary>
        /// 从管道句柄中读取相应的管道数据并以XML形式返回
        /// </summary>
        private XmlDocument ReadPipeInfo(IntPtr HPipe)
        {
            try
            {
                byte[] bytes = new byte[4];
                uint dwByteRead = 0;
                // 读取4个字节，表示数据长度
                if (ReadFile(HPipe, bytes, 4, ref dwByteRead, IntPtr.Zero))
                {
                    if (dwByteRead != 4)
                        return null;
                    // The prefix is read in machine byte order; for example, a 300-byte payload
                    // arrives as 2C 01 00 00 and decodes to 300.
                    uint dataSize = BitConverter.ToUInt32(bytes, 0);
                    // Any length above 65536 is rejected before the buffer is allocated.
                    if (dataSize > PIPE_BUFFER_SIZE)
                        return null;
                    // A zero length gives an empty buffer, and loading an empty stream throws,
                    // which the catch turns into null.
                    byte[] OutData = new byte[dataSize];
                    if (ReadFile(HPipe, OutData, dataSize, ref dwByteRead, IntPtr.Zero))
                    {
                        // A read that returns fewer bytes than the prefix announced drops the
                        // whole message.
                        if (dataSize != dwByteRead)
                            return null;
                        MemoryStream stream = new MemoryStream();
                        stream.Write(OutData, 0, (int)dataSize);
                        stream.Position = 0;
                        XmlDocument xmldoc = new XmlDocument();
                        // With no resolver, external entities and DTD references in the received
                        // XML are not fetched.
                        xmldoc.XmlResolver = null;
                        xmldoc.Load(stream);
                        return xmldoc;
                    }
                }
                return null;
            }
            catch
            {
                // Every failure, including malformed XML, returns null, and PipeProcess then skips
                // dispatch.
                return null;
            }
        }

        /// <summary>
        /// 向相应的管道用XML形式发送数据
        /// </summary>
        public static bool SendData(string PipeName, XmlDocument xmldoc)
        {
            // Share mode 0 and OPEN_EXISTING: the call fails when the pipe does not exist or no
            // instance is free, and the method then returns false without waiting.
            IntPtr HPipe = CreateFile(PipeName,
                GENERIC_READ | GENERIC_WRITE,
                0, null, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, 0);
            if (HPipe.ToInt32() != INVALID_HANDLE_VALUE)
            {
                try
                {
                    MemoryStream stream = new MemoryStream();
                    xmldoc.Save(stream);
                    // 将长度写入字节组4个字节
                    int nLen = (int)stream.Length;
                    // GetBytes of an int yields exactly 4 bytes in machine order, matching the
                    // ToUInt32 read on the receiving side.
                    byte[] conLen = BitConverter.GetBytes(nLen);
                    // 将数据写入字节数组
                    byte[] InData = new byte[nLen + 4];
                    Array.Copy(conLen, 0, InData, 0, 4);
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(InData, 4, nLen);
                    uint dwBytesWrite = 0;
                    // The result is WriteFile's success flag for the whole frame.
                    return WriteFile(HPipe, InData, (uint)InData.Length, ref dwBytesWrite, IntPtr.Zero);
                }
                catch
                {
                    return false;
                }
                finally
                {
                    // Runs on every path once the handle has been opened, including after an
                    // exception.
                    CloseHandle(HPipe);
                }
            }
            return false;
        }

        /// <summary>
        /// Serializes the protocol object first; a null document returns false without opening the
        /// pipe.
        /// </summary>
        public static bool SendProData(string PipeName, ProtocolSendBase Data)
        {
            XmlDocument xmldoc = Data.ObjectToXml();
            if (xmldoc != null)
            {
                return SendData(PipeName, xmldoc);
            }
            return false;
        }

        /// <summary>
        /// Setting true starts the reader only when none exists and the pipe was created. Setting
        /// false clears the flag, connects to the pipe once to wake a reader waiting in
        /// ConnectNamedPipe, and joins the thread.
        /// </summary>
        public bool Listened
        {
            get
            {
                // Reports whether a reader thread exists, not whether the pipe is connected.
                return m_ReadThread != null;
            }
            set
            {
                if (m_ReadThread == null)
                {
                    // A true value is ignored when a reader already runs or the pipe name was
                    // never set.
                    if (value == true && m_PipeName != null)
                    {
                        ReadFlag = true;
                        m_ReadThread = new Thread(PipeProcess);
                        m_ReadThread.IsBackground = true;
                        m_ReadThread.Start();
                    }
                }
                else if (value == false)
                {
                    ReadFlag = false;
                    // The throwaway connection makes the reader's ConnectNamedPipe return; its
                    // read fails once the handle is closed, and the loop then sees ReadFlag false.
                    CloseHandle(CreateFile(m_PipeName, GENERIC_READ | GENERIC_WRITE, 0, null, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, 0));
                    m_ReadThread.Join();
                    m_ReadThread.Abort();
                    // Clearing the thread lets a later true value start a new reader on the same
                    // pipe.
                    m_ReadThread = null;
                }
            }
        }
    }
}

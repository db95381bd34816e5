using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
#if !PLAYER
using MediaWatchService.ServerProtocol;
#endif

#if PLAYER
namespace Player.Common
#else
namespace MediaWatchService.Engine
#endif
{
    /// <summary>
    /// Machine facts, the own time format, MD5 and file helpers. This file is compiled into the
    /// Player too (as part of ToolFuns), so both programs compute the same times and screen codes.
    /// Memory and CPU figures come from Mono's performance counters (no WMI).
    /// </summary>
#if PLAYER
    public partial class ToolFuns
#else
    public class CommonTools
#endif
    {
        /// <summary>
        /// Format of every Head/SendTime and of the times in the channel and programme files.
        /// </summary>
        private const string OWN_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

#if !PLAYER
        public class IdOrder
        {
            public long Id;
            public int Order;
        }

        /// <summary>
        /// The ids sorted by their Order, the first to run first.
        /// </summary>
        public static List<long> IdToOrder(List<IdOrder> idOrderList)
        {
            return idOrderList.OrderBy(io => io.Order).Select(io => io.Id).ToList();
        }
#endif

        /// <summary>
        /// MD5 of the UTF-8 bytes as 32 lower-case hex digits.
        /// </summary>
        public static string ToMd5HashString(string source)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(source ?? string.Empty));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public static string TimeToStringOwn(DateTime time)
        {
            return time.ToString(OWN_TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text that is not in the own format gives DateTime.MinValue.
        /// </summary>
        public static DateTime StringToTimeOwn(string text)
        {
            DateTime time;
            if (DateTime.TryParseExact(text, OWN_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                return time;
            return DateTime.MinValue;
        }

        public static bool FindProcess(string exePath, ref Process findProc)
        {
            string fullPath = Path.GetFullPath(exePath.Replace('\\', Path.DirectorySeparatorChar));
            string name = Path.GetFileNameWithoutExtension(fullPath);
            foreach (Process proc in Process.GetProcesses())
            {
                try
                {
                    if (!string.Equals(proc.ProcessName, name, StringComparison.OrdinalIgnoreCase)
                        && !proc.ProcessName.StartsWith("mono", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // Under Mono the process is the runtime (named mono or mono-sgen), so the exe
                    // path is read from the process's command line.
                    string cmdLine = string.Format("/proc/{0}/cmdline", proc.Id);
                    IEnumerable<string> paths = File.Exists(cmdLine)
                        ? File.ReadAllText(cmdLine).Split('\0')
                        : new string[] { proc.MainModule.FileName };
                    foreach (string path in paths)
                    {
                        if (path.Length > 0 && string.Equals(Path.GetFullPath(path), fullPath, StringComparison.OrdinalIgnoreCase))
                        {
                            findProc = proc;
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    // A process that ended or is not ours to read is skipped.
                }
            }
            return false;
        }

        public static void DeleteDir(string dir)
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// The stable code of a screen: the same in the service's HardWare.xml and in the Player
        /// that plays on it.
        /// </summary>
        private static string ScreenCode(int index)
        {
            return ToMd5HashString(string.Format("{0}|{1}|{2}", MachineCode(), Screen.AllScreens[index].DeviceName, index));
        }

#if PLAYER
        /// <summary>
        /// The screen of this Player: Player plays on screen 0, Player1 on screen 1, Player2 on
        /// screen 2 (the primary screen where there are fewer screens).
        /// </summary>
        private static int PlayerScreenIndex()
        {
            string folder = Path.GetFileName(Application.StartupPath);
            int index;
            if (!int.TryParse(folder.Substring("Player".Length < folder.Length ? "Player".Length : folder.Length), out index)
                || index >= Screen.AllScreens.Length)
                index = Array.IndexOf(Screen.AllScreens, Screen.PrimaryScreen);
            return index;
        }

        public static void SysScreenSeriNo(ref string screenCode)
        {
            screenCode = ScreenCode(PlayerScreenIndex());
        }

#else
        public static void SysScreenSeriNos(ref List<ScreenInfo> screenList)
        {
            screenList = new List<ScreenInfo>();
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                Screen screen = Screen.AllScreens[i];
                ScreenInfo info = new ScreenInfo();
                info.ScreenName = screen.DeviceName;
                info.Guid = ScreenCode(i);
                info.Resolution = string.Format("{0}x{1}", screen.Bounds.Width, screen.Bounds.Height);
                info.ColorDepth = (short)screen.BitsPerPixel;
                screenList.Add(info);
            }
        }

        public static string NetIpAddress()
        {
            foreach (NetworkInterface ni in UpInterfaces())
            {
                foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        return ip.Address.ToString();
                }
            }
            return "127.0.0.1";
        }

        public static string SysMacAddress()
        {
            NetworkInterface ni = UpInterfaces().FirstOrDefault();
            return ni == null ? string.Empty : ni.GetPhysicalAddress().ToString();
        }

        public static string SysHostName()
        {
            return Environment.MachineName;
        }

        public static string SysOsVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// Total physical memory in MB.
        /// </summary>
        public static long SysMemorySize()
        {
            return MonoMemory("Total Physical Memory") / (1024 * 1024);
        }

        public static long DiskFreeSize(string driveRoot)
        {
            return new DriveInfo(driveRoot).AvailableFreeSpace;
        }

        public static long DiskTotalSize(string driveRoot)
        {
            return new DriveInfo(driveRoot).TotalSize;
        }

        public static int SysCpuCoreCount()
        {
            return Environment.ProcessorCount;
        }

        private static PerformanceCounter m_CpuCounter;

        /// <summary>
        /// CPU load in percent since the previous call.
        /// </summary>
        public static double SysCpuCounter()
        {
            if (m_CpuCounter == null)
            {
                m_CpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                m_CpuCounter.NextValue();
                System.Threading.Thread.Sleep(500);
            }
            return m_CpuCounter.NextValue();
        }

        /// <summary>
        /// The used share of the physical memory, e.g. "37.5%".
        /// </summary>
        public static string GetMemoryUtilization()
        {
            double total = MonoMemory("Total Physical Memory");
            double available = MonoMemory("Available Physical Memory");
            return string.Format("{0}%", Math.Round((1 - available / total) * 100, 2));
        }

        private static long MonoMemory(string counterName)
        {
            using (PerformanceCounter counter = new PerformanceCounter("Mono Memory", counterName))
                return counter.RawValue;
        }

        private static IEnumerable<NetworkInterface> UpInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(ni =>
                ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }
#endif

        private static string m_MachineCode;

        /// <summary>
        /// The machine code: MD5 of the host name and the MAC addresses of the network cards, worked
        /// out once (every message the Player sends carries a screen code derived from it).
        /// </summary>
        public static string MachineCode()
        {
            if (m_MachineCode == null)
            {
                string macs = string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                    .Where(ni => ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(ni => ni.GetPhysicalAddress().ToString()).OrderBy(m => m));
                m_MachineCode = ToMd5HashString(Environment.MachineName + "|" + macs);
            }
            return m_MachineCode;
        }
    }
}

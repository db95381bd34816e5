using System.Windows.Forms;
using System.IO;

#if PLAYER
namespace Player.Common
#else
namespace MediaWatchService.Engine
#endif
{
    public class GlobeVar
    {
        private const string CHN_ROOT_PATHNAME = "chn";
        private const string ITM_ROOT_PATHNAME = "itm";
        private const string RAW_ROOT_PATHNAME = "raw";
        private const string CMD_ROOT_PATHNAME = "cmd";

        /// <summary>
        /// 获取频道缓存文件的根路径
        /// </summary>
        public static string ChnRootPath
        {
            get
            {
                // Each cache folder sits beside the application folder, one level above the
                // startup path.
                string sRootPath = string.Format("{0}/../{1}/",
                    Application.StartupPath, CHN_ROOT_PATHNAME);
                // The folder is created on first use, so callers can write to the returned path
                // straight away.
                if (!Directory.Exists(sRootPath))
                    Directory.CreateDirectory(sRootPath);
                return sRootPath;
            }
        }

        /// <summary>
        /// 获取素材缓存文件的根路径
        /// </summary>
        public static string ItemRootPath
        {
            get
            {
                string sRootPath = string.Format("{0}/../{1}/",
                    Application.StartupPath, ITM_ROOT_PATHNAME);
                if (!Directory.Exists(sRootPath))
                    Directory.CreateDirectory(sRootPath);
                return sRootPath;
            }
        }

        /// <summary>
        /// 获取素材下载临时文件的根路径
        /// </summary>
        public static string RawRootPath
        {
            get
            {
                string sRootPath = string.Format("{0}/../{1}/",
                    Application.StartupPath, RAW_ROOT_PATHNAME);
                if (!Directory.Exists(sRootPath))
                    Directory.CreateDirectory(sRootPath);
                return sRootPath;
            }
        }

        /// <summary>
        /// 获取执行指令文件的根路径
        /// </summary>
        public static string CmdRootPath
        {
            get
            {
                // The path ends in a slash, so callers append file names such as cmd-<id>.xml
                // directly.
                string sRootPath = string.Format("{0}/../{1}/",
                    Application.StartupPath, CMD_ROOT_PATHNAME);
                if (!Directory.Exists(sRootPath))
                    Directory.CreateDirectory(sRootPath);
                return sRootPath;
            }
        }
    }
}

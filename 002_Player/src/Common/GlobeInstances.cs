/*
 * Keeps one shared instance of each Player service and creates it when its accessor is first
 * called. InitGlobeInstance creates the two loggers first, then the message handler and the event
 * dealer, and the pipe last. LocalXmlDeal and HotKeySet are not created there, only on first use.
 * Each accessor only checks for null and then creates the instance.
 */
using System.Windows.Forms;

namespace Player.Common
{
    /// <summary>
    /// Holds lazily created shared singletons. InitGlobeInstance runs on the UI thread, so the
    /// MessageDeal handle that pipe messages are invoked through belongs to that thread.
    /// </summary>
    public class GlobeInstances
    {
        private static ClassPipe _ClassPipe = null;
        private static MessageDeal _MessageDeal = null;
        private static AppLoger _AppLoger = null;
        private static PlayLoger _PlayLoger = null;
        private static EventDealer _EventDealer = null;
        private static LocalXmlDeal _LocalXmlDeal = null;
        private static HotKeySet _HotKeySet = null;

        public static void InitGlobeInstance()
        {
            LoggerInstance();
            PlayLogerInstance();
            MessageDealInstance();
            EventDealerInstance();
            PipeInstance();
        }

        public static ClassPipe PipeInstance()
        {
            // The pipe name is read from AppConfig once, when the pipe is created. A later change
            // to PipeName does not affect the existing pipe.
            if (_ClassPipe == null) _ClassPipe = new ClassPipe(AppConfig.Instace().PipeName);
            return _ClassPipe;
        }
        public static MessageDeal MessageDealInstance()
        {
            if (_MessageDeal == null) _MessageDeal = new MessageDeal();
            return _MessageDeal;
        }
        public static AppLoger LoggerInstance()
        {
            if (_AppLoger == null)
            {
                _AppLoger = new AppLoger();
                // The folder is relative to the executable's start-up path, for example "C:\App" +
                // "/Log" gives "C:\App/Log", which Windows accepts as a mixed-separator path.
                _AppLoger.SetLogDir(Application.StartupPath + "/Log");
            }
            return _AppLoger;
        }
        /// <summary>
        /// 播放日志：每个页面一行
        /// </summary>
        public static PlayLoger PlayLogerInstance()
        {
            if (_PlayLoger == null)
            {
                _PlayLoger = new PlayLoger();
                // Play logs go to their own folder next to Log, so the page-by-page play records
                // stay apart from the application log.
                _PlayLoger.SetLogDir(Application.StartupPath + "/PlayLog");
            }
            return _PlayLoger;
        }
        public static EventDealer EventDealerInstance()
        {
            if (_EventDealer == null) _EventDealer = new EventDealer();
            return _EventDealer;
        }
        public static LocalXmlDeal LocalXmlDealInstance()
        {
            if (_LocalXmlDeal == null) _LocalXmlDeal = new LocalXmlDeal();
            return _LocalXmlDeal;
        }
        public static HotKeySet HotKeySetInstance()
        {
            if (_HotKeySet == null) _HotKeySet = new HotKeySet();
            return _HotKeySet;
        }
    }
}

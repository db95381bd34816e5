/*
 * Holds the program-wide shared objects in static fields, each built by its accessor on first call
 * and returned from then on. InitGlobeInstance builds nine of the twelve up front, logger first;
 * the item downloader, heart dealer and command cache are built only when first requested. Several
 * constructors get folders under the startup path, and the pipe takes its name from AppConfig,
 * which must be usable by then.
 */
using System.Windows.Forms;
using MediaWatchService.ServerProtocol;


namespace MediaWatchService.Engine
{
    public class GlobeInstances
    {
        private static ClassPipe _ClassPipe = null;
        private static MessageDeal _MessageDeal = null;
        private static AppLoger _AppLoger = null;      
        private static HttpDownLoadEx _HttpDownLoadEx = null;
        private static HttpDownLoadEx _HttpDownLoadItemEx = null;
        private static EventDealer _EventDealer = null;
        private static SessionData _SessionData = null;
        private static PlayerSession _PlayerSession = null;
        private static ServerHeartDealer _HeartDealer = null;
        private static CommandCache _CommandCache = null;
        private static EventDispath _EventDispath = null;
        private static ContineDownXml _ContineDownXml = null;

        /// <summary>
        /// The logger comes first, so its log directory is set before any other object is
        /// constructed.
        /// </summary>
        public static void InitGlobeInstance()
        {
            LoggerInstance();
            MessageDealInstance();
            PipeInstance();
            HttpDownInstance();
            SessionDataInstance();
            EventDealerInstance();
            PlayerSessionInstance();
            EventDispathInstance();
            ContineDownXmlInstance();

        }

        public static ClassPipe PipeInstance()
        {
            if (_ClassPipe == null)
            {
                // The name is read once; later config changes leave an existing pipe as it is.
                _ClassPipe = new ClassPipe(AppConfig.Instance().PipeName);
            }
            return _ClassPipe;
        }
        public static MessageDeal MessageDealInstance()
        {
            if (_MessageDeal == null)
            {
                _MessageDeal = new MessageDeal();                
            }
            return _MessageDeal;
        }
        public static AppLoger LoggerInstance()
        {
            if (_AppLoger == null)
            {
                _AppLoger = new AppLoger();
                // Logs go to the Log folder under the startup folder.
                _AppLoger.SetLogDir(Application.StartupPath + "/Log");            
            }
            return _AppLoger;
        }
        public static HttpDownLoadEx HttpDownInstance()
        {
            if (_HttpDownLoadEx == null)
            {
                _HttpDownLoadEx = new HttpDownLoadEx();
                // Init runs once, at creation, with the HttpTemp folder.
                _HttpDownLoadEx.Init(Application.StartupPath + "/HttpTemp");
            }
            return _HttpDownLoadEx;
        }

        public static HttpDownLoadEx HttpDownItemInstance()
        {
            if (_HttpDownLoadItemEx == null)
            {
                // A second, separate downloader with its own HttpItemTemp folder, so its files
                // stay apart from the general one.
                _HttpDownLoadItemEx = new HttpDownLoadEx();
                _HttpDownLoadItemEx.Init(Application.StartupPath + "/HttpItemTemp");
            }
            return _HttpDownLoadItemEx;
        }

        public static EventDealer EventDealerInstance()
        {
            if (_EventDealer == null) _EventDealer = new EventDealer();
            return _EventDealer;
        }
        public static SessionData SessionDataInstance()
        {
            if (_SessionData == null) _SessionData = new SessionData();
            return _SessionData;
        }
        public static PlayerSession PlayerSessionInstance()
        {
            if (_PlayerSession == null) _PlayerSession = new PlayerSession();
            return _PlayerSession;
        }

        public static ServerHeartDealer HeartDealerInstance()
        {
            // Not built by InitGlobeInstance; the first call here creates it.
            if (_HeartDealer == null) _HeartDealer = new ServerHeartDealer();
            return _HeartDealer;
        }
        public static CommandCache CommandCacheInstance()
        {
            if (_CommandCache == null) _CommandCache = new CommandCache();
            return _CommandCache;
        }
        public static EventDispath EventDispathInstance()
        {
            if (_EventDispath == null) _EventDispath = new EventDispath();
            return _EventDispath;
        }

        public static ContineDownXml ContineDownXmlInstance()
        {
            if (_ContineDownXml == null)
            {
                // Its folder, MuHttpTemp, goes to the constructor rather than to an Init call.
                _ContineDownXml = new ContineDownXml(Application.StartupPath + "/MuHttpTemp");
            }
            return _ContineDownXml;
        }
    }
}

/*
 * Holds shared constants: command state bytes, log format strings, the protocol version, play
 * types, protocol numbers 1001 to 1009, HTTP request return codes and two further numeric codes.
 */
namespace MediaWatchService.Engine
{
    class ConstDef
    {
        public const byte COMMAND_FAIL_STATE = 1;
        public const byte COMMAND_SUCESS_STATE = 0;
        /// <summary>
        /// Both formats take four positional arguments in the same order: Tid, screen number, pipe
        /// name and detail text.
        /// </summary>
        public const string RECEIVE_CLIENTPIPE_INFO = "Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}";
        public const string SEND_CLIENTPIPE_INFO = "Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}";
        public const string SERVER_ASK_INFO = "TID:{0},请求返回:{1},详细说明:{2}";
        public const string SERVER_PROTOCOL_VERSION = "1.0";

        public const int MEDIA_PLAYTYPE_NORMAL = 1;
        public const int MEDIA_PLAYTYPE_INSERT = 2;

        public const int PROTOCOL_HEARTBEAT = 1001;
        public const int PROTOCOL_PROJECTUPDATE = 1002;
        public const int PROTOCOL_STARTPLAY = 1003;
        public const int PROTOCOL_STOPPLAY = 1004;
        public const int PROTOCOL_INSERTMSG = 1005;
        public const int PROTOCOL_INSERTPROJECT = 1006;
        public const int PROTOCOL_STOPINSERTPROJECT = 1007;
        public const int PROTOCOL_STOPINSERTMSG = 1008;
        public const int PROTOCOL_CMD = 1009;

        /// <summary>
        /// Zero means success; each failure kind has its own negative code from -1 to -4.
        /// </summary>
        public const int SERVER_HTTPREQ_RETURN_OK = 0;
        public const int SERVER_HTTPREQ_RETURN_DISCONNECT = -1;
        public const int SERVER_HTTPREQ_RETURN_XMLERROR = -2;
        public const int SERVER_HTTPREQ_RETURN_TIDNOTFIND = -3;
        public const int SERVER_HTTPREQ_RETURN_UNKNOWERROR = -4;

        public const int ARRIVE_TERMINAL_COUNT = 2003;
        public const int LICENCE_EXPIRE = 2004;
    }
}

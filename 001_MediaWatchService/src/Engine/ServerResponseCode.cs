namespace MediaWatchService.Engine
{
    /// <summary>
    /// Result codes from server responses: 0 is success, 1xxx are request, login and session
    /// errors, and 2xxx are server-side failures. ReqHttpXmlPack also returns ConstDef
    /// SERVER_HTTPREQ_RETURN_* values for local failures, which are checked separately.
    /// </summary>
    public class ServerResponseCode
    {
        /// <summary>
        /// 请求返回成功
        /// </summary>
        public const int SUCCESS = 0;
        /// <summary>
        /// 协议格式错误
        /// </summary>
        public const int PROTOCOL_FORMAT_ERROR = 1001;
        /// <summary>
        /// 注册码不存在
        /// </summary>
        public const int LOGIN_REGISTER_CODE_NOT_EXISTS = 1002;
        /// <summary>
        /// 注册码验证码错误
        /// </summary>
        public const int LOGIN_MD5_ERROR = 1003;
        /// <summary>
        /// 会话超时
        /// </summary>
        public const int SESSION_TIMEOUT = 1004;
        /// <summary>
        /// 终端标识与会话不符
        /// </summary>
        public const int GUID_NOT_MATCH = 1005;
        /// <summary>
        /// 终端标识重复
        /// </summary>
        public const int TERMINAL_MARK_REPEAT = 1006;
        /// <summary>
        /// 该标识已用于其它授权码
        /// </summary>
        public const int GUID_REPEAT = 1007;
        /// <summary>
        /// 服务器内部故障
        /// </summary>
        public const int SERVER_INNER_ERROR = 2001;
        /// <summary>
        /// 数据库数据错误
        /// </summary>
        public const int DATABASE_DATA_ERROR = 2002;
        /// <summary>
        /// 达到最大注册许可
        /// </summary>
        public const int MAX_REGCOUNT = 2003;

    }
}

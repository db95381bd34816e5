namespace MediaWatchService.ServerProtocol
{
    /// <summary>
    /// 屏幕信息: one screen as TerminalRegisterReq and ScreenMsgUpReq send it (Screens/Screen
    /// {ScreenName, Guid, Resolution, ColorDepth}); Guid is the screen code.
    /// </summary>
    public class ScreenInfo
    {
        public string ScreenName;
        public string Guid;
        public string Resolution;
        public short ColorDepth;
    }
}

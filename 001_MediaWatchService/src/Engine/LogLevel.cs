#if PLAYER
namespace Player.Common
#else
namespace MediaWatchService.Engine
#endif
{
    /// <summary>
    /// Log levels in write order: AppLoger drops a message whose level is above WriteLevel, so the
    /// default LevelInfo writes everything. This file is compiled into the Player too.
    /// </summary>
    public enum LogLevel
    {
        LevelError,
        LevelWaring,
        LevelDebug,
        LevelInfo
    }
}

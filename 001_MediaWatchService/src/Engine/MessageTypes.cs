namespace MediaWatchService.Engine
{
    /// <summary>
    /// 主窗口消息类型, the values of MessageInfoClass.TYPE_PROCDES, TYPE_PLAYER and TYPE_SERVERDOWNINFO.
    /// </summary>
    public enum MessageTypes
    {
        PopMessageOfInfo = MessageInfoClass.TYPE_PROCDES,
        PopMessageOfImportant = MessageInfoClass.TYPE_PLAYER,
        PopMessageOfProgress = MessageInfoClass.TYPE_SERVERDOWNINFO
    }
}

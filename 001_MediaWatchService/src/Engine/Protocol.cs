/*
 * Names the pipe protocol numbers so that message handling can compare against names. The values
 * are kept only in ConstDef, so a change there changes these members as well.
 */
namespace MediaWatchService.Engine
{
    /// <summary>
    /// 管道协议号 (Head/Tid of a player message), the values of ConstDef.PROTOCOL_*.
    /// </summary>
    public enum Protocol
    {
        HeartBeatIndication = ConstDef.PROTOCOL_HEARTBEAT,
        ProjectUpdateInfoIndication = ConstDef.PROTOCOL_PROJECTUPDATE,
        StartPlayReq = ConstDef.PROTOCOL_STARTPLAY,
        StopPlayReq = ConstDef.PROTOCOL_STOPPLAY,
        InsertMsgReq = ConstDef.PROTOCOL_INSERTMSG,
        InsertProjectReq = ConstDef.PROTOCOL_INSERTPROJECT,
        StopInsertProjectReq = ConstDef.PROTOCOL_STOPINSERTPROJECT,
        StopInsertMsgReq = ConstDef.PROTOCOL_STOPINSERTMSG,
        LocalCmdReq = ConstDef.PROTOCOL_CMD
    }
}

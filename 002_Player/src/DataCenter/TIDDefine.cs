namespace Player.DataCenter
{
    /// <summary>
    /// Tids of the replies the Player sends over the pipe (C2S: client to service).
    /// </summary>
    public enum TIDDefine
    {
        TID_C2S_StartPlayReq = 1003,
        TID_C2S_StopPlayReq = 1004,
    }
}

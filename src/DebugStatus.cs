namespace keymanagerV2win
{
    /// <summary>
    /// Status of Logger.DebugLog.
    /// </summary>
    enum DebugStatus
    {
        START = 0,
        FINISH = 1,
    }
}

namespace keymanagerV2win
{
    /// <summary>
    /// Levels of KeyManagerCtrl's addLog.
    /// </summary>
    enum SKMLogLevels
    {
        Error = 2,
    }
}

/// <summary>
/// Log file choices for Logger.GetInstance.
/// </summary>
static class LoggerInitMessage
{
    /// <summary>Writes to the service's main log file, whose logger another class has already opened.</summary>
    public const string NotFirstInstance = "LanriLio.txt";
}

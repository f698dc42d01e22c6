/// <summary>
/// Log file names shared by the Hue client classes.
/// </summary>
static class LoggingConstants
{
    /// <summary>The Hue protocol's own log file (Logger.GetInstance's file name).</summary>
    public const string LogTag = "Hue.txt";
}

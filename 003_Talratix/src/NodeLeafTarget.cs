namespace Talratix
{
    /// <summary>
    /// What a device-definition leaf node describes.
    /// </summary>
    internal enum NodeLeafTarget
    {
        PVar,
        Command,
        CommandParam,
        CommandResult,
        ObjectElement,
    }
}

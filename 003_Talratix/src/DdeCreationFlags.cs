namespace Talratix
{
    /// <summary>
    /// Flags a device-definition leaf is created with.
    /// </summary>
    [System.Flags]
    internal enum DdeCreationFlags
    {
        None = 0,
        IsConfigLeaf = 1,
        IsCommandResultLeaf = 2,
    }
}

namespace Talratix
{
    /// <summary>
    /// A reason the cloud gives against renaming an app or device. The first three only warn
    /// (the rename may be forced); the others forbid it.
    /// </summary>
    enum NameChangeError
    {
        AppInUse,
        DeviceInUse,
        Shared,
        Published,
        NameInUse,
        LinkNameConflict
    }
}

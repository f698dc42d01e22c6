namespace Talratix
{
    /// <summary>
    /// Steps of the soft-device creation flow.
    /// </summary>
    internal enum SdeCreationStep
    {
        SelectDevice,
        SelectVersion,
        EditName,
        NotPossible,
        Exit,
    }
}

namespace Talratix
{
    /// <summary>
    /// Settings screen a protocol's connection instructions lead to.
    /// </summary>
    internal enum InstructionAction
    {
        None,
        Pairing,
        BluetoothSettings,
        LanSettings,
    }
}

/// <summary>
/// A subscription a LAN device holds, kept by DeviceClient under its key.
/// </summary>
sealed class SequencedEntry
{
}

/// <summary>
/// A peer a LAN device knows, indexed by DeviceClient both by name and by address.
/// </summary>
sealed class SequencedItem
{
}

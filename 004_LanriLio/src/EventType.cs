/// <summary>
/// Logger categories named by event source.
/// </summary>
internal enum EventType
{
    Socket
}

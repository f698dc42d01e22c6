internal partial class DeviceClient
{
    /// <summary>
    /// A piece of work a LAN device keeps in its work list.
    /// </summary>
    internal class WorkItem
    {
    }
}

/// <summary>
/// One of the session's syscall groups. Nothing in this source names the calls it serves (no
/// syscall name, listener or caller beyond the session's handler set), so it registers none.
/// </summary>
internal class FileWriteHandler : TokenValidator
{
    public FileWriteHandler(EdgeClient client) : base(client)
    {
    }
}

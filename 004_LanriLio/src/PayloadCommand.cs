/*
 * Reads a command string from the action data, keyed by a ResourceStrings lookup, and exposes it
 * read-only.
 */
using LanriLio.Bridge.Protocols;

internal class PayloadCommand : TargetedActionCommand {
    private string command;

    public PayloadCommand(InvokeProtocolActionCommand actionCommand, ActionCommandData data) : base(actionCommand, data)
    {
        Command = (string)data.Data[ResourceStrings.Lookup(9557)];
    }

    public string Command {
        get {
            return command;
        }
        private set {
            command = value;
        }
    }
}

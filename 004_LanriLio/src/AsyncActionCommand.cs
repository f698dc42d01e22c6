using System.Threading.Tasks;
using LanriLio.Bridge.Protocols;

/// <summary>
/// A protocol action answered by an async handler: CreateRequest runs the handler on this action
/// (the base CreateRequest, reached through a TargetedActionCommand reference, makes the empty
/// response the handler fills).
/// </summary>
internal class AsyncActionCommand : TargetedActionCommand
{
    public delegate Task<InvokeProtocolActionResponse> ActionHandler(TargetedActionCommand action);

    private readonly ActionHandler handler;

    public AsyncActionCommand(ActionHandler handler, InvokeProtocolActionCommand req, ActionCommandData act) : base(req, act)
    {
        this.handler = handler;
    }

    public new Task<InvokeProtocolActionResponse> CreateRequest() => handler(this);
}

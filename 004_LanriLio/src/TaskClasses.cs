/*
 * Wraps protocol action data into commands and batches, normalizes repeat counts, and builds
 * response objects from the stored request.
 */
using System.Collections.Generic;
using LanriLio.Bridge.Protocols;

class ActionCommand
{
    public ActionCommand(ActionCommandData acd)
    {
        this.Command = acd.Action;
        this.postDelayMs = acd.PostDelayMs;
        // A repeat count of 0 or less becomes 1, so each command runs at least once.
        this.Repeats = (acd.Repeats > 0) ? acd.Repeats : 1;
    }

    public string Command { get; private set; }
    public int postDelayMs { get; private set; }
    public int Repeats { get; private set; }
}

class TargetedActionCommand : ActionCommand
{
    /// <summary>
    /// Hides the inherited string Command, which the base constructor still fills from the action
    /// data, so code holding an ActionCommand reference sees that string and not this request.
    /// </summary>
    public new InvokeProtocolActionCommand Command { get; private set; }

    public TargetedActionCommand(InvokeProtocolActionCommand command, ActionCommandData acd) : base(acd)
    {
        this.Command = command;
    }

    public InvokeProtocolActionResponse CreateRequest()
    {
        return new InvokeProtocolActionResponse(this.Command);
    }
}

class CommandBatch
{
    public ProtocolActionRequestBase target { get; private set; }
    public List<ActionCommand> onHit { get; private set; }
    public int postDelayMs { get; private set; }
    public int Repeats { get; private set; }

    public CommandBatch(ProtocolActionRequestBase target, List<ActionCommand> onHit)
    {
        this.target = target;
        this.onHit = onHit;
        this.postDelayMs = target.PostDelayMs;
        this.Repeats = (target.Repeats > 0) ? target.Repeats : 1;
    }

    public ProtocolActionResponseBase CreateBatchRequest()
    {
        return new ProtocolActionResponseBase(this.target);
    }
}

class SequenceBatch : CommandBatch
{
    public ProtocolBase protocol { get; private set; }

    public SequenceBatch(InvokeProtocolActionCommand target, ProtocolBase protocol, List<ActionCommand> onHit) : base(target, onHit)
    {
        this.protocol = protocol;
    }

    /// <summary>
    /// Hides rather than overrides the base method, so a SequenceBatch held as a CommandBatch
    /// builds the base response type.
    /// </summary>
    public new InvokeProtocolActionResponse CreateBatchRequest()
    {
        // The cast succeeds for instances built here, since the constructor only accepts an
        // InvokeProtocolActionCommand and target is set nowhere else.
        return new InvokeProtocolActionResponse(this.target as InvokeProtocolActionCommand);
    }
}

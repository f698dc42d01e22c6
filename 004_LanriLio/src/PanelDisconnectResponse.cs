using Newtonsoft.Json.Linq;

/// <summary>
/// Reply to PanelDisconnectCommand. It has no constructor taking a Message.
/// </summary>
sealed class PanelDisconnectResponse : PanelResponseBase
{
    public const string ResponseName = "hwPanelDisconnectResponse";

    public PanelDisconnectResponse(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6656))
    { }

    /// <summary>
    /// Copies PanelId from the command.
    /// </summary>
    public PanelDisconnectResponse(PanelDisconnectCommand request)
        : base(request)
    { }
}

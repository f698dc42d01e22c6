using Newtonsoft.Json.Linq;

/// <summary>
/// Reply to PanelConnectCommand. It has no constructor taking a Message.
/// </summary>
sealed class PanelConnectResponse : PanelResponseBase
{
    public const string ResponseName = "hwPanelConnectResponse";

    public PanelConnectResponse(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6896))
    { }

    /// <summary>
    /// Copies PanelId from the command.
    /// </summary>
    public PanelConnectResponse(PanelConnectCommand request)
        : base(request)
    { }
}

using Newtonsoft.Json.Linq;

/// <summary>
/// Reply to PanelReachableCommand. It has no constructor taking a Message.
/// </summary>
sealed class PanelReachableResponse : PanelResponseBase
{
    public const string ResponseName = "hwPanelReachableResponse";

    public PanelReachableResponse(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6742))
    { }

    /// <summary>
    /// Copies PanelId from the command.
    /// </summary>
    public PanelReachableResponse(PanelReachableCommand request)
        : base(request)
    { }
}

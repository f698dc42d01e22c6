using Newtonsoft.Json.Linq;

/// <summary>
/// Reply to PanelUnreachableCommand. It has no constructor taking a Message.
/// </summary>
sealed class PanelUnreachableResponse : PanelResponseBase
{
    public const string ResponseName = "hwPanelUnreachableResponse";

    public PanelUnreachableResponse(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6757))
    { }

    /// <summary>
    /// Copies PanelId from the command being answered.
    /// </summary>
    public PanelUnreachableResponse(PanelUnreachableCommand request)
        : base(request)
    { }
}

using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Reply to RefreshPanelPVarsCommand, with no fields of its own.
/// </summary>
sealed class RefreshPanelPVarsResponse : PanelResponseBase
{
    public const string ResponseName = "refreshHwPanelPVarsResponse";

    public RefreshPanelPVarsResponse(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6650))
    { }

    /// <summary>
    /// Copies PanelId from the command being answered.
    /// </summary>
    public RefreshPanelPVarsResponse(RefreshPanelPVarsCommand request)
        : base(request)
    { }

    public RefreshPanelPVarsResponse(Message message)
        : base(message)
    { }
}

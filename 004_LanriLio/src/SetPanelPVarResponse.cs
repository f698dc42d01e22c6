using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Reply to SetPanelPVarCommand. It carries no fields beyond what the base reply holds.
/// </summary>
sealed class SetPanelPVarResponse : PanelResponseBase
{
    public const string ResponseName = "setHwPanelPVarResponse";

    public SetPanelPVarResponse(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6271))
    { }

    /// <summary>
    /// Use this constructor to answer a received command, so that its PanelId carries over.
    /// </summary>
    public SetPanelPVarResponse(SetPanelPVarCommand request)
        : base(request)
    { }

    public SetPanelPVarResponse(Message message)
        : base(message)
    {
    }
}

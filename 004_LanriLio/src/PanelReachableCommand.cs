using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// A command with no payload. Only the panel id comes from the base class.
/// </summary>
sealed class PanelReachableCommand : PanelCommandBase
{
    public const string CommandName = "hwPanelReachableCommand";

    protected override Type ResponseType { get; } = typeof(PanelReachableResponse);

    public PanelReachableCommand(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6718))
    { }

    /// <summary>
    /// The panel id is taken from the source field, or from the second segment of Dst.
    /// </summary>
    public PanelReachableCommand(Message message)
        : base(message)
    { }
}

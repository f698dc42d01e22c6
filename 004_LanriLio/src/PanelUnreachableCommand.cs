using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// A command with no payload. Only the panel id comes from the base class.
/// </summary>
sealed class PanelUnreachableCommand : PanelCommandBase
{
    public const string CommandName = "hwPanelUnreachableCommand";

    protected override Type ResponseType { get; } = typeof(PanelUnreachableResponse);

    public PanelUnreachableCommand(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6735))
    { }

    /// <summary>
    /// The panel id is taken from the source field, or from the second segment of Dst.
    /// </summary>
    public PanelUnreachableCommand(Message message)
        : base(message)
    { }
}

using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Base for commands addressed to one panel. PanelId is set only when the command is built from a
/// Message.
/// </summary>
abstract class PanelCommandBase : Request2
{
    public string PanelId;


    public PanelCommandBase(string src, string dst, string type)
        : base(src, dst, type)
    { }

    public PanelCommandBase(Message message)
        : base(message)
    {
        // The source field wins if present. Otherwise the id is the second dot-separated part of
        // Dst, which throws when Dst has no dot.
        PanelId = message.Data[Constants.Field_Src] != null
            ? (string)message.Data[Constants.Field_Src]
            : message.Dst.Split('.')[1];
    }
}

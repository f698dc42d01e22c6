using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Base for panel replies. A reply built from its command copies that command's PanelId.
/// </summary>
abstract class PanelResponseBase : Response2
{
    public string PanelId;


    public PanelResponseBase(string src, string dst, string type)
        : base(src, dst, type)
    { }

    public PanelResponseBase(PanelCommandBase request)
        : base(request)
    {
        PanelId = request.PanelId;
    }

    public PanelResponseBase(Message message)
        : base(message)
    {
        // Unlike the command base, a source field that is present but not a string is ignored, and
        // the id falls back to the second segment of Dst.
        PanelId = message.Data[Constants.Field_Src]?.Type == JTokenType.String
            ? (string)message.Data[Constants.Field_Src]
            : message.Dst.Split('.')[1];
    }
}

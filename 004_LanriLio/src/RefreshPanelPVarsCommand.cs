using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Asks a panel to resend variables. Both the id and the list of names are optional.
/// </summary>
sealed class RefreshPanelPVarsCommand : PanelCommandBase
{
    public const string CommandName = "refreshHwPanelPVarsCommand";

    public string HwPanelId;
    public string[] PVarNames;

    protected override Type ResponseType { get; } = typeof(RefreshPanelPVarsResponse);

    public RefreshPanelPVarsCommand(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6615))
    { }

    public RefreshPanelPVarsCommand(Message message)
        : base(message)
    {
        // The id and the names are each read only when present, so an absent field leaves the
        // value null.
        if (message.Data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane] != null)
            HwPanelId = (string)message.Data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane];
        if (message.Data[Constants.Requests_RefreshHwPanelPVarsCommand_Fields_Membranes] != null)
            PVarNames = message.Data[Constants.Requests_RefreshHwPanelPVarsCommand_Fields_Membranes].ToObject<string[]>();
    }

    protected override JObject ToJson()
    {
        {
            var message = base.ToJson();
            var data = (JObject)message[Constants.Field_Data];

            // The id is always written, even when null. The names are written only when set.
            data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane] = HwPanelId;
            if (PVarNames != null)
                data[Constants.Requests_RefreshHwPanelPVarsCommand_Fields_Membranes] = JArray.FromObject(PVarNames);

            return message;
        }
    }
}

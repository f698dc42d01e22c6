using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Sets one panel variable. The value is kept as a raw JToken, so any JSON type passes through
/// unchanged.
/// </summary>
sealed class SetPanelPVarCommand : PanelCommandBase
{
    public const string CommandName = "setHwPanelPVarCommand";

    public string HwPanelId;
    public string PVarName;
    public JToken PVarValue;

    /// <summary>
    /// Declares the reply type that pairs with this command.
    /// </summary>
    protected override Type ResponseType { get; } = typeof(SetPanelPVarResponse);

    public SetPanelPVarCommand(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6226))
    { }

    public SetPanelPVarCommand(Message message)
        : base(message)
    {
        // A missing field yields a null id or name rather than an error. A field that is present
        // but not a string makes the cast throw.
        HwPanelId = (string)message.Data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane];
        PVarName = (string)message.Data[Constants.Requests_SetHwPanelPVarCommand_Fields_Path];
        PVarValue = message.Data[Constants.Requests_SetHwPanelPVarCommand_Fields_Value];
    }

    protected override JObject ToJson()
    {
        var message = base.ToJson();
        var data = (JObject)message[Constants.Field_Data];

        // The same field keys are used when parsing, so a round trip keeps the values.
        data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane] = HwPanelId;
        data[Constants.Requests_SetHwPanelPVarCommand_Fields_Path] = PVarName;
        data[Constants.Requests_SetHwPanelPVarCommand_Fields_Value] = PVarValue;

        return message;
    }
}

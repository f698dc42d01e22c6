using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Runs a named panel command. It shares the field key for its id with SetPanelPVarCommand.
/// </summary>
sealed class ExecPanelCmdCommand : PanelCommandBase
{
    public const string CommandName = "execHwPanelCmdCommand";

    public string HwPanelId;
    public string CmdName;
    public JObject CmdParams;

    protected override Type ResponseType { get; } = typeof(ExecPanelCmdResponse);

    public ExecPanelCmdCommand(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6550))
    {
    }

    public ExecPanelCmdCommand(Message message)
        : base(message)
    {
        HwPanelId = (string)message.Data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane];
        CmdName = (string)message.Data[Constants.Requests_ExecHwPanelCmdCommand_Fields_Path];
        // Arguments are kept only when they form a JSON object. An array or scalar leaves
        // CmdParams null instead of failing the cast.
        if (message.Data[Constants.Requests_ExecHwPanelCmdCommand_Fields_Args] is JToken argsToken && argsToken.Type == JTokenType.Object)
            CmdParams = (JObject)message.Data[Constants.Requests_ExecHwPanelCmdCommand_Fields_Args];
    }

    protected override JObject ToJson()
    {
        var message = base.ToJson();
        var data = (JObject)message[Constants.Field_Data];

        data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane] = HwPanelId;
        data[Constants.Requests_ExecHwPanelCmdCommand_Fields_Path] = CmdName;
        // A null CmdParams is still written as the args field, as a JSON null.
        data[Constants.Requests_ExecHwPanelCmdCommand_Fields_Args] = CmdParams;

        return message;
    }
}

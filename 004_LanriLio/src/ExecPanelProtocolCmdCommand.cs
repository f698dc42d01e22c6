using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Runs a protocol-level panel command. It reuses the name and args keys of ExecPanelCmdCommand.
/// </summary>
sealed class ExecPanelProtocolCmdCommand : PanelCommandBase
{
    public const string CommandName = "execHwPanelProtocolCmdCommand";

    public string CmdName;
    public JObject CmdParams;

    protected override Type ResponseType { get; } = typeof(ExecPanelProtocolCmdResponse);

    public ExecPanelProtocolCmdCommand(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6488))
    { }

    public ExecPanelProtocolCmdCommand(Message message)
        : base(message)
    {
        CmdName = (string)message.Data[Constants.Requests_ExecHwPanelCmdCommand_Fields_Path];
        // Unlike ExecPanelCmdCommand, this cast throws if args is present but not an object. A
        // missing args gives null.
        CmdParams = (JObject)message.Data[Constants.Requests_ExecHwPanelCmdCommand_Fields_Args];
    }

    protected override JObject ToJson()
    {
        var message = base.ToJson();
        var data = (JObject)message[Constants.Field_Data];

        data[Constants.Requests_ExecHwPanelCmdCommand_Fields_Path] = CmdName;
        data[Constants.Requests_ExecHwPanelCmdCommand_Fields_Args] = CmdParams;

        return message;
    }
}

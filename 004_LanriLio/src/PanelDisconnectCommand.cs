using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Disconnects from a panel. Optional settings share the connect command's key.
/// </summary>
sealed class PanelDisconnectCommand : PanelCommandBase
{
    public const string CommandName = "hwPanelDisconnectCommand";

    public JObject Options;

    protected override Type ResponseType { get; } = typeof(PanelDisconnectResponse);

    public PanelDisconnectCommand(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6891))
    { }

    public PanelDisconnectCommand(Message message)
        : base(message)
    {
        // The options are kept only when they form a JSON object. Other types are ignored.
        if (message.Data[Constants.Responses_HwPanelConnectResponse_Fields_Info] is JToken infoToken && infoToken.Type == JTokenType.Object)
            Options = (JObject)message.Data[Constants.Responses_HwPanelConnectResponse_Fields_Info];
    }

    protected override JObject ToJson()
    {
        var message = base.ToJson();
        var data = (JObject)message[Constants.Field_Data];

        // The options field is omitted when there are no options.
        if (Options != null)
            data[Constants.Responses_HwPanelConnectResponse_Fields_Info] = Options;

        return message;
    }
}

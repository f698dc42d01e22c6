using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Reply to ExecPanelProtocolCmdCommand. It uses the same result key as ExecPanelCmdResponse.
/// </summary>
sealed class ExecPanelProtocolCmdResponse : PanelResponseBase
{
    public const string ResponseName = "execHwPanelProtocolCmdResponse";

    public JToken Result;

    public ExecPanelProtocolCmdResponse(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6522))
    { }

    public ExecPanelProtocolCmdResponse(ExecPanelProtocolCmdCommand request)
        : base(request)
    { }

    public ExecPanelProtocolCmdResponse(Message message)
        : base(message)
    { }

    protected override JObject ToJson()
    {
        var message = base.ToJson();
        var data = (JObject)message[Constants.Field_Data];

        // The result is written unless it is Undefined, so a null Result still passes.
        if (!(Result?.Type == JTokenType.Undefined))
            data[Constants.Responses_ExecHwPanelCmd_Fields_Result] = Result;

        return message;
    }
}

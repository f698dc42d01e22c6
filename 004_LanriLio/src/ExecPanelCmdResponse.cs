using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Reply to ExecPanelCmdCommand, with an optional result of any JSON type.
/// </summary>
sealed class ExecPanelCmdResponse : PanelResponseBase
{
    public const string ResponseName = "execHwPanelCmdResponse";

    public JToken Result;

    public ExecPanelCmdResponse(string src, string dst)
        : base(src, dst, ResourceStrings.Lookup(6581))
    { }

    public ExecPanelCmdResponse(ExecPanelCmdCommand request)
        : base(request)
    { }

    public ExecPanelCmdResponse(Message message)
        : base(message)
    {
        Result = message.Data[Constants.Responses_ExecHwPanelCmd_Fields_Result];
    }

    protected override JObject ToJson()
    {
        var message = base.ToJson();
        var data = (JObject)message[Constants.Field_Data];

        // The result is written unless it is Undefined. A null Result still passes this check.
        if (!(Result?.Type == JTokenType.Undefined))
            data[Constants.Responses_ExecHwPanelCmd_Fields_Result] = Result;

        return message;
    }
}

/*
 * Adapts a targeted action command to Hue by building a HueCommand from the action's Data, then
 * forwards JSON and request conversion to it.
 */
using System;

using Newtonsoft.Json.Linq;

using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Bridge.Protocols;
using LanriLio.Bridge.Protocols.Hue.Lib.Model;
using LanriLio.Util;

internal class HueCommandAction : TargetedActionCommand
{
    private HueCommand _Model;

    public HueCommand Command
    {
        get { return _Model; }
        private set { this._Model = value; }
    }

    public HueCommandAction(
        InvokeProtocolActionCommand invokeCommand, ActionCommandData actionCommand) :
        base(invokeCommand, actionCommand)
    {
        // Command is set only here, from actionCommand.Data; both conversion methods depend on it.
        Command = new HueCommand(actionCommand.Data);
    }

    public JObject ToJson(HttpResponse response)
    {
        return Command.ToJson(response);
    }

    public HttpRequest ToRequest(Uri url)
    {
        return Command.ToRequest(url);
    }
}

/*
 * Serves panel commands for one sensor by turning them into fetch and update calls on BridgeClient
 * for the device id held by the base class. HandleRequest checks the panel id, dispatches on the
 * command name to one of five handlers, and returns each handler's JToken. The read handlers
 * filter bridge data by keys found in DeviceFrameHistory. The write handlers build partial Sensor
 * or SensorConfig objects from the request parameters.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Bridge.Protocols.Hue.Lib.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal sealed class SensorDevice : HueDevice
{
    public SensorDevice(HueProtocol protocol, BridgeClient bridge, GenericDevice genericDevice) : base(protocol, bridge, genericDevice)
    {
    }

    /// <summary>
    /// Names are compared with ordinal, case-sensitive equality. A name differing only in case
    /// falls through to the final throw, which gives the same message as a wrong panel id.
    /// </summary>
    protected override async Task<JToken> HandleRequest(ExecPanelCmdCommand request)
    {
        if (request.HwPanelId != ResourceStrings.Lookup(28956))
            throw new LanriLioException(new TimeoutError(string.Concat(ResourceStrings.Lookup(29783), request.HwPanelId, ResourceStrings.Lookup(29770), request.CmdName), true));

        var cmdName = request.CmdName;
        if (cmdName == ResourceStrings.Lookup(29810))
            return await GetName(request.CmdParams);
        if (cmdName == ResourceStrings.Lookup(29818))
            return await SetName(request.CmdParams);
        if (cmdName == ResourceStrings.Lookup(29867))
            return await GetState(request.CmdParams);
        if (cmdName == ResourceStrings.Lookup(26990))
            return await GetConfig(request.CmdParams);
        if (cmdName == ResourceStrings.Lookup(27159))
            return await SetConfig(request.CmdParams);

        throw new LanriLioException(new TimeoutError(string.Concat(ResourceStrings.Lookup(29783), request.HwPanelId, ResourceStrings.Lookup(29770), request.CmdName), true));
    }

    /// <summary>
    /// Refresh commands complete at once without contacting the bridge.
    /// </summary>
    protected override Task OnUpdate(RefreshPanelPVarsCommand command)
    {
        return Task.CompletedTask;
    }

    private async Task<JToken> GetName(JObject value)
    {
        // Any exception from the fetch is discarded and replaced by a TimeoutError carrying a
        // fixed message, so the original cause is lost to callers.
        try
        {
            return (await Bridge.FetchSensor(Device.Id, CancellationToken.None)).Name;
        }
        catch
        {
            throw new LanriLioException(new TimeoutError("Get sensor failed", true));
        }
    }

    private async Task<JToken> SetName(JObject value)
    {
        // This check runs before the try block, so a missing or non-string "value", for example
        // the number 5, fails with its own message and never reaches the bridge.
        if (value["value"]?.Type != JTokenType.String)
            throw new LanriLioException(new TimeoutError("Wrong state attribute", true));

        try
        {
            // Only Name is assigned; every other Sensor member keeps its default.
            var sensor = new Sensor
            {
                Name = (string) value["value"]
            };
            await Bridge.UpdateSensor(Device.Id, sensor, CancellationToken.None);
        }
        catch
        {
            throw new LanriLioException(new TimeoutError("Modify sensor failed", true));
        }

        // Success returns an undefined JValue rather than null.
        return JValue.CreateUndefined();
    }

    private async Task<JToken> GetState(JObject value)
    {
        try
        {
            var sensor = await Bridge.FetchSensor(Device.Id, CancellationToken.None);
            // Ignoring nulls leaves unset State members out of hueSensorState, so the indexer
            // below returns null for them and they are skipped.
            JsonSerializer settings = new JsonSerializer() { NullValueHandling = NullValueHandling.Ignore };
            JObject hueSensorState = JObject.FromObject(sensor.State, settings);

            JObject result = new JObject();
            // Only keys listed under this entry in DeviceFrameHistory are copied; if the path is
            // missing or is not an object, the result is an empty object rather than an error.
            var stateTask = this.DeviceFrameHistory[ResourceStrings.Lookup(28956)]?[ResourceStrings.Lookup(23618)]?[ResourceStrings.Lookup(29867)]?[ResourceStrings.Lookup(6572)]?[ResourceStrings.Lookup(20120)];

            // Only the keys of the history object are used; its values are never read. Example:
            // history keys a and b with a fetched state of a=true and no b yield {"a": true}.
            if (stateTask != null && stateTask.Type == JTokenType.Object)
            {
                foreach (var taskValues in (JObject) stateTask)
                {
                    if (hueSensorState[taskValues.Key] != null)
                    {
                        result[taskValues.Key] = hueSensorState[taskValues.Key];
                    }
                }
            }
            return result;
        }
        catch
        {
            throw new LanriLioException(new TimeoutError("Get sensor failed", true));
        }
    }

    private async Task<JToken> GetConfig(JObject value)
    {
        try
        {
            var sensor = await Bridge.FetchSensor(Device.Id, CancellationToken.None);
            JsonSerializer settings = new JsonSerializer() { NullValueHandling = NullValueHandling.Ignore };
            JObject hueSensorConfig = JObject.FromObject(sensor.Config, settings);

            JObject result = new JObject();
            // Same filtering as GetState, but over the sensor's Config and the history branch
            // keyed by the string that selects GetConfig in HandleRequest.
            var stateTask = this.DeviceFrameHistory[ResourceStrings.Lookup(28956)]?[ResourceStrings.Lookup(23618)]?[ResourceStrings.Lookup(26990)]?[ResourceStrings.Lookup(6572)]?[ResourceStrings.Lookup(20120)];

            if (stateTask != null && stateTask.Type == JTokenType.Object)
            {
                foreach (var taskValues in (JObject) stateTask)
                {
                    if (hueSensorConfig[taskValues.Key] != null)
                    {
                        result[taskValues.Key] = hueSensorConfig[taskValues.Key];
                    }
                }
            }
            return result;
        }
        catch
        {
            throw new LanriLioException(new TimeoutError("Get sensor failed", true));
        }
    }

    private async Task<JToken> SetConfig(JObject value)
    {
        // A field is applied only when its key is present with the expected JSON type. A wrong
        // type such as "on": "true" is silently ignored, and an empty object sends a SensorConfig
        // with nothing assigned. Key lookup is case-sensitive, so the mixed spellings here must
        // match exactly.
        var sensor = new SensorConfig();

        if (value["reachable"]?.Type == JTokenType.Boolean)
            sensor.Reachable = (bool) value["reachable"];

        if (value["Alert"]?.Type == JTokenType.String)
            sensor.Alert = (string) value["Alert"];

        if (value["LEDIndication"]?.Type == JTokenType.Boolean)
            sensor.LEDIndication = (bool)value["LEDIndication"];

        if (value["on"]?.Type == JTokenType.Boolean)
            sensor.On = (bool) value["on"];

        if (value["UserTest"]?.Type == JTokenType.Boolean)
            sensor.UserTest = (bool)value["UserTest"];

        // The (int) cast throws OverflowException for integers outside the Int32 range.
        if (value[ResourceStrings.Lookup(27358)]?.Type == JTokenType.Integer)
            sensor.Battery = (int)value[ResourceStrings.Lookup(27358)];

        if (value["DarkThreshold"]?.Type == JTokenType.Integer)
            sensor.DarkThreshold = (int)value["DarkThreshold"];

        if (value["ThresholdOffset"]?.Type == JTokenType.Integer)
            sensor.ThresholdOffset = (int)value["ThresholdOffset"];

        if (value[ResourceStrings.Lookup(27384)]?.Type == JTokenType.Integer)
            sensor.Sensitivity = (int)value[ResourceStrings.Lookup(27384)];

        if (value["SensitivityMax"]?.Type == JTokenType.Integer)
            sensor.SensitivityMax = (int)value["SensitivityMax"];

        // SetConfig has no try block, so bridge failures and cast overflows reach the caller
        // unwrapped rather than as TimeoutError.
        await Bridge.UpdateSensorConfig(Device.Id, sensor, CancellationToken.None);

        return JValue.CreateUndefined();
    }
}

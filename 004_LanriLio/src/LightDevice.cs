/*
 * Exposes one bridge light as a device panel: commands for reading and writing its name and state
 * are sent on to the bridge client, and configuration refreshes publish two panel variables.
 * HandleCommand checks the panel id and picks a read or write handler by command name.
 * ApplyConfiguration decides which variable names to publish, fetches the light once, and sends
 * one PanelPVarUpdateEvent per name through DeliverMessage. The model name and color gamut are
 * worked out from the fetched light on first use and cached in instance fields, so later refreshes
 * reuse them without parsing again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using LanriLio.Bridge.Protocols.Hue.Lib.Model;

internal sealed class LightDevice : HueDevice
{
    /// <summary>
    /// A single logger shared by all LightDevice instances, used when the light type or model id
    /// can't be mapped and a fallback is chosen.
    /// </summary>
    private static readonly LanriLio.Util.Logger Logger = LanriLio.Util.Logger.GetInstance(ResourceStrings.Lookup(29484), ResourceStrings.Lookup(7670));
    /// <summary>
    /// Bounds x to the range min..max; for example Clamp(600, 153, 500) gives Math.Min(600, 500) =
    /// 500, then Math.Max(153, 500) = 500.
    /// </summary>
    private static int Clamp(int x, int min, int max) =>
        Math.Max(min, Math.Min(x, max));

    /// <summary>
    /// Cached once ApplyConfiguration has derived it from the light type; null means not worked out
    /// yet.
    /// </summary>
    private string modelName;
    /// <summary>
    /// Cached gamut value; it stays null if the derived value is null, so the lookup runs again on
    /// the next refresh.
    /// </summary>
    private string colorGamut;

    /// <summary>
    /// Looks up every listed resource id on each call and compares by exact, case-sensitive string
    /// equality.
    /// </summary>
    private static bool IsOneOf(string key, params int[] resourceIds) =>
        resourceIds.Any(id => key == ResourceStrings.Lookup(id));

    /// <summary>
    /// Maps a model id to a gamut value by checking the groups in order, so the first group that
    /// lists the key wins. The last group maps to null on purpose. A null key or an unlisted key
    /// throws KeyNotFoundException, which ApplyConfiguration catches and replaces with a fallback.
    /// </summary>
    private static string conversion(string key)
    {
        if (key != null)
        {
            if (IsOneOf(key, 28969, 28994, 28997, 29004, 29008, 29019, 29025, 29047, 29054))
            {
                return ResourceStrings.Lookup(29502);
            }

            if (IsOneOf(key, 29032, 29316, 29327, 29331, 29338, 29341, 29344, 29355, 29366, 29369, 29394, 29397))
            {
                return ResourceStrings.Lookup(29500);
            }

            if (IsOneOf(key, 29383, 29390, 29404, 29411, 29418, 29425, 29432))
            {
                return ResourceStrings.Lookup(29474);
            }

            if (IsOneOf(key,
                29190, 29193, 29204, 29215, 29218, 29221, 29228, 29232, 29243, 29249, 29256,
                29271, 29278, 29284, 29295, 29299, 29306, 29309, 29421, 29568, 29579, 29590,
                29593, 29607, 29614, 29618, 29621, 29628, 29635, 29642, 29645, 29649, 29656))
            {
                return ResourceStrings.Lookup(29472);
            }

            if (IsOneOf(key, 29442, 29445, 29452, 29456, 29467, 29495, 29670, 29673, 29684, 29695))
            {
                return null;
            }
        }

        throw new KeyNotFoundException();
    }

    public LightDevice(
        HueProtocol protocol, 
        BridgeClient bridge, 
        GenericDevice device) : base(protocol, bridge, device)
    {
    }

    /// <summary>
    /// Any failure from the fetch, including a missing light, is rethrown as a LanriLioException,
    /// so callers see one error type.
    /// </summary>
    private async Task<JToken> ReadNameAsync(JObject pparameters)
    {
        try
        {
            var light = await this.Bridge.FetchLight(this.Device.Id, CancellationToken.None);
            return light.Name;
        }
        catch
        {
            throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(29535), true));
        }
    }

    private async Task<JToken> WriteNameAsync(JObject pparameters)
    {
        // The "am" parameter must be a JSON string; a missing key or any other token type is
        // rejected before the bridge is called.
        if (pparameters["am"]?.Type != JTokenType.String)
        {
            throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(29565), true));
        }

        try
        {
            var light = new Light()
            {
                Name = (string)pparameters["am"]
            };

            await this.Bridge.UpdateLight(this.Device.Id, light, CancellationToken.None);
        }
        catch
        {
            throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(29853), true));
        }

        // An undefined JValue signals success with no payload.
        return Newtonsoft.Json.Linq.JValue.CreateUndefined();
    }

    private async Task<JToken> ReadStateAsync(JObject pparameters)
    {
        try
        {
            var light = await this.Bridge.FetchLight(this.Device.Id, CancellationToken.None);

            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // Null state fields are dropped during serialization, so only values the bridge
            // reported end up in the result.
            var result = Newtonsoft.Json.Linq.JObject.FromObject(light.State, JsonSerializer.Create(settings));
            // The color pair is split into separate "x" and "y" numbers, and the property under
            // resource 29885 is removed from the result.
            if (light.State.XY != null)
            {
                result["x"] = light.State.XY[0];
                result["y"] = light.State.XY[1];

                result.Remove(ResourceStrings.Lookup(29885));
            }

            // Reported values are clamped before they are returned: ct to 153..500 and bri to
            // 1..254; a bri of 0 would come back as 1.
            if (light.State.ColorTemperature.HasValue)
            {
                result["ct"] = Clamp(light.State.ColorTemperature.Value, 153, 500);
            }

            if (light.State.Brightness.HasValue)
            {
                result["bri"] = Clamp(light.State.Brightness.Value, 1, 254);
            }

            // Strip out parameters the client doesn't support
            var strippedResult = new JObject();

            // Only keys that appear in the stored panel descriptor object are copied to the
            // output. If that descriptor is missing or isn't an object, an empty object is
            // returned. A key is copied only if its value is non-null in the result.
            var resultV2 = this.DeviceFrameHistory[ResourceStrings.Lookup(28935)]?[ResourceStrings.Lookup(23618)]?[ResourceStrings.Lookup(29867)]?[ResourceStrings.Lookup(6572)]?[ResourceStrings.Lookup(20120)];
            if (resultV2 != null && resultV2.Type == JTokenType.Object)
            {
                foreach (var property in ((JObject)resultV2))
                {
                    if (result[property.Key] != null)
                    {
                        strippedResult[property.Key] = result[property.Key];
                    }
                }
            }

            return strippedResult;
        }
        catch
        {
            throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(29904), true));
        }
    }

    private async Task<JToken> WriteStateAsync(JObject pparameters)
    {
        // Each field is set only when its parameter has the expected JSON type, so a wrongly typed
        // value, such as "bri" sent as a string, is ignored without an error.
        var state = new LightState();

        if (pparameters[ResourceStrings.Lookup(29943)]?.Type == JTokenType.String)
        {
            state.Alert = (string)pparameters[ResourceStrings.Lookup(29943)];
        }

        if (pparameters["bri"]?.Type == JTokenType.Integer)
        {
            state.Brightness = (int)pparameters["bri"];
        }

        if (pparameters["ct"]?.Type == JTokenType.Integer)
        {
            state.ColorTemperature = (int)pparameters["ct"];
        }

        if (pparameters[ResourceStrings.Lookup(29945)]?.Type == JTokenType.String)
        {
            state.Effect = (string)pparameters[ResourceStrings.Lookup(29945)];
        }

        if (pparameters[ResourceStrings.Lookup(29920)]?.Type == JTokenType.Integer)
        {
            state.Hue = (int)pparameters[ResourceStrings.Lookup(29920)];
        }

        if (pparameters[ResourceStrings.Lookup(29924)]?.Type == JTokenType.Boolean)
        {
            state.On = (bool)pparameters[ResourceStrings.Lookup(29924)];
        }

        if (pparameters[ResourceStrings.Lookup(29931)]?.Type == JTokenType.Integer)
        {
            state.Saturation = (int)pparameters[ResourceStrings.Lookup(29931)];
        }

        if (pparameters[ResourceStrings.Lookup(29935)]?.Type == JTokenType.Integer)
        {
            state.TransitionTime = (int)pparameters[ResourceStrings.Lookup(29935)];
        }

        // Integer coordinates are accepted as well as floats, because JSON writes 1 as an integer
        // token.
        bool xExists = pparameters["x"]?.Type == JTokenType.Float || pparameters["x"]?.Type == JTokenType.Integer;
        bool yExists = pparameters["y"]?.Type == JTokenType.Float || pparameters["y"]?.Type == JTokenType.Integer;
        // x and y must come together; for example, {"x": 0.3} without "y" is rejected before
        // anything is sent.
        if (xExists && !yExists || !xExists && yExists)
        {
            throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(29726), true));
        }

        if (xExists)
        {
            state.XY = new[] { (float)pparameters["x"], (float)pparameters["y"] };
        }

        // Unlike the other handlers, this call has no try/catch, so bridge errors reach the caller
        // as they were thrown.
        await this.Bridge.SetLightState(this.Device.Id, state, CancellationToken.None);

        return Newtonsoft.Json.Linq.JValue.CreateUndefined();
    }

    protected override async Task<JToken> HandleCommand(ExecPanelCmdCommand command)
    {
        // Commands for any other panel id are refused, with an error naming the panel and the
        // command.
        if (command.HwPanelId != ResourceStrings.Lookup(28935))
        {
            throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(29783) + command.HwPanelId + ResourceStrings.Lookup(29770) + command.CmdName, true));
        }

        var name = command.CmdName;
        if (name == ResourceStrings.Lookup(29810))
        {
            return await this.ReadNameAsync(command.CmdParams);
        }

        if (name == ResourceStrings.Lookup(29818))
        {
            return await this.WriteNameAsync(command.CmdParams);
        }

        if (name == ResourceStrings.Lookup(29867))
        {
            return await this.ReadStateAsync(command.CmdParams);
        }

        if (name == ResourceStrings.Lookup(29794))
        {
            return await this.WriteStateAsync(command.CmdParams);
        }

        // An unmatched command name gets the same error as a wrong panel id.
        throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(29783) + command.HwPanelId + ResourceStrings.Lookup(29770) + command.CmdName, true));
    }

    protected override async Task ApplyConfiguration(RefreshPanelPVarsCommand configuration)
    {
        // Collects the variable names to publish. It stays empty when the configuration names a
        // different panel, but the light is still fetched.
        var names = new List<string>();

        if (configuration.HwPanelId == null || configuration.HwPanelId == ResourceStrings.Lookup(28935))
        {
            // With no explicit names, every key of the stored descriptor object is published.
            if (configuration.PVarNames == null && this.DeviceFrameHistory[ResourceStrings.Lookup(28935)][ResourceStrings.Lookup(23208)].Type == JTokenType.Object)
            {
                // Publish all signals
                foreach (var property in (JObject)this.DeviceFrameHistory[ResourceStrings.Lookup(28935)][ResourceStrings.Lookup(23208)])
                {
                    names.Add(property.Key);
                }
            }

            if (configuration.PVarNames != null)
            {
                foreach (var name in configuration.PVarNames)
                {
                    // Each requested name must exist in the descriptor, otherwise the whole
                    // refresh fails before anything is fetched or published.
                    if (this.DeviceFrameHistory[ResourceStrings.Lookup(28935)]?[ResourceStrings.Lookup(23208)]?[name] == null)
                    {
                        throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(12078) + configuration.HwPanelId + ResourceStrings.Lookup(29803) + name + ResourceStrings.Lookup(12124), true));
                    }

                    names.Add(name);
                }
            }
        }

        // Fetched once and shared by every name in the loop below.
        var light = await this.Bridge.FetchLight(this.Device.Id, CancellationToken.None);

        foreach (var name in names)
        {
            if (name == ResourceStrings.Lookup(6866))
            {
                if (this.modelName == null)
                {
                    if (light.Type == null)
                    {
                        throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(30104), true));
                    }

                    // The patterns are tried in order with case-insensitive matching, so a type
                    // containing more than one keyword takes the first branch that matches.
                    if (Regex.Match(light.Type, "extended", RegexOptions.IgnoreCase).Success)
                    {
                        this.modelName = ResourceStrings.Lookup(30120);
                    }
                    else if (Regex.Match(light.Type, "spot", RegexOptions.IgnoreCase).Success)
                    {
                        this.modelName = ResourceStrings.Lookup(30146);
                    }
                    else if (Regex.Match(light.Type, "room", RegexOptions.IgnoreCase).Success)
                    {
                        this.modelName = ResourceStrings.Lookup(30204);
                    }
                    else if (Regex.Match(light.Type, "color_temperature_light", RegexOptions.IgnoreCase).Success)
                    {
                        this.modelName = ResourceStrings.Lookup(29979);
                    }
                    else
                    {
                        // An unmatched type is logged and gets the same value as the "room"
                        // branch.
                        Logger.Error("Hue type " + light.Type + ResourceStrings.Lookup(30010));
                        this.modelName = ResourceStrings.Lookup(30204);
                    }
                }

                // The event is sent on every refresh that asks for this name, even when the value
                // comes from the cache.
                await this.DeliverMessage(new PanelPVarUpdateEvent(this.DeviceId)
                {
                    PanelId = ResourceStrings.Lookup(28935),
                    PVarName = ResourceStrings.Lookup(6866),
                    PVarValue = this.modelName
                });
            }
            else if (name == ResourceStrings.Lookup(30102))
            {
                if (this.colorGamut == null)
                {
                    var gamutType = light?.Capabilities?.Control?.ColorGamutType;
                    // A gamut reported in the light's capabilities is preferred; a null value or
                    // the literal "Unknown" falls back to a lookup by model id.
                    if (gamutType != null && gamutType != "Unknown")
                    {
                        this.colorGamut = gamutType;
                    }
                    else
                    {
                        if (light.ModelId != null)
                        {
                            try
                            {
                                this.colorGamut = conversion(light.ModelId);
                            }
                            catch (KeyNotFoundException)
                            {
                                // An unlisted model id is logged and replaced with the value from
                                // resource 29474, the same value that conversion returns for its
                                // third group.
                                Logger.Error("Hue model " + light.ModelId + " is not known. Returning Unknown gamut type instead.");
                                this.colorGamut = ResourceStrings.Lookup(29474);
                            }
                        }
                        else
                        {
                            // With no model id there is nothing to look up, so the same fallback
                            // value is used.
                            Logger.Error("Missing model id");
                            this.colorGamut = ResourceStrings.Lookup(29474);
                        }
                    }
                }

                // PVarValue can be null here if conversion mapped the model id to null.
                await this.DeliverMessage(new PanelPVarUpdateEvent(this.DeviceId)
                {
                    PanelId = ResourceStrings.Lookup(28935),
                    PVarName = ResourceStrings.Lookup(30102),
                    PVarValue = this.colorGamut
                });
            }
        }
    }
}

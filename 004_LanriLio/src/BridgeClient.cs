/*
 * Talks to a bridge's JSON web API for lights and sensors, using the bridge IP address and a
 * username issued by the bridge. The username is shared mutable state: CreateCustomUsernameAsync
 * or a successful ConnectAs sets it, and the public light and sensor methods refuse to run until
 * it is set. Those methods hand off to generic helpers that build a URL from a looked-up template,
 * the IP, the username and a path. The helpers send it through one of four transport wrappers and
 * run every reply through LookForHueErrors before deserializing it with Newtonsoft.Json. Each
 * transport wrapper turns a TaskCanceledException into a TimeoutException and any other failure
 * into an IOException, so callers see only those two kinds of transport error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Model = LanriLio.Bridge.Protocols.Hue.Lib.Model;

internal partial class BridgeClient
{
    /// <summary>
    /// Used only to warn about device entries or replies that fail to deserialize; the failure is
    /// logged, not hidden.
    /// </summary>
    private readonly Logger Log = Logger.GetInstance("HttpHueClient", LoggingConstants.LogTag);

    /// <summary>
    /// Every request in this class goes through this transport, through the four private wrappers
    /// near the end.
    /// </summary>
    private readonly NetworkHttpClient restClient;

    /// <summary>
    /// Username issued by the bridge for API calls
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// IP Address used for API calls
    /// </summary>
    public IPAddress IpAddress { get; }

    /// <summary>
    /// The template is filled with IpAddress and the current Username, so the Uri changes whenever
    /// Username is reassigned; new Uri throws UriFormatException if the filled template is not a
    /// valid URI.
    /// </summary>
    public Uri IpAddressAsUri => new Uri(string.Format(ResourceStrings.Lookup(27177), IpAddress, Username));

    /// <summary>
    /// Leaves Username null, so TestConnection returns false and every guarded public method throws
    /// InvalidOperationException until ConnectAs or CreateCustomUsernameAsync supplies one.
    /// </summary>
    public BridgeClient(NetworkHttpClient restClient, IPAddress bridgeIP) : this(restClient, bridgeIP, null)
    {
    }

    public BridgeClient(NetworkHttpClient restClient, IPAddress bridgeIP, string username)
    {
        this.restClient = restClient;
        this.IpAddress = bridgeIP;
        this.Username = username;
    }

    /// <summary>
    /// Returns false without any network call when no username is set. Any exception from ConnectAs
    /// also becomes false, including a bridge error and a cancelled token, because ReadText rewraps
    /// a TaskCanceledException as a TimeoutException.
    /// </summary>
    public async Task<bool> TestConnection(CancellationToken cancellationToken)
    {
        if (Username == null)
        {
            return false;
        }

        try
        {
            await ConnectAs(Username, cancellationToken);
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    public async Task ConnectAs(string username, CancellationToken cancellationToken)
    {
        // The lights listing serves as the probe: if the bridge rejects the username,
        // LookForHueErrors throws here and the assignment below never runs, so Username keeps its
        // previous value.
        await FetchDevices<Model.Light>("/lights", username, cancellationToken);
        Username = username;
    }

    /// <summary>
    /// Gets a new username from the Hue Bridge
    /// </summary>
    public async Task<string> CreateCustomUsernameAsync(string appName, string deviceName, CancellationToken cancellationToken)
    {
        // The checks run in order and the first failure throws. appName must be non-null, not
        // blank after trimming, at most 20 characters and free of spaces. deviceName gets the same
        // checks with a 19-character limit.
        if (appName == null)
        {
            throw new ArgumentNullException(nameof(appName));
        }

        // Trim catches strings made only of other whitespace such as tabs, which the later space
        // check would not reject.
        if (appName.Trim() == string.Empty)
        {
            throw new ArgumentException("The parameter can not be empty", nameof(appName));
        }

        if (appName.Length > 20)
        {
            throw new ArgumentException("The maximum length for the parameter is 20 characters", nameof(appName));
        }

        if (appName.Contains(" "))
        {
            throw new ArgumentException("The parameter can not contain spaces", nameof(appName));
        }

        if (deviceName == null)
        {
            throw new ArgumentNullException(nameof(deviceName));
        }

        if (deviceName.Length < 0 || deviceName.Trim() == string.Empty)
        {
            throw new ArgumentException("The parameter can not be empty", nameof(deviceName));
        }

        if (deviceName.Length > 19)
        {
            throw new ArgumentException("The maximum length for the parameter is 19 characters", nameof(deviceName));
        }

        if (deviceName.Contains(" "))
        {
            throw new ArgumentException("The parameter can not contain spaces", nameof(deviceName));
        }

        // For example, appName "myapp" and deviceName "phone1" give the device type
        // "myapp#phone1".
        string deviceType = string.Format("{0}#{1}", appName, deviceName);
        var body = new JObject();
        body["devicetype"] = deviceType;

        string headerText = await this.PostText(string.Format(ResourceStrings.Lookup(27506), IpAddress), body.ToString(), cancellationToken);
        // A bridge error reply throws HueException here, before any attempt to read a username
        // from it.
        LookForHueErrors(headerText);
        Model.HueUsernameResponse[] response = null;
        try
        {
            // A reply that is not a JSON array of username responses fails here and is rethrown as
            // an IOException with the inner exception dropped.
            response = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.HueUsernameResponse[]>(headerText);
        }
        catch (Exception)
        {
            throw new System.IO.IOException("Username not contained in a response that could not be deserialized!");
        }
        // Only the first element of the reply array is read for the username.
        if (response[0].Username == null)
        {
            throw new System.IO.IOException("Username not contained in a response that could not be deserialized!");
        }
        // Stored so that every later guarded call uses the new username without the caller passing
        // it.
        this.Username = response[0].Username;
        return this.Username;
    }

    /// <summary>
    /// This guard appears in every public light and sensor method. It fails fast before any request
    /// is built, because a null username would otherwise be formatted into the URL.
    /// </summary>
    public async Task<IEnumerable<Model.Light>> ListLights(CancellationToken cancellationToken)
    {
        if (Username == null)
        {
            throw new InvalidOperationException("Username not set! Use CreateCustomUsernameAsync()");
        }

        return await FetchDevices<Model.Light>("/lights", this.Username, cancellationToken);
    }

    public async Task<Model.Light> FetchLight(string id, CancellationToken cancellationToken)
    {
        if (Username == null)
        {
            throw new InvalidOperationException("Username not set! Use CreateCustomUsernameAsync()");
        }

        // The id is appended to the path as given, so an id of "3" requests "/lights/3".
        return await FetchDevice<Model.Light>("/lights/" + id, this.Username, cancellationToken);
    }

    public async Task<JToken> UpdateLight(string id, Model.Light light, CancellationToken cancellationToken)
    {
        if (Username == null)
        {
            throw new InvalidOperationException("Username not set! Use CreateCustomUsernameAsync()");
        }

        return await UpdateLightAsync(id, light, this.Username, cancellationToken);
    }

    public async Task<JToken> SetLightState(string id, Model.LightState state, CancellationToken cancellationToken)
    {
        if (Username == null)
        {
            throw new InvalidOperationException("Username not set! Use CreateCustomUsernameAsync()");
        }

        // Sends a PUT to the light's "/state" sub-path, unlike UpdateLight, which targets the
        // light itself.
        return await UpdateLightStateAsync(id, state, this.Username, cancellationToken);
    }

    public async Task<IEnumerable<Model.Sensor>> ListSensors(CancellationToken cancellationToken)
    {
        if (Username == null)
        {
            throw new InvalidOperationException("Username not set! Use CreateCustomUsernameAsync()");
        }

        return await FetchDevices<Model.Sensor>("/sensors", this.Username, cancellationToken);
    }

    public async Task<Model.Sensor> FetchSensor(string id, CancellationToken cancellationToken)
    {
        if (Username == null)
        {
            throw new InvalidOperationException("Username not set! Use CreateCustomUsernameAsync()");
        }

        return await FetchDevice<Model.Sensor>("/sensors/" + id, this.Username, cancellationToken);
    }

    public async Task<JToken> UpdateSensor(string id, Model.Sensor sensor, CancellationToken cancellationToken)
    {
        if (Username == null)
        {
            throw new InvalidOperationException("Username not set! Use CreateCustomUsernameAsync()");
        }

        return await UpdateSensorAsync(id, sensor, this.Username, cancellationToken);
    }

    public async Task<JToken> UpdateSensorConfig(string id, Model.SensorConfig config, CancellationToken cancellationToken)
    {
        if (Username == null)
        {
            throw new InvalidOperationException("Username not set! Use CreateCustomUsernameAsync()");
        }

        // Sends a PUT to the sensor's "/config" sub-path.
        return await UpdateSensorConfigAsync(id, config, this.Username, cancellationToken);
    }

    private Task<JToken> UpdateLightAsync(string id, Model.Light light, string username, CancellationToken cancellationToken)
    {
        // NullValueHandling.Ignore drops unset properties from the body, so an object with only
        // one property set sends just that property and leaves the others unchanged in the
        // request.
        var json = JToken.FromObject(light, new Newtonsoft.Json.JsonSerializer
        {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
        }).ToString();
        return RequestDevice<JToken>("/lights/" + id, json, username, cancellationToken);
    }

    private Task<JToken> UpdateLightStateAsync(string id, Model.LightState state, string username, CancellationToken cancellationToken)
    {
        var json = JToken.FromObject(state, new Newtonsoft.Json.JsonSerializer
        {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
        }).ToString();
        return RequestDevice<JToken>("/lights/" + id + "/state", json, username, cancellationToken);
    }

    private Task<JToken> UpdateSensorAsync(string id, Model.Sensor sensor, string username, CancellationToken cancellationToken)
    {
        var json = JToken.FromObject(sensor, new Newtonsoft.Json.JsonSerializer
        {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
        }).ToString();
        return RequestDevice<JToken>("/sensors/" + id, json, username, cancellationToken);
    }

    private Task<JToken> UpdateSensorConfigAsync(string id, Model.SensorConfig config, string username, CancellationToken cancellationToken)
    {
        var json = JToken.FromObject(config, new Newtonsoft.Json.JsonSerializer
        {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
        }).ToString();
        return RequestDevice<JToken>("/sensors/" + id + "/config", json, username, cancellationToken);
    }

    /// <summary>
    /// The reply is expected to be a JSON object keyed by device id. Each property except "info" is
    /// deserialized as T and its Id is set from the key, so {"1":{...},"2":{...}} yields two
    /// devices with Ids "1" and "2". An entry that fails to parse is logged and skipped, and a
    /// reply that is not an object yields an empty list.
    /// </summary>
    private async Task<IEnumerable<T>> FetchDevices<T>(string path, string username, CancellationToken cancellationToken)
        where T : Model.GenericDevice
    {
        string responseText = await ReadText(string.Format(ResourceStrings.Lookup(27788), IpAddress, username, path), cancellationToken);

        LookForHueErrors(responseText);

        var entities = new List<T>();

        var json = JToken.Parse(responseText);
        if (json.Type == JTokenType.Object)
        {
            foreach (var element in ((JObject)json).Properties())
            {
                if (element.Name != "info")
                {
                    try
                    {
                        var entity = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(element.Value.ToString());
                        entity.Id = element.Name;
                        entities.Add(entity);
                    }
                    catch (Exception e)
                    {
                        Log.Warning($"Could not parse #{element} as device class: {e}");
                    }
                }
            }
        }

        return entities;
    }

    /// <summary>
    /// Only JsonSerializationException is logged and rethrown; other Newtonsoft failures such as
    /// malformed JSON propagate without a log entry.
    /// </summary>
    private async Task<T> FetchDevice<T>(string path, string username, CancellationToken cancellationToken)
    {
        string responseText = await ReadText(string.Format(ResourceStrings.Lookup(27788), IpAddress, username, path), cancellationToken);

        LookForHueErrors(responseText);

        try
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(responseText);
        }
        catch (Newtonsoft.Json.JsonSerializationException)
        {
            Log.Warning("Could not parse " + path + " from " + responseText);
            throw;
        }
    }

    /// <summary>
    /// The body is sent as a PUT through SendRequest, and the reply goes through the same error
    /// check and deserialization as FetchDevice.
    /// </summary>
    private async Task<T> RequestDevice<T>(string path, string body, string username, CancellationToken cancellationToken)
    {
        string responseText = await SendRequest(string.Format(ResourceStrings.Lookup(27788), IpAddress, username, path), body, cancellationToken);

        LookForHueErrors(responseText);

        try
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(responseText);
        }
        catch (Newtonsoft.Json.JsonSerializationException)
        {
            Log.Warning("Could not parse " + path + " from " + responseText);
            throw;
        }
    }

    /// <summary>
    /// Unlike FetchDevices, this uses a different URL template and reads the Username property
    /// rather than a parameter. It returns the reply text unparsed, after the error check.
    /// </summary>
    private async Task<string> FetchRaw(string path, CancellationToken cancellationToken)
    {
        string responseText = await ReadText(string.Format(ResourceStrings.Lookup(27884), IpAddress, Username, path), cancellationToken);
        LookForHueErrors(responseText);
        return responseText;
    }

    private Task<string> GetLightsXml(CancellationToken cancellationToken)
    {
        return FetchRaw("/lights", cancellationToken);
    }

    private Task<string> GetSensorsXml(CancellationToken cancellationToken)
    {
        return FetchRaw("/sensors", cancellationToken);
    }

    public Task<IEnumerable<Model.Light>> GetLights(CancellationToken cancellationToken)
    {
        return FetchAll<Model.Light>(GetLightsXml, ListLights, cancellationToken);
    }

    public Task<IEnumerable<Model.Sensor>> GetSensors(CancellationToken cancellationToken)
    {
        return FetchAll<Model.Sensor>(GetSensorsXml, ListSensors, cancellationToken);
    }

    /// <summary>
    /// Ids come from the raw text supplied by urlGenerator, parsed the same way as in FetchDevices.
    /// The devices returned are the ones listGetter produces, kept only where their Id matches a
    /// parsed id, in the raw parse order. For example, raw ids 1, 2, 3 and listed ids 2, 3, 4 give
    /// the listed devices 2 and 3.
    /// </summary>
    public async Task<IEnumerable<T>> FetchAll<T>(Func<CancellationToken, Task<string>> urlGenerator, Func<CancellationToken, Task<IEnumerable<T>>> listGetter, CancellationToken cancellationToken)
        where T : Model.GenericDevice
    {
        string responseText = await urlGenerator(cancellationToken);

        LookForHueErrors(responseText);

        var entities = new List<T>();

        // Using Newtonsoft.Json.Linq because there is no way to map Dynamic data to a class structure.
        var json = JToken.Parse(responseText);
        if (json.Type == JTokenType.Object)
        {
            foreach (var element in ((JObject)json).Properties())
            {
                if (element.Name != "info")
                {
                    try
                    {
                        var entity = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(element.Value.ToString());
                        entity.Id = element.Name;
                        entities.Add(entity);
                    }
                    catch (Exception e)
                    {
                        Log.Warning($"Could not parse #{element} as device class: {e}");
                    }
                }
            }
        }

        // For GetLights and GetSensors this is ListLights or ListSensors, which throw
        // InvalidOperationException when Username is null.
        var instanceEntities = await listGetter(cancellationToken);

        var updatedEntities = new List<T>();
        foreach (var parsedEntity in entities)
        {
            // The inner loop stops at the first matching Id, so each parsed id contributes at most
            // one device.
            foreach (var instanceEntity in instanceEntities)
            {
                if (instanceEntity.Id == parsedEntity.Id)
                {
                    updatedEntities.Add(instanceEntity);
                    break;
                }
            }
        }

        return updatedEntities;
    }

    /// <summary>
    /// JObject.Parse throws if the reply is not a JSON object. The result is true only when the
    /// "info" property's text equals Model.Error.ERROR_QUERY_TYPE_INVALID; a missing property is
    /// compared as null.
    /// </summary>
    private static async Task<bool> CheckSuccessful(Func<CancellationToken, Task<string>> fetch, CancellationToken cancellationToken)
    {
        var detectedJToken = JObject.Parse(await fetch(cancellationToken))["info"];
        var json = (detectedJToken != null) ? detectedJToken.ToString() : null;
        return json == Model.Error.ERROR_QUERY_TYPE_INVALID;
    }

    public Task<bool> IsAuthorizedForLights(CancellationToken cancellationToken)
    {
        return CheckSuccessful(GetLightsXml, cancellationToken);
    }

    public Task<bool> IsAuthorizedForSensors(CancellationToken cancellationToken)
    {
        return CheckSuccessful(GetSensorsXml, cancellationToken);
    }

    public async Task SetGroupLights(object states, CancellationToken cancellationToken)
    {
        // The parameter is cast to a string array, so any other non-null type throws
        // InvalidCastException. A null or empty array sends "{}", and otherwise the strings go
        // under "alert", e.g. {"alert":["a","b"]}.
        var tempState = (string[])states;
        var tempObject = new JObject();

        if (tempState != null && tempState.Length != 0)
        {
            tempObject["alert"] = JArray.FromObject(tempState);
        }

        // Formatting.None posts the JSON compactly without indentation.
        var responseText = await this.PostText(string.Format(ResourceStrings.Lookup(27707), IpAddress, Username), tempObject.ToString(Newtonsoft.Json.Formatting.None), cancellationToken);
        LookForHueErrors(responseText);
    }

    public async Task DeleteUser(CancellationToken cancellationToken)
    {
        // Posts an empty body through PostText to a URL built from IpAddress and Username.
        var responseText = await this.PostText(string.Format(ResourceStrings.Lookup(27729), IpAddress, Username), "", cancellationToken);
        LookForHueErrors(responseText);
    }

    public Task DeleteLight(string id, CancellationToken cancellationToken)
    {
        // For example, DeleteLight("5") passes the collection "/lights" and the id "5" into the
        // delete URL template.
        return DeleteResource("/lights", id, cancellationToken);
    }

    public Task DeleteSensor(string id, CancellationToken cancellationToken)
    {
        return DeleteResource("/sensors", id, cancellationToken);
    }

    private async Task DeleteResource(string collection, string id, CancellationToken cancellationToken)
    {
        // The request is made through DeleteText, so the bridge reply is still passed through
        // LookForHueErrors.
        var responseText = await this.DeleteText(string.Format(ResourceStrings.Lookup(27724), IpAddress, Username, collection, id), cancellationToken);
        LookForHueErrors(responseText);
    }

    /// <summary>
    /// A reply counts as an error only if it deserializes as an array of HueResponse and the first
    /// element carries an Error. Any reply that will not deserialize that way, such as the object
    /// returned for device lists, passes silently.
    /// </summary>
    private void LookForHueErrors(string response)
    {
        Model.HueResponse[] testForErrors = null;
        try
        {
            testForErrors = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.HueResponse[]>(response);
        }
        catch (Exception)
        {
            return; // could not deserialize to an error message. Probably no error.
        }

        if (testForErrors[0].Error != null)
        {
            // HueException carries the bridge's first error object; later elements of the array
            // are not inspected.
            throw new HueException(testForErrors[0].Error);
        }
    }

    /// <summary>
    /// The HTTP method comes from the resource lookup and the body is UTF-8 encoded. No
    /// success-status check is made here, so an error body is returned for LookForHueErrors to
    /// examine.
    /// </summary>
    private async Task<string> PostText(string url, string body, CancellationToken cancellationToken)
    {
        try
        {
            var request = new HttpRequest
            {
                Method = ResourceStrings.Lookup(27755),
                Url = new Uri(url),
                Body = System.Text.Encoding.UTF8.GetBytes(body)
            };
            var result = await restClient.SendRequestAsync(request, cancellationToken);
            return System.Text.Encoding.UTF8.GetString(result.Body);
        }
        catch (TaskCanceledException e)
        {
            // The TaskCanceledException handler must come before the general one, otherwise
            // cancellations would surface as IOException. Cancellation through the caller's token
            // is reported as a timeout too.
            throw new System.TimeoutException("Timeout occurred!", e);
        }
        catch (Exception e)
        {
            throw new System.IO.IOException("Could not get bridge device config", e);
        }
    }

    private async Task<string> ReadText(string url, CancellationToken cancellationToken)
    {
        string result;
        try
        {
            // Reads the reply body as a string; the same two-way exception mapping as PostText
            // applies.
            result = await restClient.FetchStringAsync(url, cancellationToken);
        }
        catch (TaskCanceledException e)
        {
            throw new System.TimeoutException("Timeout occurred!", e);
        }
        catch (Exception e)
        {
            throw new System.IO.IOException("Could not get bridge device config", e);
        }
        return result;
    }

    private async Task<string> SendRequest(string url, string body, CancellationToken cancellationToken)
    {
        try
        {
            var request = new HttpRequest
            {
                Url = new Uri(url),
                Method = "PUT",
                Body = body != null && body.Length > 0 ? System.Text.Encoding.UTF8.GetBytes(body) : null
            };
            var result = await restClient.SendRequestAsync(request, cancellationToken);
            // EnsureSuccess sits inside the try, so an unsuccessful status becomes an IOException
            // from the general handler below.
            result.EnsureSuccess();

            // A reply without a body yields null rather than an empty string.
            if (result.Body == null)
            {
                return null;
            }

            return System.Text.Encoding.UTF8.GetString(result.Body);
        }
        catch (TaskCanceledException e)
        {
            throw new System.TimeoutException("Timeout occurred!", e);
        }
        catch (Exception e)
        {
            throw new System.IO.IOException("Could not get bridge device config", e);
        }
    }

    private async Task<string> DeleteText(string url, CancellationToken cancellationToken)
    {
        try
        {
            // Sends a DELETE with no body and decodes the reply as UTF-8 for the caller to check
            // for bridge errors.
            var result = await restClient.SendRequestAsync(new HttpRequest { Method = "DELETE", Url = new Uri(url) }, cancellationToken);
            return System.Text.Encoding.UTF8.GetString(result.Body);
        }
        catch (TaskCanceledException e)
        {
            throw new System.TimeoutException("Timeout occurred!", e);
        }
        catch (Exception e)
        {
            throw new System.IO.IOException("Could not get bridge device config", e);
        }
    }
}

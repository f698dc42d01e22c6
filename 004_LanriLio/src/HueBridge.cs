/*
 * Represents one bridge at a fixed IP address and lazily fetches its JSON config and XML
 * description over plain HTTP. Load methods fetch only when nothing is cached, and Refresh methods
 * clear the cache first. Both report success as a bool instead of throwing. FetchWithinAsync
 * applies the optional timeout on top of the caller's cancellation token.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using LanriLio.Bridge.Protocols.Hue.Lib.Model;
using Newtonsoft.Json;

internal class HueBridge
{
    private readonly IPAddress _ipAddress;
    private HueDescription _hueDescription;
    public BridgeConfig Config;
    
    public IPAddress IPAddress => _ipAddress;
    public Uri DescriptionUri => new Uri($"http://{IPAddress}/description.xml");
    public Uri ConfigUri => new Uri($"http://{IPAddress}/api/config");
    /// <summary>
    /// These return null until a config has loaded.
    /// </summary>
    public string BridgeId => Config?.BridgeId;
    public string Name => Config?.Name;
    public string ModelId => Config?.ModelId;
    public Version ApiVersion => Config?.ApiVersion;
    
    public HueBridge(IPAddress ipAddress)
    {
        _ipAddress = ipAddress;
    }

    public async Task<bool> RefreshConfigAsync(NetworkHttpClient httpClient, TimeSpan timeout, CancellationToken cancellationToken)
    {
        Config = null;
        return await LoadConfigAsync(httpClient, timeout, cancellationToken);
    }

    public async Task<bool> LoadConfigAsync(NetworkHttpClient httpClient, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // A cached config returns true without any request; call RefreshConfigAsync to force a new
        // fetch.
        if(Config != null)
            return true;
        
        try
        {
            var contentString = await FetchWithinAsync(httpClient, ConfigUri, timeout, cancellationToken);
            Config = JsonConvert.DeserializeObject<BridgeConfig>(contentString);
        }
        catch (Exception)
        {
            // Network errors, cancellation, timeout and bad JSON all end here, leaving Config
            // null.
            return false;
        }
        return true;
    }

    public async Task<bool> RefreshDescriptionAsync(NetworkHttpClient httpClient, TimeSpan timeout, CancellationToken cancellationToken)
    {
        _hueDescription = null;
        return await LoadDescriptionAsync(httpClient, timeout, cancellationToken);
    }
    
    public async Task<bool> LoadDescriptionAsync(NetworkHttpClient httpClient, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Same caching rule as LoadConfigAsync: once a description is parsed, later calls return
        // true without a request.
        if(_hueDescription != null)
            return true;
        
        try
        {
            var contentString = await FetchWithinAsync(httpClient, DescriptionUri, timeout, cancellationToken);
            
            var serializer = new XmlSerializer(typeof(HueDescription));
            // The string is re-encoded to UTF-8 bytes for the XmlReader. DTDs are ignored and no
            // resolver is set, so the reader won't fetch external resources while parsing.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(contentString)))
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                _hueDescription = (HueDescription) serializer.Deserialize(reader);
            }
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    private static async Task<string> FetchWithinAsync(NetworkHttpClient httpClient, Uri uri, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Linking means either the caller's token or the timer below cancels the fetch. A negative
        // timeout, like zero, sets no limit. Disposing the source after the await releases the
        // timer.
        using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
        {
            // A zero timeout, as BridgeDiscovery passes, sets no time limit.
            if (timeout > TimeSpan.Zero)
                cts.CancelAfter(timeout);
            return await httpClient.FetchStringAsync(uri.ToString(), cts.Token);
        }
    }

    public override string ToString()
    {
        return $"{IPAddress}/{BridgeId}";
    }
}

/*
 * Video display view model that exposes the data value's string as a stream URL and builds RTSP
 * connection parameters for it. When no device is found, the URL is used directly. With a device,
 * it looks up the device's bridge in CloudCache and asks DataBroker for a proxy-mapped URL. It
 * then connects straight to the mapped URL when the bridge is on the LAN, and otherwise through
 * the relay endpoint with the session's credentials. A null result means the stream cannot be
 * reached.
 */
using Talratix.Cloud;
using Talratix.Model;
using RtspClientSharp;
using System;
using System.Threading.Tasks;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    class VideoDisplayVM : WidgetVM, IVideoDisplay
    {

        public string Value { get {
                return DataValue.StringValue;
            } }

        public VideoDisplayVM(InterfaceElement element, Model.Mapper mapper) : base(element, mapper)
        {

        }


        /// <summary>
        /// Returns the RTSP connection parameters. Or null if unable to connect.
        /// This method may require an RTSP mapping request.
        /// </summary>
        /// <param name="ctoken">A <see cref="System.Threading.CancellationToken"/></param>
        /// <returns></returns>
        public async Task<ConnectionParameters> GetRTSPConnectionParameters(System.Threading.CancellationToken ctoken)
        {
            // Without a URL there is nothing to connect to.
            if (Value == null)
            {
                return null;
            }
            string videoUrl = Value;
            ConnectionParameters connParams;
            // With no device the plain URL is used; new Uri throws UriFormatException if the text
            // is not a valid URI.
            var device = GetDevice();

            if (device != null)
            {
                HomeBridge bridge = CloudCache.GetHomeBridge(device.BridgeName, device.BridgeOwnerName);

                // A device whose bridge is not in the cache cannot be reached.
                if(bridge == null)
                {
                    return null;
                }

                // GetMappedUrlAsync returns null if the mapping request fails; the caller then
                // gets null as "unable to connect".
                var mappedUrl = await GetMappedUrlAsync(videoUrl, ctoken);
                if (mappedUrl == null)
                {
                    return null;
                }
                // The session values are read on every call, so they match the current session.
                var pfx = AppContext.GetSessionPfx();
                var authToken = AppContext.GetAuthToken();
                var sessionId = AppContext.CurrentSessionId;

                // On the LAN the mapped URL is enough, with no relay or credentials.
                if (bridge.IsOnLAN())
                {
                    connParams = new ConnectionParameters(new Uri(mappedUrl));
                }
                else
                { 
                    // GetEndpointUrl repeats the device and bridge lookup; it returns null if
                    // either is missing.
                    var endpointUrl = GetEndpointUrl();
                    // Both the mapped URL and the original URL are passed, along with the relay
                    // endpoint and session credentials.
                    connParams = new ConnectionParameters(new Uri(mappedUrl),
                        endpointUrl,
                        pfx,
                        authToken,
                        sessionId,   
                        videoUrl);
                }
            }

            else
            {
                connParams = new ConnectionParameters(new Uri(Value));
            }
            return connParams;
        }

        private async Task<string> GetMappedUrlAsync(string url, System.Threading.CancellationToken ctoken)
        {
            // Failures go to DefaultErrorHandler; only a successful result yields its Data.
            var result =  await DataBroker.GetProxyMappedUrl(url, DefaultErrorHandler, ctoken);
            if(result.Succeeded)
            {
                return result.Data;
            }
            return null;
        }

        private string GetEndpointUrl()
        {
            var device = GetDevice();
            if (device == null)
            {
                return null;
            }
            HomeBridge bridge = CloudCache.GetHomeBridge(device.BridgeName, device.BridgeOwnerName);
            if (bridge == null)
            {
                return null;
            }

            // The bridge's relay server URI is passed through Util.GetLocalUrl before use.
            return Util.GetLocalUrl(bridge.RelayServerURI);
        }

        protected override void HandleValueUpdated()
        {
            // Notifies bindings that the URL changed; connection parameters are only built when
            // GetRTSPConnectionParameters is called again.
            this.OnPropertyChanged(nameof(Value));
        }
    }
}

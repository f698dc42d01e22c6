/*
 * Acts as the upstream half of an RTSP proxy. It keeps one TCP RTSP session to a source server,
 * rewrites and resends requests that arrive from the proxy's server side, and hands the source's
 * responses and media back to the paired RtspServer. Requests go through the Send* methods, which
 * swap the proxy URL for the source URL, add Basic or Digest authorization once a 401 challenge
 * has been parsed, and stop the whole session on any send failure. Responses arrive on the
 * listener's MessageReceived event. Media arrives on the DataReceived event of the TCP listener
 * and of per-track UDP socket pairs opened during SETUP, and is relayed only for channels
 * registered through AddMediaTransport2Map. Connect must succeed and SetRTSPServer must be called
 * before anything can be relayed, and Stop clears the session, UDP pairs and transport map and can
 * cascade to the server side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Rtsp;
using Rtsp.Messages;
using System.Text;

namespace RtspProxy
{
    public class RtspClient
    {
        /// <summary>
        /// Connection states of the upstream TCP session. Only Connected lets ProxyPackets forward
        /// media and makes Connect return early.
        /// </summary>
        enum RTSP_SOCKET_STATUS
        {
            WaitingToConnect,
            Connecting,
            Disconnected,
            Connected,
        }

        //Rtsp related members
        private readonly RtspUtils.LogDebug logger;
        /// <summary>
        /// Serializes Connect and Stop, so the listener is created, started, stopped and disposed
        /// by one thread at a time.
        /// </summary>
        private readonly object rtspClientLock = new object();
        /// <summary>
        /// Guards replacing rtspServer and the PLAY/TEARDOWN response paths that dereference it
        /// more than once.
        /// </summary>
        private readonly object rtspServerLock = new object();
        /// <summary>
        /// One lock covers both url2UDPPair and port2UDPSocket, because SETUP adds to both and Stop
        /// clears both.
        /// </summary>
        private readonly object udpPairDicLock = new object();
        /// <summary>
        /// volatile so that Connected, read without a lock by ProxyPackets on another thread, sees
        /// the latest state written under rtspClientLock.
        /// </summary>
        private volatile RTSP_SOCKET_STATUS rtspSocketStatus;
        private RtspListener rtspClient;
        private RtspServer rtspServer;

        /// <summary>
        /// Holds one UDP socket pair per SETUP target URL, so a repeated SETUP for the same track
        /// reuses its ports. The SETUP response handler finds the pair again under the same key.
        /// </summary>
        private readonly Dictionary<string, UDPSocket> url2UDPPair;
        /// <summary>
        /// Each pair is stored twice, under its data port and under its control port, so
        /// ProxyPackets can find it from either port. Stop relies on this layout to stop each pair
        /// once.
        /// </summary>
        private readonly Dictionary<int, UDPSocket> port2UDPSocket;

        /// <summary>
        /// Filled only through AddMediaTransport2Map and read by ExternalRtpDataReceived, which
        /// looks entries up by the Channel of incoming data. It is locked on itself rather than on
        /// a separate lock object.
        /// </summary>
        private readonly Dictionary<int, MediaTransport> mediaTransportMap; // udp port mapped to RtspClient

        private readonly string sourceUrl;
        private readonly string username;
        private readonly string password;
        /// <summary>
        /// authType, realm and nonce start null and are filled by ProcessAuthenticationHeader from
        /// a 401 challenge. Until then AddAuthorization adds nothing.
        /// </summary>
        private string authType;
        private string realm;
        private string nonce;
        /// <summary>
        /// Session id from the latest SETUP response, sent on the TEARDOWN that Stop issues.
        /// </summary>
        private string session;
        private Uri serverUri;

        /// <summary>
        /// Port range handed to each new UDPSocket opened during SETUP.
        /// </summary>
        private readonly int udpPortMin;
        private readonly int udpPortMax;

        public RtspClient(Uri serverUri, RtspUtils.LogDebug logger, int udpPortMin, int udpPortMax)
        {
            mediaTransportMap = new Dictionary<int, MediaTransport>();
            url2UDPPair = new Dictionary<string, UDPSocket>();
            port2UDPSocket = new Dictionary<int, UDPSocket>();
            this.logger = logger;
            this.udpPortMin = udpPortMin;
            this.udpPortMax = udpPortMax;
            //
            this.serverUri = serverUri;
            // sourceUrl is the value every forwarded request line is rewritten to and the uri used
            // in Digest authorization. It keeps the URI as given unless credentials are stripped
            // below.
            sourceUrl = serverUri.ToString();
            if (this.serverUri.UserInfo.Length > 0) // username and password?
            {
                try
                {
                    username = this.serverUri.UserInfo.Split(':')[0];
                    password = this.serverUri.UserInfo.Split(':')[1];
                    sourceUrl = this.serverUri.GetComponents(UriComponents.Fragment | UriComponents.Host | UriComponents.Path | UriComponents.Port | UriComponents.Query | UriComponents.Scheme, UriFormat.UriEscaped);
                    this.serverUri = new Uri(sourceUrl);
                }
                catch
                {
                    // With null credentials AddAuthorization returns early, so every request is
                    // sent without an Authorization header.
                    username = null;
                    password = null;
                    logger("Failed to parse username and password. Set username and password as empty. url:{0}", sourceUrl);
                }
            }
        }

        /// <summary>
        /// Must be called before responses or media can be relayed. Every relay path checks
        /// rtspServer for null and drops the message if it is unset.
        /// </summary>
        public void SetRTSPServer(RtspServer proxyServer)
        {
            lock (rtspServerLock)
            {
                rtspServer = proxyServer;
            }
        }


        private bool Connected => rtspSocketStatus == RTSP_SOCKET_STATUS.Connected;

        /// <summary>
        /// Returns true at once if already connected. Otherwise it opens the TCP channel, starts
        /// the listener and returns whether that worked, leaving the status Disconnected on any
        /// failure.
        /// </summary>
        public bool Connect()
        {
            try
            {
                lock (rtspClientLock)
                {
                    if (Connected) return true;
                    rtspSocketStatus = RTSP_SOCKET_STATUS.Connecting;

                    // connect a TCP channel to the server
                    var tryConnect = false;
                    var rtspSocket = default(RtspTcpTransport);
                    try
                    {
                        // A throwing constructor and a socket that comes back unconnected are
                        // handled below as the same failure.
                        rtspSocket = new RtspTcpTransport(serverUri.Host, serverUri.Port);
                    }
                    catch
                    {
                        tryConnect = true;
                    }
                    if (tryConnect || (rtspSocket == null) || !rtspSocket.Connected)
                    {
                        rtspSocketStatus = RTSP_SOCKET_STATUS.Disconnected;
                        logger("Unable to connect to RTSP server at {0}:{1} over TCP", serverUri.Host, serverUri.Port);
                        return false;
                    }
                    rtspSocketStatus = RTSP_SOCKET_STATUS.Connected;
                    // AutoReconnect is off, so the listener does not re-establish a dropped
                    // connection on its own.
                    rtspClient = new RtspListener(rtspSocket) { AutoReconnect = false };
                    // Handlers are attached before Start, so no response or interleaved data that
                    // arrives right after the listener starts is missed.
                    rtspClient.MessageReceived += ExternalRTSPMessageReceived;
                    rtspClient.DataReceived += ExternalRtpDataReceived;
                    logger("Client start rtspClient using TCPTransport");
                    rtspClient.Start();
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger("Caught exception in RtspClient Connect: {0}", ex);
                rtspSocketStatus = RTSP_SOCKET_STATUS.Disconnected;
                return false;
            }
        }

        /// <summary>
        /// A null listener, before Connect or after Stop, gives a null result, which counts as a
        /// failure. Any failure stops this side and, through Stop(true), the server side too.
        /// </summary>
        private bool SendMessage(RtspMessage message)
        {
            var result = rtspClient?.SendMessage(message);
            if (result.HasValue && result.Value)
            {
                return true;
            }
            else //If we don't succeed in sending a message it is better to stop.
            {
                Stop(true);
                return false;
            }
        }

        public bool SendOptions(RtspMessage externalOptionsRequest)
        {
            // OPTIONS is aimed at serverUri itself rather than at a rewritten command, and it
            // carries no authorization.
            RtspRequest optionsRequest = new RtspRequestOptions();
            optionsRequest.RtspUri = serverUri;
            return SendMessage(optionsRequest.CloneExternalRequest(externalOptionsRequest));
        }

        public bool SendDescribe(RtspMessage externalDescribeRequest)
        {
            RtspRequest describeRequest = new RtspRequestDescribe();
            describeRequest.RtspUri = serverUri;
            // Authorization is added only when a challenge has already been parsed. The first
            // DESCRIBE to a protected server therefore goes out without it, gets a 401, and
            // ExternalRTSPMessageReceived resends it signed.
            AddAuthorization(describeRequest, username, password, authType, realm, nonce, sourceUrl);
            return SendMessage(describeRequest.CloneExternalRequest(externalDescribeRequest));
        }

        public bool SendSetup(RtspMessage externalSetupRequest, RtspTransport.LowerTransportType lowerTransportType, string proxyServerUrl)
        {
            RtspRequest setupRequest = new RtspRequestSetup { Command = externalSetupRequest.Command.Replace(proxyServerUrl, sourceUrl) };
            // The URL extracted here is the key for the UDP pair. The SETUP response handler
            // extracts it the same way from the original command to find that pair again.
            var urlPair = RtspUtils.GetServerUrlFromRequestCommand(setupRequest.Command, "SETUP");
            if (urlPair == null)
            {
                logger("Error sending setup request to external server");
                Stop(true);
                return false;
            }

            RtspTransport transport;
            UDPSocket socketPair = null;
            if (lowerTransportType == RtspTransport.LowerTransportType.UDP)
            {
                //Check if we already have opened the right UDP ports else open.
                lock (udpPairDicLock)
                {
                    if (!url2UDPPair.TryGetValue(urlPair, out socketPair))
                    {
                        // A new pair takes its data and control ports from the configured range.
                        // It feeds received packets into ExternalRtpDataReceived, the same handler
                        // used for TCP interleaved data.
                        socketPair = new UDPSocket(udpPortMin, udpPortMax);
                        socketPair.DataReceived += ExternalRtpDataReceived;
                        socketPair.Start();
                        url2UDPPair.Add(urlPair, socketPair);
                        port2UDPSocket.Add(socketPair.data_port, socketPair);
                        port2UDPSocket.Add(socketPair.control_port, socketPair);
                    }
                }
                // The proxy's own ports are offered to the source as client_port, so the source
                // sends media to this process rather than to the end player.
                transport = new RtspTransport()
                {
                    LowerTransport = RtspTransport.LowerTransportType.UDP,
                    IsMulticast = false,
                    ClientPort = new PortCouple(socketPair.data_port, socketPair.control_port),
                };
            }
            else if (lowerTransportType == RtspTransport.LowerTransportType.TCP)
            {
                // Only UDP upstream transport is handled. A TCP request ends the whole session
                // because no ports exist to map.
                logger("IP camera only supports TCP. Not implemented");
                Stop(true); //We don't know the ports
                return false;
            }
            else
            {
                logger("Unknown Lower Transport type");
                Stop(true); //We don't know the ports
                return false;
            }

            setupRequest.CloneExternalRequest(externalSetupRequest);
            // Set after cloning, and the indexer replaces any existing value, so the Transport
            // sent upstream names the proxy's UDP ports, not the player's.
            setupRequest.Headers["Transport"] = transport.ToString();
            AddAuthorization(setupRequest, username, password, authType, realm, nonce, sourceUrl);
            return SendMessage(setupRequest);
        }

        public bool SendPlay(RtspMessage externalPlayRequest, string proxyServerUrl)
        {
            // PLAY and the TEARDOWN, PAUSE, GET_PARAMETER, SET_PARAMETER, ANNOUNCE and RECORD
            // methods below follow one pattern. Each rewrites the request-line URL, adds
            // authorization when known, clones from the external request, sends, and stops
            // everything if the send fails.
            RtspRequest playRequest = new RtspRequestPlay { Command = externalPlayRequest.Command.Replace(proxyServerUrl, sourceUrl) };
            AddAuthorization(playRequest, username, password, authType, realm, nonce, sourceUrl);
            return SendMessage(playRequest.CloneExternalRequest(externalPlayRequest));
        }

        public bool SendTeardown(RtspMessage externalTeardownRequest, string proxyServerUrl)
        {
            // A TEARDOWN forwarded from the player does not stop this object; only Stop tears the
            // sessions down.
            RtspRequest teardownRequest = new RtspRequestTeardown { Command = externalTeardownRequest.Command.Replace(proxyServerUrl, sourceUrl) };
            AddAuthorization(teardownRequest, username, password, authType, realm, nonce, sourceUrl);
            return SendMessage(teardownRequest.CloneExternalRequest(externalTeardownRequest));
        }

        public bool SendPause(RtspMessage externalPauseRequest, string proxyServerUrl)
        {
            RtspRequest pauseRequest = new RtspRequestPause { Command = externalPauseRequest.Command.Replace(proxyServerUrl, sourceUrl) };
            AddAuthorization(pauseRequest, username, password, authType, realm, nonce, sourceUrl);
            return SendMessage(pauseRequest.CloneExternalRequest(externalPauseRequest));
        }

        public bool SendGetParameter(RtspMessage externalGetParameterRequest, string proxyServerUrl)
        {
            RtspRequest getParameterRequest = new RtspRequestGetParameter { Command = externalGetParameterRequest.Command.Replace(proxyServerUrl, sourceUrl) };
            AddAuthorization(getParameterRequest, username, password, authType, realm, nonce, sourceUrl);
            return SendMessage(getParameterRequest.CloneExternalRequest(externalGetParameterRequest));
        }

        public bool SendSetParameter(RtspMessage externalSetParameterRequest, string proxyServerUrl)
        {
            RtspRequest setParameterRequest = new RtspRequestSetParameter { Command = externalSetParameterRequest.Command.Replace(proxyServerUrl, sourceUrl) };
            AddAuthorization(setParameterRequest, username, password, authType, realm, nonce, sourceUrl);
            return SendMessage(setParameterRequest.CloneExternalRequest(externalSetParameterRequest));
        }

        public bool SendAnnounce(RtspMessage externalAnnounceRequest, string proxyServerUrl)
        {
            RtspRequest announceRequest = new RtspRequestAnnounce { Command = externalAnnounceRequest.Command.Replace(proxyServerUrl, sourceUrl) };
            AddAuthorization(announceRequest, username, password, authType, realm, nonce, sourceUrl);
            return SendMessage(announceRequest.CloneExternalRequest(externalAnnounceRequest));
        }

        public bool SendRecord(RtspMessage externalRecordRequest, string proxyServerUrl)
        {
            RtspRequest recordRequest = new RtspRequestRecord { Command = externalRecordRequest.Command.Replace(proxyServerUrl, sourceUrl) };
            AddAuthorization(recordRequest, username, password, authType, realm, nonce, sourceUrl);
            return SendMessage(recordRequest.CloneExternalRequest(externalRecordRequest));
        }

        /// <summary>
        /// toCascade decides whether the paired server is stopped as well. Errors anywhere are
        /// logged and swallowed, so Stop never throws.
        /// </summary>
        public void Stop(bool toCascade)
        {
            try
            {
                lock (rtspClientLock)
                {
                    if (rtspClient != null)
                    {
                        // A best-effort TEARDOWN with the stored session is sent straight through
                        // the listener, bypassing SendMessage, so a send failure cannot re-enter
                        // Stop.
                        RtspRequest teardownRequest = new RtspRequestTeardown();
                        teardownRequest.RtspUri = serverUri;
                        teardownRequest.Session = session;
                        AddAuthorization(teardownRequest, username, password, authType, realm, nonce, sourceUrl);
                        rtspClient.SendMessage(teardownRequest);
                        rtspClient.Stop();
                        rtspClient.Dispose();
                        rtspClient = null;
                    }
                    rtspSocketStatus = RTSP_SOCKET_STATUS.Disconnected;
                }

                lock (udpPairDicLock)
                {
                    foreach (var item in port2UDPSocket)
                    {
                        // Each pair appears under both of its ports, so stopping only at its
                        // data-port entry stops every pair exactly once.
                        if (item.Key == item.Value.data_port)
                        {
                            try
                            {
                                item.Value.Stop(); // Both port of the pair refer to the same object.
                            }
                            catch
                            {
                                // Ignore any error; an error might be thrown as the socket is being closed;
                            }
                        }
                    }
                    // Both maps are cleared together, so a later SETUP opens fresh pairs.
                    port2UDPSocket.Clear(); // url2UDPPair refershes here
                    url2UDPPair.Clear();
                }

                lock (mediaTransportMap)
                {
                    // Transport mappings are dropped, so any data still delivered is logged and
                    // ignored by ExternalRtpDataReceived.
                    mediaTransportMap.Clear();
                }
                // Passes false, the value that in this class's own Stop means "do not stop the
                // peer in turn".
                if (toCascade)
                    rtspServer?.Stop(false);

                lock (rtspServerLock)
                {
                    // Clearing the reference makes every later relay attempt a no-op until
                    // SetRTSPServer is called again.
                    rtspServer = null;
                }
            }
            catch (Exception ex)
            {
                logger("Caught exception in RtspClient Stop: {0}", ex);
            }
        }

        //Will forward packets to the external stream.
        public void ProxyPackets(MediaTransport mediaTransport, byte[] data)
        {
            //If not keep all connections warm by streaming Dummy data we should change this function below.
            if (!Connected)
            {
                // Packets from the player are dropped while the upstream session is not Connected.
                return;
            }
            // Write out UDP traffic: The reason for using one UDPClient is that we 
            // have to reply from the same port data was sent against... 
            // This implementation only works for running one stream at a time.

            UDPSocket udpSocketPair;
            lock (udpPairDicLock)
            {
                // ProxyPort must be one of the ports of a pair opened by SendSetup, because the
                // reply has to leave from the port the source sent to.
                if (!port2UDPSocket.TryGetValue(mediaTransport.ProxyPort, out udpSocketPair))
                {
                    logger("ProxyClient error: Cannot find udp socket corresponding to {0}", mediaTransport.ProxyPort);
                    return;
                }
            }

            // Port parity picks the socket: an even TargetPort goes out from the data (RTP) port
            // and an odd one from the control (RTCP) port. For example, 5000 uses the data socket
            // and 5001 the control socket.
            if ((mediaTransport.TargetPort % 2) == 0)
            {
                udpSocketPair.Write_To_Data_Port(data, mediaTransport.Hostname, mediaTransport.TargetPort);
            }
            else
            {
                udpSocketPair.Write_To_Control_Port(data, mediaTransport.Hostname, mediaTransport.TargetPort);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each port can be registered once until Stop
        /// clears the map.
        /// </summary>
        public void AddMediaTransport2Map(int port, MediaTransport mediaTransport)
        {
            lock (mediaTransportMap)
            {
                mediaTransportMap.Add(port, mediaTransport );
            }
        }

        //this methods receives data from the external camera and forward the data to the player
        private void ExternalRtpDataReceived(object sender, RtspChunkEventArgs e)
        {
            try
            {
                // Called for TCP interleaved data and for both UDP sockets. Channel is the key
                // looked up in mediaTransportMap.
                var receivedData = e.Message as RtspData;
                MediaTransport mediaTransport;
                lock (mediaTransportMap)
                {
                    // Data on a channel with no registered transport is logged and dropped rather
                    // than treated as an error.
                    if (!mediaTransportMap.TryGetValue(receivedData.Channel, out mediaTransport))
                    {
                        logger("Ingore data on channel " + receivedData.Channel);
                        return;
                    }
                }
                // Forwarding goes through the server side; with no server set, the data is
                // dropped.
                rtspServer?.ProxyPackets(mediaTransport, receivedData.Data);
            }
            catch (Exception ex)
            {
                logger("Caught exception in RtspClient ExternalRtpDataReceived:{0}", ex);
                // Any exception while relaying media ends both sides of the proxy.
                Stop(true);
            }
        }

        /// <summary>
        /// Receives RTSP messages, the only ones we need to have a look at is the SETUP, PLAY and TEARDOWN.
        /// The rest is fowarded to the external client.
        /// </summary>
        private void ExternalRTSPMessageReceived(object sender, RtspChunkEventArgs e)
        {
            try
            {
                var receivedRtspResponse = e.Message as RtspResponse; // RECEIVE RTSP MESSAGE
                logger("<=server");
                RtspUtils.PrintRTSPMessage(receivedRtspResponse, logger);
                // Non-OK responses never reach the player. Each one is either answered by
                // resending the request with authorization or ends the session.
                if (!receivedRtspResponse.IsOk)
                {
                    // A 401 for a request that already carried Authorization means the credentials
                    // were rejected, so the new challenge is not retried.
                    if ((receivedRtspResponse.ReturnCode == 401) && (receivedRtspResponse.OriginalRequest.Headers.ContainsKey(RtspHeaderNames.Authorization)))
                    {
                        // The authentication was wrong.  We can't recover from this.
                        Stop(true);
                        return;
                    }
                    else if ((receivedRtspResponse.ReturnCode == 401) && (receivedRtspResponse.Headers.ContainsKey(RtspHeaderNames.WWWAuthenticate)))
                    {
                        // The server has returned an authentication challenge. Process that challenge to construct our response.
                        // We can expect to get multiple authentication requests in response to progressive SETUP messages.
                        // Note that we don't actually care about the URL being imaged by SETUP.
                        ProcessAuthenticationHeader(receivedRtspResponse);
                    }
                    else
                    {
                        // Any other non-OK response cannot be recovered by resending.
                        Stop(true);
                        return;
                    }
                    // A 401 challenge is answered by resending the request once with the
                    // authorization built from it.
                    var resendRequest = receivedRtspResponse.OriginalRequest.Clone() as RtspMessage;
                    // The resent clone is signed with the realm and nonce just parsed. When a
                    // header is added, a further 401 for it takes the first branch and stops.
                    AddAuthorization(resendRequest, username, password, authType, realm, nonce, sourceUrl);
                    SendMessage(resendRequest);
                    return;
                }
                // A response whose CSeq matched no request sent by this listener has no
                // OriginalRequest and is not relayed.
                if (receivedRtspResponse.OriginalRequest == null)
                {
                    logger("Ignore message that does not match any original request CSeq:{0}", receivedRtspResponse.CSeq);
                    return;
                }
                if (receivedRtspResponse.OriginalRequest is RtspRequestOptions)
                {
                    // OPTIONS and DESCRIBE responses are handed to the server side as received.
                    rtspServer?.SendOptionsResponse(receivedRtspResponse);
                }
                else if (receivedRtspResponse.OriginalRequest is RtspRequestDescribe)
                {
                    rtspServer?.SendDescribeResponse(receivedRtspResponse);
                }
                else if (receivedRtspResponse.OriginalRequest is RtspRequestSetup)
                {
                    if (!receivedRtspResponse.Headers.ContainsKey(RtspHeaderNames.Transport))
                    {
                        logger("Missing transport in SETUP response from external server");
                        Stop(true);
                        return;
                    }
                    // Kept for the TEARDOWN that Stop sends.
                    session = receivedRtspResponse.Session;
                    var transport = RtspTransport.Parse(receivedRtspResponse.Headers[RtspHeaderNames.Transport]);
                    if (transport.IsMulticast)
                    {
                        logger("Multicast is not supported yet");
                        Stop(true);
                        return;
                    }
                    else
                    {
                        // Same key that SendSetup used when opening the pair, extracted from the
                        // original request's command.
                        var urlPair = RtspUtils.GetServerUrlFromRequestCommand(receivedRtspResponse.OriginalRequest.Command, "SETUP");
                        UDPSocket socketPair;
                        lock (udpPairDicLock)
                        {
                            if (!url2UDPPair.TryGetValue(urlPair, out socketPair))
                            {
                                logger("Error");
                                Stop(true);
                                return;
                            }
                        }

                        // Media is accepted only from serverUri.Host. A Transport source naming
                        // any other host ends the session.
                        if (!string.IsNullOrEmpty(transport.Source) && transport.Source != serverUri.Host)
                        {
                            logger("This is not supported to use source different from serverUri.Host");
                            Stop(true);
                            return;
                        }
                        // The server side receives the upstream response together with the socket
                        // pair and the source host.
                        rtspServer?.SendSetupResponse(receivedRtspResponse, socketPair, serverUri.Host);
                    }
                }
                else if (receivedRtspResponse.OriginalRequest is RtspRequestPlay)
                {
                    lock (rtspServerLock)
                    {
                        if (rtspServer == null)
                            return;
                        // Finds the player's PLAY through the ExternalCSeq carried on the
                        // forwarded request. The player is then answered with a response created
                        // from that request and cloned from the upstream one.
                        var originalExternalClientRequest = rtspServer.LookupReceivedRequestWithExternalCSeq(receivedRtspResponse.OriginalRequest.ExternalCSeq);
                        if (originalExternalClientRequest != null)
                        {
                            var response = (originalExternalClientRequest as RtspRequestPlay).CreateResponse();
                            rtspServer.SendMessage(response.CloneExternalMessage(receivedRtspResponse));
                            return;
                        }
                    }
                    // Reached only when the player's PLAY could not be found. A missing server
                    // returns earlier without stopping.
                    logger("Missing originalExternalClientRequest");
                    Stop(true);
                }
                else if (receivedRtspResponse.OriginalRequest is RtspRequestTeardown)
                {
                    lock (rtspServerLock)
                    {
                        if (rtspServer == null)
                            return;
                        // Same matching by ExternalCSeq as for PLAY, applied to the player's
                        // TEARDOWN.
                        var originalExternalClientRequest = rtspServer.LookupReceivedRequestWithExternalCSeq(receivedRtspResponse.OriginalRequest.ExternalCSeq);
                        if (originalExternalClientRequest != null)
                        {
                            var response = (originalExternalClientRequest as RtspRequestTeardown).CreateResponse();
                            rtspServer.SendMessage(response.CloneExternalMessage(receivedRtspResponse));
                            return;
                        }

                    }
                    // As with PLAY, an unmatched TEARDOWN response stops both sides. Responses to
                    // PAUSE, GET_PARAMETER, SET_PARAMETER, ANNOUNCE and RECORD match none of these
                    // branches and are not relayed.
                    logger("Missing originalExternalClientRequest");
                    Stop(true);
                }
            }
            catch (Exception ex)
            {
                logger("Caught exception in RtspClient ExternalRTSPMessageReceived:{0}", ex);
                Stop(true);
            }
        }

        /// <summary>
        /// Adds an Authorization header only when scheme, username, password and realm are all
        /// known, plus a nonce for Digest. Otherwise the message goes out unchanged. The parameters
        /// shadow the fields of the same names.
        /// </summary>
        private void AddAuthorization(RtspMessage message, string username, string password, string auth_type, string realm, string nonce, string url)
        {
            if (auth_type == null)
                return;
            if ((username == null) || (username.Length == 0))
                return;
            if ((password == null) || (password.Length == 0))
                return;
            if ((realm == null) || (realm.Length == 0))
                return;
            if (auth_type.Equals("Digest"))
            {
                if ((nonce == null) || (nonce.Length == 0))
                    return;
            }

            // Credentials user and pw give "user:pw", whose UTF-8 bytes encode to the header value
            // "Basic dXNlcjpwdw==".
            if (auth_type.Equals("Basic"))
            {
                // For Basic authentication, the response never changes so we can simply add it as a header and forget it
                var auth_pair = username + ":" + password;
                var encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(auth_pair));
                var responseValue = "Basic " + encoded;
                message.Headers.Add(RtspHeaderNames.Authorization, responseValue);
            }
            else if (auth_type.Equals("Digest"))
            {
                // The method name enters HA2, so each request type gets its own response value.
                var method = message.Method;
                // For Digest authentication, we need to construct the authorization header from a series of pieces and add it to the request each time, taking into account the method and url.
                var md5 = MD5.Create();
                // This is the RFC 2617 form without qop: HA1 = MD5(username:realm:password), HA2 =
                // MD5(method:uri), response = MD5(HA1:nonce:HA2). The uri is always sourceUrl, not
                // the request's own URL.
                string HA1 = RtspUtils.CalculateMD5Hash(md5, username + ":" + realm + ":" + password);
                string HA2 = RtspUtils.CalculateMD5Hash(md5, method + ":" + url);
                string response = RtspUtils.CalculateMD5Hash(md5, HA1 + ":" + nonce + ":" + HA2);
                message.Headers.Add(RtspHeaderNames.Authorization, "Digest username=\"" + username + "\", realm=\"" + realm + "\", nonce=\"" + nonce + "\", uri=\"" + url + "\", response=\"" + response + "\"");
            }
        }

        /// <summary>
        /// Process the 401 Unauthorized WWW-Authenticate reply from the server.
        /// </summary>
        /// <param name="message"></param>
        private void ProcessAuthenticationHeader(RtspResponse message)
        {
            // Indexing assumes the header is present; the only caller checks for WWW-Authenticate
            // first.
            var authHeader = message.Headers[RtspHeaderNames.WWWAuthenticate];
            string options;
            // The scheme is matched case-insensitively and its word is stripped. For example,
            // Digest realm="cam", nonce="abc" sets authType to Digest and leaves realm="cam",
            // nonce="abc" to parse.
            if (authHeader.StartsWith("basic", StringComparison.InvariantCultureIgnoreCase))
            {
                authType = "Basic";
                options = authHeader.Substring(5);
            }
            else if (authHeader.StartsWith("digest", StringComparison.InvariantCultureIgnoreCase))
            {
                authType = "Digest";
                options = authHeader.Substring(6);
            }
            else
            {
                // Any other scheme clears authType, so AddAuthorization stops adding headers.
                // realm and nonce keep their earlier values.
                authType = null;
                return;
            }
            foreach (var s in options.Split(','))
            {
                // Splitting only at the first '=' keeps any '=' inside a value. Names are compared
                // case-sensitively, values are trimmed of spaces and quotes so realm="cam" gives
                // cam, and parameters other than realm and nonce are ignored.
                var option = s.Trim().Split(new char[] { '=' }, 2);
                if ((option.Count() >= 2) && (option[0].Trim().Equals("realm")))
                    realm = option[1].Trim(new char[] { ' ', '\"' });
                else if ((option.Count() >= 2) && (option[0].Trim().Equals("nonce")))
                    nonce = option[1].Trim(new char[] { ' ', '\"' });
            }
        }
    }
}

/*
 * Acts as the listening half of an RTSP proxy: it accepts an external client's RTSP session
 * through a WebSocket relay transport, forwards each request to the paired RtspClient, and relays
 * that client's responses back with the client's own CSeq. SETUP replies also build two
 * port/channel maps, one held here and one in the RtspClient, so that media can cross in both
 * directions. Data arriving from the external client is looked up here and handed to
 * RtspClient.ProxyPackets, and the RtspClient calls ProxyPackets here for the opposite direction.
 * StartListen must run before any traffic flows, and Stop clears all shared maps and, when
 * cascading, also stops the paired client.
 */
using Rtsp;
using Rtsp.Messages;
using static Rtsp.RtspUtils;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace RtspProxy
{
    public class RtspServer
    {
        /// <summary>
        /// Set to null by Stop, so any later call through the null-conditional operator quietly
        /// does nothing.
        /// </summary>
        private RtspClient rtspClient;
        RtspListener rtspListener;
        /// <summary>
        /// Guards creating and tearing down rtspListener. Each dictionary is locked on itself
        /// instead, because listener events and RtspClient callbacks can touch them from other
        /// threads.
        /// </summary>
        object rtspServerLock = new object();
        /// <summary>
        /// Host part of the listener's remote address, used as the target host in the media entries
        /// handed to the RtspClient.
        /// </summary>
        string clientHostname = "";
        Authentication auth = null;
        private readonly Uri relayUri;
        private readonly string Id;
        private string serverUrl;
        private readonly LogDebug logger;
        /// <summary>
        /// Maps the interleaved channel (TCP) or proxy port that the external client sends on to
        /// the server-side endpoint where that data should go.
        /// </summary>
        readonly Dictionary<int, MediaTransport> mediaTransportMap = new Dictionary<int, MediaTransport>();
        /// <summary>
        /// Holds SETUP responses that were answered with 461. The key is the full request command
        /// line, so a retried SETUP with the same line can be answered without going back to the
        /// server.
        /// </summary>
        readonly Dictionary<string, SetUpResponseDetail> setupCommand2ServerSetUpResponse = new Dictionary<string, SetUpResponseDetail>();
        /// <summary>
        /// Each UDPSocket is stored twice, once under its data port and once under its control
        /// port.
        /// </summary>
        readonly Dictionary<int, UDPSocket> port2UDPSocket = new Dictionary<int, Rtsp.UDPSocket>();
        readonly int udpPortMin;
        readonly int udpPortMax;
        

        #region Constructor

        /// <summary>
        /// Registers this instance with the client first, so the client can call back into the
        /// SendXxxResponse methods and ProxyPackets. udpPortMin and udpPortMax are passed on
        /// unchanged to any UDPSocket created here.
        /// </summary>
        public RtspServer(RtspClient rtspClient, Uri relayUri, string Id, LogDebug logger, int udpPortMin, int udpPortMax)
        {
            this.rtspClient = rtspClient;
            //notify the rtsp client about its rtsp server
            this.rtspClient.SetRTSPServer(this);
            this.relayUri = relayUri;
            this.Id = Id;
            this.logger = logger;
            this.udpPortMin = udpPortMin;
            this.udpPortMax = udpPortMax;
        }

        #endregion

        #region RTSP Server RtspClientListening
        /// <summary>
        /// Calling it again while a listener exists returns at once. pfx and accessToken are only
        /// passed on to the relay transport.
        /// </summary>
        public void StartListen(string pfx, string accessToken)
        {
            try
            {
                lock (rtspServerLock)
                {
                    if (rtspListener != null)
                    {
                        return;
                    }
                    logger("StartListen");
                    // Connect to relay server
                    RtspWsTransport rtspWsTransport = new RtspWsTransport(relayUri.ToString(), Id, pfx, accessToken, logger);
                    // Listen for clients
                    rtspListener = new RtspListener(rtspWsTransport);
                    // Both handlers are attached before Start, so nothing that arrives right after
                    // the connection opens is missed.
                    rtspListener.MessageReceived += ExternalRTSPMessageReceived;
                    rtspListener.DataReceived += ExternalRtpDataReceived;
                    clientHostname = rtspListener.RemoteAdress.Split(':')[0];
                    rtspListener.Start();
                }
            }
            catch (SocketException ex)
            {
                logger("The external client disconnected:{0}", ex);
                // Any failure while connecting also stops the paired client, so no half-open
                // session is left.
                Stop(true);
            }
            catch (Exception ex)
            {
                logger("Error listening...{0}", ex);
                Stop(true);
            }
        }

        /// <summary>
        /// toCascade decides whether the paired RtspClient is stopped as well. The client is
        /// stopped with false so it does not call back into this Stop again. Each step runs even
        /// when the listener is already null, so calling Stop more than once is harmless.
        /// </summary>
        public void Stop(bool toCascade)
        {
            try
            {
                lock (rtspServerLock)
                {
                    if (rtspListener != null)
                    {
                        // Stop and dispose
                        rtspListener.Stop();
                        rtspListener.Dispose();
                        rtspListener = null;
                    }
                }
                lock (setupCommand2ServerSetUpResponse)
                {
                    setupCommand2ServerSetUpResponse.Clear();
                }
                lock(port2UDPSocket)
                {
                    foreach (KeyValuePair<int, UDPSocket> kvp in this.port2UDPSocket)
                    {
                        //the same UDPSocket can be found twice in our port->socket map
                        if (kvp.Key == kvp.Value.data_port)
                        {
                            try
                            {
                                kvp.Value.Stop();
                            }
                            catch { }
                        }
                    }
                    port2UDPSocket.Clear();
                }
                lock(mediaTransportMap)
                {
                    mediaTransportMap.Clear();
                }
                if (toCascade && this.rtspClient != null)
                {
                    rtspClient.Stop(false);
                }
                // The client reference is dropped even when toCascade is false. This detaches the
                // session in both directions.
                this.rtspClient = null;
            }
            catch (Exception ex)
            {
                logger("Caught exception in RtspServer Stop: {0}", ex);
            }
        }

        #endregion

        #region RTSP Server Member Functions
        /// <summary>
        /// A missing listener or a failed send both count as a lost external client, and either one
        /// tears down the whole proxy session.
        /// </summary>
        public bool SendMessage(RtspMessage message)
        {
            if (rtspListener?.SendMessage(message) == true)
            {
                return true;
            }
            Stop(true);
            return false;
        }

        /// <summary>
        /// The listener keeps the requests it received, keyed by the CSeq the external client used.
        /// The RtspClient carries that number on its forwarded requests as ExternalCSeq.
        /// </summary>
        public RtspRequest LookupReceivedRequestWithExternalCSeq(int externalCSeq)
        {
            return rtspListener?.LookupReceivedRequest(externalCSeq);
        }

        /// <summary>
        /// Returns null and logs when no received request matches. Each Send*Response method then
        /// drops the server's response without replying.
        /// </summary>
        private RtspRequest FindOriginalRequest(int externalCSeq, string command)
        {
            RtspRequest originalRequest = LookupReceivedRequestWithExternalCSeq(externalCSeq);
            if (originalRequest == null)
            {
                this.logger("Unable to link a " + command + " response from external server with any " + command + " request from external client");
            }
            return originalRequest;
        }

        
        public void SendOptionsResponse(RtspResponse optionsResponse)
        {
            RtspRequest originalRequest = FindOriginalRequest(optionsResponse.OriginalRequest.ExternalCSeq, "OPTIONS");
            if (originalRequest == null)
            {
                return;
            }
            // The reply is built from the client's own request so that it carries the client's
            // CSeq. Headers and status are then copied from the server's response.
            RtspResponse reponseToExternalClient = (originalRequest as RtspRequestOptions).CreateResponse();
            if (!SendMessage(reponseToExternalClient.CloneExternalMessage(optionsResponse)))
            {
                logger("Error sending OPTIONS response to external client");
            }
        }

        
        public void SendDescribeResponse(RtspResponse describeResponse)
        {
            RtspRequest originalRequest = FindOriginalRequest(describeResponse.OriginalRequest.ExternalCSeq, "DESCRIBE");
            if (originalRequest == null)
            {
                return;
            }
            RtspResponse reponseToExternalClient = (originalRequest as RtspRequestDescribe).CreateResponse();
            reponseToExternalClient.CloneExternalMessage(describeResponse);
            // Content-Base is replaced with the URL the client used in DESCRIBE, so any relative
            // track URLs the client resolves point at the proxy and not at the real server.
            reponseToExternalClient.Headers["Content-Base"] = serverUrl + "/";
            if (!SendMessage(reponseToExternalClient))
            {
                logger("Error sending DESCRIBE response to external client");
            }
        }

        /// <summary>
        /// The parts of a server SETUP reply that are needed to finish a deferred SETUP later.
        /// </summary>
        class SetUpResponseDetail
        {
            public RtspResponse rtspResponse;
            public UDPSocket udpSocket;
            public string serverHostname;
        }

        public void SendSetupResponse(RtspResponse setupResponse, UDPSocket udpPair4Server, string serverHostname)
        {
            RtspRequest originalRequest = FindOriginalRequest(setupResponse.OriginalRequest.ExternalCSeq, "SETUP");
            if (originalRequest == null)
            {
                return;
            }
            SendSetupResponseUtil(setupResponse, udpPair4Server, serverHostname, originalRequest);
        }

        /// <summary>
        /// Shared by the direct path from the RtspClient and by the replay of a cached response
        /// when the client retries SETUP. Only the first transport the client offered is
        /// considered.
        /// </summary>
        private void SendSetupResponseUtil(RtspResponse setupResponse, UDPSocket udpPair4Server, string serverHostname, RtspRequest originalRequest)
        {
            RtspResponse reponseToExternalClient = (originalRequest as RtspRequestSetup).CreateResponse();
            RtspTransport requestTransport = (originalRequest as RtspRequestSetup).GetTransports()[0];
            RtspTransport responseTransport = RtspTransport.Parse(setupResponse.Headers["Transport"]);

            if (requestTransport.LowerTransport != RtspTransport.LowerTransportType.TCP)
            {
                //Unfortunately I haven't found a way to make the TCP socket 
                //connect to Client's UDP port. In this code, 
                //we cache the setup response from the UI, discard the transport in it
                //and reply Unsupported Transport. Hopefully RTSP client
                //will resend SETUP with TCP after receiving Unsupported Transport error. 
                //If this is not true, a proxy with udp support is needed
                lock (setupCommand2ServerSetUpResponse)
                {
                    // Dictionary.Add throws ArgumentException if a response for the same command
                    // line is already cached. The entry is removed again when the retried SETUP
                    // consumes it.
                    setupCommand2ServerSetUpResponse.Add(originalRequest.Command, 
                        new SetUpResponseDetail() {
                            rtspResponse = setupResponse,
                            udpSocket = udpPair4Server,
                            serverHostname = serverHostname });
                }
                logger("Return Unsupported Transport as UDP mode is not supported. Expect external client to connect using TCP");
                // 461 is the RTSP status Unsupported Transport. The server's SSRC and ports are
                // not sent to the client on this path.
                reponseToExternalClient.ReturnCode = 461;
                SendMessage(reponseToExternalClient);
                return;
            }
            //copy over the headers and response code, 
            //excluding the transport header
            reponseToExternalClient.CloneExternalMessage(setupResponse);
            //First, update the server port and client port

            //Second, For TCP, server Port can be random as we don't 
            // make TCP connection to it. For UDP, we need to listen
            // to a random UDP port and initiate connection to the server
            // Note if we need to do UDP hole punching, it will be a problem
            // as we can only punch one hole for this client
            int server_port_0;
            int server_port_1;
            int client_port_0;
            int client_port_1;

            // For TCP, both client and server ports are the interleaved channel numbers. For
            // example, interleaved=0-1 gives client and server ports 0 and 1, and these channels
            // become the mediaTransportMap keys that ExternalRtpDataReceived looks up.
            if (requestTransport.LowerTransport == RtspTransport.LowerTransportType.TCP)
            {
                //due to limitation of Rtsp.NET. TCP client port reuses URL client port
                client_port_0 = requestTransport.Interleaved.First;
                client_port_1 = requestTransport.Interleaved.Second;

                
                //server port to client should be placed in Response.ClientPort
                server_port_0 = requestTransport.Interleaved.First;
                server_port_1 = requestTransport.Interleaved.Second;
            }
            else
            {
                //For UDP, Use the UDP socket for communication to server instead of listening
                //to a local servert port
                UDPSocket udpPair4Client = new UDPSocket(udpPortMin, udpPortMax);
                udpPair4Client.DataReceived += ExternalRtpDataReceived;
                udpPair4Client.Start();
                lock (port2UDPSocket)
                {
                    port2UDPSocket[udpPair4Client.data_port] = udpPair4Client;
                    port2UDPSocket[udpPair4Client.control_port] = udpPair4Client;
                }
                //The client side could be UDP, in which case we must still reply using the same port numbers on the server side
                requestTransport.ServerPort = new PortCouple(udpPair4Client.data_port, udpPair4Client.control_port);

                client_port_0 = requestTransport.ClientPort.First;
                client_port_1 = requestTransport.ClientPort.Second;
                server_port_0 = udpPair4Client.data_port;
                server_port_1 = udpPair4Client.control_port;
            }
            //copy over the SSRC header
            requestTransport.SSrc = responseTransport.SSrc;

            //save proxying info into mappings.
            //proxying info include source address and port
            //and destination adress and port
            SetupProxyInfo(responseTransport, requestTransport, client_port_0, client_port_1, server_port_0, server_port_1, serverHostname);
            // The Transport header goes back to the client in its own form: its interleaved
            // channels plus the server's SSRC.
            reponseToExternalClient.Headers["Transport"] = requestTransport.ToString();
            SendMessage(reponseToExternalClient);
        }

        /// <summary>
        /// Builds both directions of the relay. The RtspClient map is keyed by the proxy's own
        /// ports toward the server (serverTransport.ClientPort) and points at the client's channel
        /// or port. The local map is keyed by the client-side channel or port and points at the
        /// server. For example, with server client_port=50000-50001, server_port=6970-6971 and
        /// interleaved=0-1, the client map sends 50000 to channel 0, and the local map sends
        /// channel 0 to port 6970 on serverHostname, from proxy port 50000.
        /// </summary>
        private void SetupProxyInfo(RtspTransport serverTransport, RtspTransport clientTransport, int clientPort4ReceivingData, int clientPort4ReceivingControl, int proxyServerPort4SendingingData, int proxyServerPort4SendingingControl, string serverHostname)
        {
            rtspClient?.AddMediaTransport2Map(serverTransport.ClientPort.First,
                new MediaTransport {ProxyPort = proxyServerPort4SendingingData,
                    TargetPort = clientPort4ReceivingData,
                    Hostname = this.clientHostname,
                    Transport = clientTransport }
                );
            rtspClient?.AddMediaTransport2Map(serverTransport.ClientPort.Second,
                new MediaTransport {ProxyPort = proxyServerPort4SendingingControl,
                    TargetPort = clientPort4ReceivingControl,
                    Hostname = this.clientHostname,
                    Transport = clientTransport}
                );
            // Add throws if the same channel is set up twice. The exception reaches whichever
            // caller started the SETUP reply.
            lock(mediaTransportMap)
            {
                mediaTransportMap.Add(proxyServerPort4SendingingData,
                    new MediaTransport
                    {
                        ProxyPort = serverTransport.ClientPort.First,
                        TargetPort = serverTransport.ServerPort.First,
                        Hostname = serverHostname,
                        Transport = serverTransport
                    }
                    );
                mediaTransportMap.Add(proxyServerPort4SendingingControl,
                    new MediaTransport
                    {
                        ProxyPort = serverTransport.ClientPort.Second,
                        TargetPort = serverTransport.ServerPort.Second,
                        Hostname = serverHostname,
                        Transport= serverTransport
                    }
                    );
            }
        }

        /// <summary>
        /// Called by the RtspClient with an entry from its own map, to carry server media to the
        /// external client.
        /// </summary>
        public void ProxyPackets(MediaTransport mediaTransport, byte[] data)
        {
            //if it is TCP, we write the packet back through the TCP socket
            if(mediaTransport.Transport.LowerTransport == RtspTransport.LowerTransportType.TCP)
            {
                try
                {
                    // For TCP, TargetPort is the interleaved channel number, so the data is
                    // written as a framed chunk on that channel over the RTSP connection.
                    if(rtspListener?.SendData(mediaTransport.TargetPort, data) == true)
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    logger("ProxyServer error: Exception in SendData: " + e.ToString());
                }
                logger("Failed to send packets to external client over TCP. The UI may has disconnected");
                // A failed write to the client is taken to mean the client is gone, so the whole
                // session is torn down.
                Stop(true);
                return;
            }
            UDPSocket udpPair;
            lock(port2UDPSocket)
            {
                // For UDP, the socket is found by the proxy-side port, which is stored under both
                // its data and control ports.
                if(!port2UDPSocket.TryGetValue(mediaTransport.ProxyPort, out udpPair))
                {
                    logger("ProxyServer error: Cannot find udp socket corresponding to {0}", mediaTransport.ProxyPort);
                    return;
                }
            }
            // Follows the RTP convention of even ports for media and odd ports for RTCP. For
            // example, target 5000 goes through the data socket and 5001 through the control
            // socket.
            if (mediaTransport.TargetPort % 2 == 0)
            {
                udpPair.Write_To_Data_Port(data, mediaTransport.Hostname, mediaTransport.TargetPort);
            }
            else
            {
                udpPair.Write_To_Control_Port(data, mediaTransport.Hostname, mediaTransport.TargetPort);
            }
        }
        #endregion

        #region external listener events
        /// <summary>
        /// Handle TCP packets from external client
        /// </summary>
        public void ExternalRtpDataReceived(object sender, RtspChunkEventArgs e)
        {
            try
            {
                RtspData data = e.Message as RtspData;
                MediaTransport mediaTransport;
                lock(mediaTransportMap)
                {
                    // Data on a channel that no SETUP has mapped is dropped, and the session stays
                    // up.
                    if(!mediaTransportMap.TryGetValue(data.Channel, out mediaTransport))
                    {
                        logger("Ingore data on channel " + data.Channel);
                        return;
                    }
                }
                // Passes the server-side entry to the RtspClient, which sends the payload on to
                // the real server.
                rtspClient?.ProxyPackets(mediaTransport, data.Data);
            }
            catch (Exception ex)
            {
                logger("Caught exception in RtspServer ExternalRtpDataReceived: {0}", ex);
                // Any error while relaying ends the session on both sides.
                Stop(true);
            }
        }
        /// <summary>
        /// Event handler function that process the received RTSP packets
        /// while in listening
        /// </summary>
        private void ExternalRTSPMessageReceived(object sender, RtspChunkEventArgs e)
        {
            try
            {
                // Replies are written directly to the listener that raised the event, so they go
                // out on the same connection the request came in on.
                RtspListener sdr = sender as RtspListener; // Grab the reference to the sender (Must respond on the same TCP connection)
                RtspMessage messageReceived = e.Message as RtspMessage;
                logger("<=client");
                RtspUtils.PrintRTSPMessage(messageReceived, logger);
                // While auth is set, a request with an Authorization header that fails validation
                // gets a 401 with a challenge and ends the session. A request with no
                // Authorization header gets only the 401 challenge, so the client can try again.
                if (this.auth != null)
                {
                    if (messageReceived.Headers.ContainsKey("Authorization"))
                    {
                        if (!this.auth.IsValid(messageReceived))
                        {
                            RtspResponse response = (e.Message as RtspRequest).CreateResponse();
                            response.AddHeader("WWW-Authenticate: " + this.auth.GetHeader());
                            response.ReturnCode = 401;
                            sdr.SendMessage(response);
                            Stop(true);
                        }
                    }
                    else
                    {
                        RtspResponse response = (e.Message as RtspRequest).CreateResponse();
                        response.AddHeader("WWW-Authenticate: " + this.auth.GetHeader());
                        response.ReturnCode = 401;
                        sdr.SendMessage(response);
                    }
                }
                else
                {
                    // Each request type follows the same pattern. If forwarding succeeds, the
                    // method returns and the reply arrives later through the matching
                    // Send*Response method. If forwarding fails or the client is already detached,
                    // the external client gets an immediate 500.
                    if (messageReceived is RtspRequestOptions)
                    {
                        if(rtspClient?.SendOptions(messageReceived) == true)
                        {
                            return;
                        }
                        logger("Failed to sent OPTIONS to external server");
                        RtspResponse response = (messageReceived as RtspRequestOptions).CreateResponse();
                        response.ReturnCode = 500;
                        sdr.SendMessage(response);
                    }
                    else if (messageReceived is RtspRequestDescribe)
                    {
                        // The base URL is taken from the DESCRIBE command line and stored before
                        // forwarding. It is used later as Content-Base and is passed with SETUP,
                        // PLAY, PAUSE, parameter, ANNOUNCE, RECORD and TEARDOWN requests.
                        serverUrl = RtspUtils.GetServerUrlFromRequestCommand(messageReceived.Command, "DESCRIBE");
                        if(rtspClient?.SendDescribe(messageReceived) == true)
                        {
                            return;
                        }
                        logger("Failed to sent DESCRIBE to external server");
                        RtspResponse response = (messageReceived as RtspRequestDescribe).CreateResponse();
                        response.ReturnCode = 500;
                        sdr.SendMessage(response);
                    }
                    else if (messageReceived is RtspRequestSetup)
                    {
                        SetUpResponseDetail setupResponseDetail;
                        bool found;
                        // A cached entry is removed while the lock is still held, so a retried
                        // SETUP with a matching command line replays the stored server response
                        // only once.
                        lock (setupCommand2ServerSetUpResponse)
                        {
                            found = setupCommand2ServerSetUpResponse.TryGetValue(messageReceived.Command, out setupResponseDetail);
                            if(found)
                            {
                                setupCommand2ServerSetUpResponse.Remove(messageReceived.Command);
                            }
                        }
                        if (found)
                        {
                            // Replays the earlier server response through the normal path. This
                            // time the client's transport decides the outcome, so a TCP retry
                            // succeeds and another non-TCP request is cached and refused again.
                            SendSetupResponseUtil(setupResponseDetail.rtspResponse, 
                                setupResponseDetail.udpSocket, 
                                setupResponseDetail.serverHostname,
                                messageReceived as RtspRequest);
                            return;
                        }
                        // Sends a fresh SETUP to the server with UDP as the lower transport,
                        // whatever transport the external client asked for.
                        if(rtspClient?.SendSetup(messageReceived, RtspTransport.LowerTransportType.UDP, this.serverUrl) == true)
                        {
                            return;
                        }
                        logger("Failed to sent SETUP to external server");
                        RtspResponse response = (messageReceived as RtspRequestSetup).CreateResponse();
                        response.ReturnCode = 500;
                        sdr.SendMessage(response);
                    }
                    else if (messageReceived is RtspRequestPlay)
                    {
                        if(rtspClient?.SendPlay(messageReceived, this.serverUrl) == true)
                        {
                            return;
                        }
                        logger("Failed to sent PLAY to external server");
                        RtspResponse response= (messageReceived as RtspRequestPlay).CreateResponse();
                        response.ReturnCode = 500;
                        sdr.SendMessage(response);
                    }
                    else if (messageReceived is RtspRequestPause)
                    {
                        if (rtspClient?.SendPause(messageReceived, this.serverUrl) == true)
                        {
                            return;
                        }
                        logger("Failed to sent PAUSE to external server");
                        RtspResponse response = (messageReceived as RtspRequestPause).CreateResponse();
                        response.ReturnCode = 500;
                        sdr.SendMessage(response);
                    }
                    else if (messageReceived is RtspRequestGetParameter)
                    {
                        if (rtspClient?.SendGetParameter(messageReceived, this.serverUrl) == true)
                        {
                            return;
                        }
                        logger("Failed to sent GET_PARAMETER to external server");
                        RtspResponse response = (messageReceived as RtspRequestGetParameter).CreateResponse();
                        response.ReturnCode = 500;
                        sdr.SendMessage(response);
                    }
                    else if (messageReceived is RtspRequestSetParameter)
                    {
                        if (rtspClient?.SendSetParameter(messageReceived, this.serverUrl) == true)
                        {
                            return;
                        }
                        logger("Failed to sent SET_PARAMETER to external server");
                        RtspResponse response = (messageReceived as RtspRequestSetParameter).CreateResponse();
                        response.ReturnCode = 500;
                        sdr.SendMessage(response);
                    }
                    else if (messageReceived is RtspRequestAnnounce)
                    {
                        if (rtspClient?.SendAnnounce(messageReceived, this.serverUrl) == true)
                        {
                            return;
                        }
                        logger("Failed to sent SET_PARAMETER to external server");
                        RtspResponse response = (messageReceived as RtspRequestAnnounce).CreateResponse();
                        response.ReturnCode = 500;
                        sdr.SendMessage(response);
                    }
                    else if (messageReceived is RtspRequestRecord)
                    {
                        if (rtspClient?.SendRecord(messageReceived, this.serverUrl) == true)
                        {
                            return;
                        }
                        logger("Failed to sent ANNOUNCE to external server");
                        RtspResponse response = (messageReceived as RtspRequestRecord).CreateResponse();
                        response.ReturnCode = 500;
                        sdr.SendMessage(response);
                    }
                    else if (messageReceived is RtspRequestTeardown)
                    {
                        // Whether the forwarded TEARDOWN succeeds is not checked. The client is
                        // answered right away from its own request, and then both sides are
                        // stopped.
                        rtspClient?.SendTeardown(messageReceived, this.serverUrl);
                        RtspResponse response = (messageReceived as RtspRequestTeardown).CreateResponse();
                        sdr.SendMessage(response);
                        Stop(true);
                        //no need to proxy further
                        return;
                    }
                    else
                    {
                        // Unrecognised messages are only logged, and the client gets no reply.
                        logger("Unknown RTSP message");
                    }
                }
            }
            catch (Exception ex)
            {
                logger("Caught exception in RtspServer ExternalRtpDataReceived: {0}", ex);
                // Any exception while handling a request stops the session on both sides.
                Stop(true);
            }
        }
        #endregion
    }
}

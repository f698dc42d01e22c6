using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Droid;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    public class ProtocolConfigureTests
    {
        static readonly TimeSpan HangGuard = TimeSpan.FromSeconds(30);

        /// <summary>Starts the bridge service as Android does and waits for the host it makes.</summary>
        static ServiceHost StartService(LanriLioService service)
        {
            service.OnCreate();
            var field = typeof(LanriLioService).GetField("_isInitialized", BindingFlags.NonPublic | BindingFlags.Instance);
            var deadline = DateTime.UtcNow + HangGuard;
            while (!(bool)field.GetValue(service) && DateTime.UtcNow < deadline)
                Thread.Sleep(20);
            return (ServiceHost)typeof(LanriLioService).GetField("_lanriLio", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
        }

        /// <summary>
        /// The edge configures the bridge (its configure command, routed to the host) and then the
        /// LAN protocol, which answers without error.
        /// </summary>
        static DeviceBridgeProtocol ConfigureLan(ServiceHost host)
        {
            var bridgeConfigure = new global::LanriLio.Message(2, "edge", "bridge", ResourceStrings.Lookup(7974), new JObject
            {
                ["requestId"] = "b1",
                [ResourceStrings.Lookup(6857)] = new JObject { ["bridgeId"] = "bridge-1" },
                [ResourceStrings.Lookup(6087)] = new JObject(),
            });
            Assert.True(host.Router.RouteAsync(ChannelRouter.ChannelType.UpperEdge, bridgeConfigure).Wait(HangGuard));

            var message = new global::LanriLio.Message(2, "edge", "bridge", ConfigureProtocolCommand.ConfigureProtocolCommandName,
                new JObject { ["requestId"] = "c1", ["protocolId"] = global::LanriLio.Bridge.ProtocolIds.LAN, ["config"] = new JObject() });
            Task<Response2> answer = host.Bridge.RequestExecAsync(new ConfigureProtocolCommand(message));
            Assert.True(answer.Wait(HangGuard));
            Assert.Null(((ConfigureProtocolResponse)answer.Result).Error);
            // The answer's wire form carries the protocol's state in its data object.
            Assert.NotNull(answer.Result.GetJson()[global::LanriLio.Constants.Field_Data]["info"]);

            var protocols = (ConcurrentDictionary<string, ProtocolBase>)typeof(ProtocolBridge).GetField("protocols", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Bridge);
            return Assert.IsType<DeviceBridgeProtocol>(protocols[global::LanriLio.Bridge.ProtocolIds.LAN]);
        }

        /// <summary>The LAN protocol, configured after the bridge, is configured and started: its services run and its scans begin.</summary>
        [Fact]
        public void LanProtocolIsConfiguredAfterTheBridge()
        {
            var service = new LanriLioService();
            ServiceHost host = StartService(service);
            try
            {
                DeviceBridgeProtocol lan = ConfigureLan(host);
                Assert.True(lan.IsConfigured);
                Assert.True(lan.IsStarted);
            }
            finally
            {
                service.OnDestroy();
            }
        }

        static ExecPanelProtocolCmdCommand Command(string name, JObject parameters)
        {
            parameters[ResourceStrings.Lookup(21902)] = "p1";
            return new ExecPanelProtocolCmdCommand("edge", "bridge") { CmdName = name, CmdParams = parameters };
        }

        /// <summary>
        /// A LAN device's subscribe command gives a URI on this machine whose requests the device
        /// takes; after its unsubscribe command the route is gone.
        /// </summary>
        [Fact]
        public async Task SubscribedRouteAnswersUntilUnsubscribed()
        {
            var service = new LanriLioService();
            ServiceHost host = StartService(service);
            try
            {
                DeviceBridgeProtocol lan = ConfigureLan(host);
                var device = (DeviceClient)await lan.AddDevice("lan-1", null);
                await device.StartDeviceAsync();

                var subscribed = (ExecPanelProtocolCmdResponse)await device.HandlePanelResponse(Command("subscribe", new JObject { [ResourceStrings.Lookup(22012)] = "127.0.0.1" }));
                var uri = (string)subscribed.Result;
                using var http = new System.Net.Http.HttpClient { Timeout = HangGuard };
                Assert.Equal(System.Net.HttpStatusCode.OK, (await http.PostAsync(uri, null)).StatusCode);

                await device.HandlePanelResponse(Command("unsubscribe", new JObject { [ResourceStrings.Lookup(21930)] = uri }));
                Assert.Equal(System.Net.HttpStatusCode.NotFound, (await http.PostAsync(uri, null)).StatusCode);
            }
            finally
            {
                service.OnDestroy();
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using LanriLio.Droid;
using LanriLio.UiConnection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    public class ServiceStartTests
    {
        static readonly TimeSpan HangGuard = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Starts the bridge service as Android does (OnCreate, then a client binds through the
        /// service's Messenger) and sends it a UI request; the answer comes back to the client.
        /// </summary>
        [Fact]
        public void ServiceStartsAndAnswersAUiRequest()
        {
            var service = new LanriLioService();
            service.OnCreate();
            var toService = new Messenger(service.OnBind(new Android.Content.Intent()));

            var answers = new BlockingCollection<JObject>();
            var clientThread = new HandlerThread("ui-client");
            clientThread.Start();
            var client = new Messenger(new Handler(clientThread.Looper, m => answers.Add(JObject.Parse(m.Data.GetString(global::LanriLio.Constants.BUNDLE_REQUEST)))));

            var register = Android.OS.Message.Obtain(null, MessageHandler.MSG_REGISTER_CLIENT);
            register.ReplyTo = client;
            toService.Send(register);

            // A get-info request from the app's UI, under the type the router sends to the bridge itself.
            var request = Android.OS.Message.Obtain(null, MessageHandler.MSG_REQUEST);
            request.Data.PutString(global::LanriLio.Constants.BUNDLE_REQUEST, new JObject
            {
                ["format"] = 2,
                ["src"] = ResourceStrings.Lookup(4976),
                ["dst"] = "bridge",
                ["type"] = ResourceStrings.Lookup(8023),
                [global::LanriLio.Constants.Field_Data] = new JObject { ["requestId"] = "r1" },
            }.ToString());
            toService.Send(request);

            Assert.True(answers.TryTake(out JObject answer, HangGuard));
            Assert.Equal(ResourceStrings.Lookup(339), (string)answer["type"]);
            Assert.Equal(ResourceStrings.Lookup(4976), (string)answer["dst"]);
            var data = (JObject)answer[global::LanriLio.Constants.Field_Data];
            Assert.Equal("r1", (string)data["responseId"]);
            Assert.Equal("4", (string)data[ResourceStrings.Lookup(6123)]["protocolVersion"]);

            // The host it made has its protocols registered with the protocol bridge.
            var host = (ServiceHost)typeof(LanriLioService).GetField("_lanriLio", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            var info = (GetProtocolInfoResponse)host.Bridge.RequestWriteAsync(new GetProtocolInfoCommand(new global::LanriLio.Message(2, "edge", "bridge", "info"))).Result;
            Assert.Contains(global::LanriLio.Bridge.ProtocolIds.App, info.protocolInfo.protocols.Keys);
            Assert.Contains(global::LanriLio.Bridge.ProtocolIds.Hue, info.protocolInfo.protocols.Keys);
            Assert.Contains(global::LanriLio.Bridge.ProtocolIds.BuiltIn, info.protocolInfo.protocols.Keys);

            service.OnDestroy();
            clientThread.Quit();
        }

        /// <summary>
        /// Android restarts the sticky service after its process was killed with a null intent;
        /// once set up, the service takes that start as any other.
        /// </summary>
        [Fact]
        public void StickyRestartWithNoIntentIsTaken()
        {
            var service = new LanriLioService();
            service.OnCreate();
            var initialized = typeof(LanriLioService).GetField("_isInitialized", BindingFlags.NonPublic | BindingFlags.Instance);
            for (var clock = Stopwatch.StartNew(); !(bool)initialized.GetValue(service) && clock.Elapsed < HangGuard; Thread.Sleep(50)) { }
            try
            {
                Assert.Equal(StartCommandResult.Sticky, service.OnStartCommand(null, StartCommandFlags.None, 1));
            }
            finally
            {
                service.OnDestroy();
            }
        }
    }
}

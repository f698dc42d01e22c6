using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Android.OS;
using LanriLio.Droid;
using LanriLio.UiConnection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    // An adapter script run by the bridge service: the edge sends the run command, the app's UI
    // (a bound client) talks to the adapter's soft panel, and the script answers through its syscalls.
    public class AdapterRunTests : IDisposable
    {
        static readonly TimeSpan HangGuard = TimeSpan.FromSeconds(30);
        static readonly string Ui = ResourceStrings.Lookup(4976);
        static readonly string Data = global::LanriLio.Constants.Field_Data;

        // When target is set from outside, the script sets level to twice its value; when delayed is
        // set, it sets level to the value from a one-shot timer.
        static readonly string Script = @"
            syscall('setListenerAPI', 'pVarUpdate', function (panel, name, value) {
                if (name === 'target') syscall('setSoftPanelPVarAPI', panel, 'level', value * 2);
                if (name === 'delayed') syscall('" + ResourceStrings.Lookup(43132) + @"', function (v) {
                    syscall('setSoftPanelPVarAPI', panel, 'level', v);
                }, 10, value);
            });";

        readonly LanriLioService service = new LanriLioService();
        readonly HandlerThread clientThread = new HandlerThread("ui-client");
        readonly BlockingCollection<JObject> toUi = new BlockingCollection<JObject>();
        readonly List<JObject> seen = new List<JObject>();
        readonly Messenger toService;
        readonly ServiceHost host;

        public AdapterRunTests()
        {
            service.OnCreate();
            toService = new Messenger(service.OnBind(new Android.Content.Intent()));
            clientThread.Start();
            var register = Android.OS.Message.Obtain(null, MessageHandler.MSG_REGISTER_CLIENT);
            register.ReplyTo = new Messenger(new Handler(clientThread.Looper, m => toUi.Add(JObject.Parse(m.Data.GetString(global::LanriLio.Constants.BUNDLE_REQUEST)))));
            toService.Send(register);
            // A get-info round trip: the service has made its host and knows the UI.
            FromUi(8023, new JObject());
            NextToUi(339);
            host = (ServiceHost)typeof(LanriLioService).GetField("_lanriLio", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);

            var level = new JObject { ["#schema"] = "integer", ["require"] = "rw" };
            var secret = new JObject { ["#schema"] = "integer", ["require"] = "w" };
            FromEdge(2766, new JObject
            {
                ["name"] = "demo",
                ["info"] = new JObject
                {
                    ["system"] = "test.Demo",
                    ["softPanel"] = new JObject { ["p1"] = new JObject { ["properties"] = new JObject { ["level"] = level, ["target"] = level, ["delayed"] = level, ["secret"] = secret } } },
                },
                ["dpk"] = new JObject { ["panelId"] = "p1" },
                ["opk"] = Script,
                ["ts"] = 1,
            });
        }

        public void Dispose()
        {
            service.OnDestroy();
            clientThread.Quit();
        }

        // A message from the edge session, routed as the session hands it on.
        void FromEdge(int type, JObject data)
        {
            data["requestId"] = Guid.NewGuid().ToString("N");
            var message = new global::LanriLio.Message(2, "edge", "adapters.demo", ResourceStrings.Lookup(type), data);
            host.Router.RouteAsync(ChannelRouter.ChannelType.UpperEdge, message).Wait(HangGuard);
        }

        void FromUi(int type, JObject data)
        {
            var request = Android.OS.Message.Obtain(null, MessageHandler.MSG_REQUEST);
            request.Data.PutString(global::LanriLio.Constants.BUNDLE_REQUEST, new JObject
            {
                ["format"] = 2,
                ["src"] = Ui,
                ["dst"] = "adapters.demo",
                ["type"] = ResourceStrings.Lookup(type),
                [Data] = data,
            }.ToString());
            toService.Send(request);
        }

        // The next message of a type to the UI; others (which may come first) are kept for later.
        JObject NextToUi(int type)
        {
            JObject message = seen.Find(m => (string)m["type"] == ResourceStrings.Lookup(type));
            while (message == null && toUi.TryTake(out JObject next, HangGuard))
            {
                seen.Add(next);
                if ((string)next["type"] == ResourceStrings.Lookup(type))
                    message = next;
            }
            if (message == null)
                throw new TimeoutException("nothing of type " + type);
            seen.Remove(message);
            return (JObject)message[Data];
        }

        [Fact]
        public void ScriptAnswersAValueSetFromTheUi()
        {
            // The UI subscribes to level (through the edge, which holds subscriptions), then sets target.
            FromEdge(2650, new JObject { ["dataTransferMode"] = Ui, ["varPs"] = new JArray { new JArray("p1", "level") } });
            FromUi(2950, new JObject { ["varPs"] = new JArray { new JArray("p1", "target", 21) } });

            Assert.Null(NextToUi(3128)["error"]);
            JObject changed = NextToUi(3752);
            Assert.Equal(42, (int)changed[global::LanriLio.Constants.Requests_SetHwPanelPVarCommand_Fields_Value]);

            FromUi(3007, new JObject { ["varPs"] = new JArray { new JArray("p1", "level") } });
            Assert.Equal(42, (int)NextToUi(3158)["varPs"][0][2]);
        }

        [Fact]
        public void TimerSetByTheScriptRuns()
        {
            // Timers run only while the soft panel is enabled.
            FromEdge(2579, new JObject());
            FromEdge(2650, new JObject { ["dataTransferMode"] = Ui, ["varPs"] = new JArray { new JArray("p1", "level") } });
            FromUi(2950, new JObject { ["varPs"] = new JArray { new JArray("p1", "delayed", 7) } });

            Assert.Equal(7, (int)NextToUi(3752)[global::LanriLio.Constants.Requests_SetHwPanelPVarCommand_Fields_Value]);
        }

        // An adapter session of the running service with a script of its own, as the run command makes one.
        EdgeClient Session(string name, string script) => new EdgeClient(name, 1, new JObject(), null, null,
            new JObject { ["system"] = "test." + name }, new JObject(), script, null, null, host.Adapters, Ui, 1);

        [Fact]
        public async Task ScriptPastItsTimeBudgetFailsOnTheTimeLimit()
        {
            var client = Session("Loop", "while (true) {}");
            var e = await Assert.ThrowsAsync<LanriLioException>(client.StartAsync);
            Assert.Equal(ResourceLimitFailure.ResourceLimitKind.Time, ((ResourceLimitFailure)e.Error).Kind);
            await client.StopAsync();
            client.Dispose();
        }

        [Fact]
        public async Task FunctionsInOneSyscallArgumentStayApart()
        {
            var client = Session("Keep", "syscall('keep', [function () { return 'a'; }, function () { return 'b'; }]);");
            client.Transport.RegisterSyscall("keep", (self, args) =>
            {
                client.Transport.SetVariable("a", args[0][0]);
                client.Transport.SetVariable("b", args[0][1]);
                return JValue.CreateUndefined();
            });
            await client.StartAsync();
            Assert.Equal("a", (string)await client.Transport.InvokeAsync("a"));
            await client.StopAsync();
            client.Dispose();
        }

        [Fact]
        public void VariableWithoutReadRightIsNotRead()
        {
            FromUi(3007, new JObject { ["varPs"] = new JArray { new JArray("p1", "secret") } });
            JObject answer = NextToUi(3158);
            Assert.NotNull(answer["error"]);
            Assert.Null(answer["varPs"]);
        }
    }
}

using Newtonsoft.Json.Linq;
using LanriLio.Droid;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    public class EdgeSessionTests : EdgeRun
    {
        /// <summary>
        /// The edge session follows each configure: it opens with the configured token, with the
        /// new one after a second configure, and a session the edge closes (not a logout) is
        /// opened again with the token in force.
        /// </summary>
        [Fact]
        public void EdgeSessionFollowsConfigureAndIsReopened()
        {
            Configure("token-a");
            Configure("token-b");
            Assert.Equal("token-b", Tokens[Tokens.Count - 1]);

            int opened = Tokens.Count;
            CloseSession(1001);
            Assert.True(WaitFor(() => Tokens.Count > opened && Host.Edge.IsStarted), "reopened edge session");
            Assert.Equal("token-b", Tokens[Tokens.Count - 1]);
        }

        /// <summary>A push token update reaches the edge from this bridge, addressed to the server that configured it, under its type.</summary>
        [Fact]
        public void FirebaseTokenReachesTheEdge()
        {
            Configure("token-a");
            Firebase.Iid.FirebaseInstanceId.Instance.Token = "push-1";
            try
            {
                StartCommand(LanriLioService.INTENT_FIREBASE_TOKEN_UPDATE);
                JObject sent = Receive(m => (string)m[global::LanriLio.Constants.Field_Data]["firebase_token"] == "push-1");
                Assert.Equal(ResourceStrings.Lookup(740), (string)sent["type"]);
                Assert.Equal(BridgeId, (string)sent["src"]);
                Assert.Equal("edge", (string)sent["dst"]);
            }
            finally
            {
                Firebase.Iid.FirebaseInstanceId.Instance.Token = null;
            }
        }
    }
}

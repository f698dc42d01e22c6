using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talratix.Cloud;
using Talratix.SwaggerV2.Client;
using Talratix.ViewModel;
using Xunit;

namespace Talratix.Tests.Cloud
{
    [Collection("AppContext")]
    public class LoginTests
    {
        [Fact]
        public async Task LoginScreenLogsInThroughTheCloudAndStoresTheToken()
        {
            using (var cloud = new CloudListener(c =>
                c.Path == "/v3/Users/GetAccountStatus" ? (200, "{\"nextStep\":\"login\",\"termsAgreed\":true}") :
                c.Path == "/v3/Auth/Login" ? (200, "{\"id\":7,\"username\":\"ann\",\"userAccessToken\":\"tok-7\",\"pfx\":\"p\",\"crtChain\":\"c\"}") :
                (404, "{\"name\":\"NotFound\"}")))
            {
                var host = new TestHost(cloud.BaseUri);
                await host.Manager.InitializeAsync(CancellationToken.None);

                var vm = new LoginViewModel();
                vm.EmailHolder.Value = "ann@example.org";
                vm.Password.Value = "secret";
                var result = await vm.TryLoginAsync(false, CancellationToken.None);

                Assert.True(result.LoginSuccess);
                Assert.Equal(("tok-7", "ann@example.org"), (host.Manager.LocalStorage.GetString("ACCESS_TOKEN"), host.Manager.LocalStorage.GetString("USER_EMAIL")));
                Assert.True(AppContext.UserLoggedIn);
                Assert.Equal(1, host.LoginSuccessCount);
                var login = cloud.Calls.Single(c => c.Path == "/v3/Auth/Login");
                Assert.Equal(("ann@example.org", "secret"), ((string)JObject.Parse(login.Body)["email"], (string)JObject.Parse(login.Body)["password"]));
            }
        }

        [Fact]
        public async Task FailedCloudStepReachesTheHostAndTheModelUnlessHandled()
        {
            using (var cloud = new CloudListener(c => (500, "{\"name\":\"Overloaded\"}")))
            {
                var host = new TestHost(cloud.BaseUri);
                await host.Manager.InitializeAsync(CancellationToken.None);
                var broker = new DataBroker();
                DataErrorArgs seen = null;

                var unhandled = await broker.AgreeToTermsAsync(e => { seen = e; return false; }, CancellationToken.None);
                var handled = await broker.AgreeToTermsAsync(e => true, CancellationToken.None);

                Assert.True(unhandled.Failed && handled.Failed);
                Assert.Equal(500, ((ApiException)seen.Ex).ErrorCode);
                Assert.Equal(2, host.CloudErrors.Count);
                Assert.Equal(1, AppContext.LocalDataModel.ErrorCount);
            }
        }
    }
}

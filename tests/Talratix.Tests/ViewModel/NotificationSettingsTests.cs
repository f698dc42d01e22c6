using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talratix.Model;
using Talratix.Tests.Cloud;
using Talratix.ViewModel;
using Xunit;

namespace Talratix.Tests.ViewModel
{
    [Collection("AppContext")]
    public class NotificationSettingsTests
    {
        static readonly string[] Categories =
        {
            NotificationSettings.AppAlertsKey, NotificationSettings.AppSharedKey, NotificationSettings.BadgeGrantedKey,
            NotificationSettings.DeviceAlertsKey, NotificationSettings.DeviceAccessKey, NotificationSettings.DeviceOwnershipKey,
            NotificationSettings.FeaturedKey, NotificationSettings.MakerWantedKey, NotificationSettings.NewAppsKey,
            NotificationSettings.NewDevicesKey, NotificationSettings.NewMakerWantedKey, NotificationSettings.NewReviewKey,
            NotificationSettings.PublishingKey, NotificationSettings.QuestionAnsweredKey,
        };

        [Fact]
        public async Task SettingsScreenLoadsTheCloudSettingsAndSavesAFlippedSwitch()
        {
            var stored = new JObject(Categories.Select(k => new JProperty(k, new JObject { ["email"] = false, ["mobile"] = true })));
            using (var cloud = new CloudListener(c =>
                c.Path == "/v3/Auth/GetNotificationSettings" ? (200, stored.ToString()) :
                c.Path == "/v3/Auth/PutNotificationSettings" ? (200, "{}") :
                (404, "{\"name\":\"NotFound\"}")))
            {
                var host = new TestHost(cloud.BaseUri);
                await host.Manager.InitializeAsync(CancellationToken.None);
                AppContext.Client.SetAuthToken("tok-9");

                var vm = new NotificationSettingsViewModel();
                Assert.True(await vm.InitAsync(CancellationToken.None));
                Assert.False(vm.NotificationSettings.NewApps.Email);

                vm.NotificationSettings.NewApps.Email = true;
                Assert.True(await vm.SaveSettingsAsync(CancellationToken.None));

                var put = cloud.Calls.Single(c => c.Path == "/v3/Auth/PutNotificationSettings");
                var body = JObject.Parse(put.Body);
                Assert.Equal("Bearer tok-9", put.Authorization);
                Assert.True((bool)body[NotificationSettings.NewAppsKey]["email"]);
                Assert.False((bool)body[NotificationSettings.NewDevicesKey]["email"]);
            }
        }
    }
}

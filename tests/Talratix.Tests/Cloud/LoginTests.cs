using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.SwaggerV2.Client;
using Xunit;

namespace Talratix.Tests.Cloud
{
    /// <summary>
    /// These tests share the static AppContext. The collection keeps xUnit from running them in
    /// parallel with other AppContext tests.
    /// </summary>
    [Collection("AppContext")]
    public class LoginTests
    {
        [Fact]
        public async Task FailedCloudStepReachesTheHostAndTheModelUnlessHandled()
        {
            using (var cloud = new CloudListener(c => (500, "{\"name\":\"Overloaded\"}")))
            {
                var host = new TestHost(cloud.BaseUri);
                await host.Manager.InitializeAsync(CancellationToken.None);
                var broker = new DataBroker();
                DataErrorArgs seen = null;

                // A handler that returns false leaves the error unhandled. A handler that returns
                // true marks it handled.
                var unhandled = await broker.AgreeToTermsAsync(e => { seen = e; return false; }, CancellationToken.None);
                var handled = await broker.AgreeToTermsAsync(e => true, CancellationToken.None);

                Assert.True(unhandled.Failed && handled.Failed);
                Assert.Equal(500, ((ApiException)seen.Ex).ErrorCode);
                // TestHost records every cloud error, so both failures reach the host.
                Assert.Equal(2, host.CloudErrors.Count);
                // Only the unhandled failure is counted by the model.
                Assert.Equal(1, AppContext.LocalDataModel.ErrorCount);
            }
        }

        [Fact]
        public async Task FailedVoteCheckIsAFailedResult()
        {
            using (var cloud = new CloudListener(c => (500, "{\"name\":\"Overloaded\"}")))
            {
                var host = new TestHost(cloud.BaseUri);
                await host.Manager.InitializeAsync(CancellationToken.None);

                // Any handler result still yields Failed when the listener answers 500.
                var canVote = await new DataBroker().CanVoteVettingAsync(e => true, "Lamp", CancellationToken.None);

                Assert.True(canVote.Failed);
            }
        }
    }
}

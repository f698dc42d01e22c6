using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talratix.SwaggerV2.Api;
using Talratix.SwaggerV2.Client;
using Xunit;

namespace Talratix.Tests.Cloud
{
    public class ApiClientTests
    {
        static HomeV3Api Home(string uri) => new HomeV3Api(new Configuration(new ApiClient(uri), null, null, null, null, null, null, null, null, 5000));

        [Fact]
        public async Task CallCarriesSchemeArgumentsAndTokenAndReturnsRawJson()
        {
            using (var cloud = new CloudListener(c => (200, "{\"ok\":1}")))
            {
                var r = await Home(cloud.BaseUri).ChangeAppDeviceLinksAsyncWithHttpInfo("lamp", new JObject { ["a"] = "b" }, "Bearer t1", true);
                var call = cloud.Calls.Single();

                // One tuple check covers the verb, the path and the Authorization header, which
                // must carry the passed scheme and token unchanged.
                Assert.Equal(("POST", "/v3/Home/ChangeAppDeviceLinks", "Bearer t1"), (call.Method, call.Path, call.Authorization));
                // The bool argument reaches the query as lowercase "true", after name.
                Assert.Equal("?name=lamp&force=true", call.Query);
                Assert.Equal("b", (string)JObject.Parse(call.Body)["a"]);
                Assert.Equal(200, r.StatusCode);
                // Data is the response body as a raw string, not parsed JSON.
                Assert.Equal("{\"ok\":1}", (string)r.Data);
            }
        }

        [Fact]
        public async Task ReadsAreGetsAndServerErrorsBecomeApiExceptionWithTheErrorJson()
        {
            using (var cloud = new CloudListener(c => (404, "{\"name\":\"NoSuchDevice\"}")))
            {
                var ex = await Assert.ThrowsAsync<ApiException>(() => Home(cloud.BaseUri).GetHomeDeviceDetailAsyncWithHttpInfo("lamp", "Bearer t1"));

                Assert.Equal("GET", cloud.Calls.Single().Method);
                Assert.Equal(404, ex.ErrorCode);
                // ErrorContent holds the error body as text, so the server's JSON can be read back
                // from it.
                Assert.Equal("NoSuchDevice", (string)JObject.Parse((string)ex.ErrorContent)["name"]);
            }
        }

        [Fact]
        public async Task UnreachableServerIsErrorCodeZero()
        {
            // The listener is disposed before the call, so nothing listens at its URI; the client
            // reports that as ErrorCode 0 instead of an HTTP status.
            string uri;
            using (var cloud = new CloudListener(c => (200, "{}")))
                uri = cloud.BaseUri;

            var ex = await Assert.ThrowsAsync<ApiException>(() => Home(uri).EnableDeviceAsyncWithHttpInfo("lamp", "Bearer t1"));
            Assert.Equal(0, ex.ErrorCode);
        }

        [Fact]
        public async Task ReadsWithMaxAgeComeFromTheCacheUntilInvalidated()
        {
            using (var cloud = new CloudListener(c => (200, "{}")) { CacheControl = "max-age=60" })
            {
                var home = Home(cloud.BaseUri);
                await home.GetHomeDeviceDetailAsyncWithHttpInfo("lamp", "Bearer t1");
                var cached = await home.GetHomeDeviceDetailAsyncWithHttpInfo("lamp", "Bearer t1");
                // max-age=60 lets the repeated read be served from the cache, so the server sees
                // only one call.
                Assert.Single(cloud.Calls);
                Assert.Equal("{}", (string)cached.Data);

                // invalidate: true skips the cached entry and reaches the server again.
                await home.GetHomeDeviceDetailAsyncWithHttpInfo("lamp", "Bearer t1", invalidate: true);
                Assert.Equal(2, cloud.Calls.Count);
            }
        }
    }
}

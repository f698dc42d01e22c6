using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Blobs endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class BlobsV3Api : IBlobsV3Api
    {
        /// <summary>
        /// Every call in this class passes this name to CallAsync. The type argument chosen for
        /// each call fixes the response type it returns.
        /// </summary>
        const string Api = "Blobs";

        public Configuration Configuration { get; private set; }

        public BlobsV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// The byte[] type argument makes this call return raw bytes rather than object. text is
        /// sent as a named pair.
        /// </summary>
        public Task<ApiResponse<byte[]>> GenerateAcronymIconAsyncWithHttpInfo(string text, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<byte[]>(Api, nameof(GenerateAcronymIconAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("text", text));

        /// <summary>
        /// blob goes as the body and scale as a pair. This method does not dispose the stream.
        /// </summary>
        public Task<ApiResponse<byte[]>> GenerateSoftDeviceIconAsyncWithHttpInfo(System.IO.Stream blob, string authorization = null, double? scale = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<byte[]>(Api, nameof(GenerateSoftDeviceIconAsyncWithHttpInfo), authorization, blob, cancellationToken, invalidate,
                ("scale", scale));

        /// <summary>
        /// This call always passes null authorization, and the blob is named only by the eTag pair.
        /// </summary>
        public Task<ApiResponse<byte[]>> GetBlobAsyncWithHttpInfo(string eTag, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<byte[]>(Api, nameof(GetBlobAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("eTag", eTag));

        /// <summary>
        /// Unlike the image calls around it, this call returns object rather than byte[], and it
        /// sends no arguments beyond the method name.
        /// </summary>
        public Task<ApiResponse<object>> GetIconMapAsyncWithHttpInfo(CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetIconMapAsyncWithHttpInfo), null, null, cancellationToken, invalidate);

        /// <summary>
        /// PutBlob and PutImage send the same arguments and differ only in the method name. Neither
        /// disposes the stream.
        /// </summary>
        public Task<ApiResponse<object>> PutBlobAsyncWithHttpInfo(System.IO.Stream blob, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(PutBlobAsyncWithHttpInfo), authorization, blob, cancellationToken, invalidate);

        public Task<ApiResponse<object>> PutImageAsyncWithHttpInfo(System.IO.Stream blob, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(PutImageAsyncWithHttpInfo), authorization, blob, cancellationToken, invalidate);

        /// <summary>
        /// width and height have no defaults but are nullable. A null is still passed as a pair,
        /// and the call always passes null authorization.
        /// </summary>
        public Task<ApiResponse<byte[]>> ResizeBlobImageAsyncWithHttpInfo(string eTag, long? width, long? height, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<byte[]>(Api, nameof(ResizeBlobImageAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("eTag", eTag), ("width", width), ("height", height));
    }
}

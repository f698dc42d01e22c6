/*
 * Soft device public info client that fetches details or the studio soft device by name, uploads
 * image or blob streams, and saves public info by name. Every call but GetStudioSoftDeviceAsync
 * returns a DataResult and takes a cancellation token.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    #pragma warning disable IDE1006
    interface ISoftDevicePublicInfoClient
    {
        Task<DataResult<StudioSoftDeviceDetail>> GetSoftDeviceDetailsAsync(string name, CancellationToken ctoken);
        Task<StudioSoftDevice> GetStudioSoftDeviceAsync(string name);
        Task<DataResult<Blob>> UploadImageAsync(Stream image, CancellationToken ctoken);
        Task<DataResult<Blob>> UploadBlobAsync(Stream file, CancellationToken ctoken);
        Task<DataResult<StudioResponse>> SaveSoftDevicePublicInfoAsync(string name, StudioSoftDevicePublicInfo publicInfo, CancellationToken ctoken);
    }
    #pragma warning restore IDE1006
}

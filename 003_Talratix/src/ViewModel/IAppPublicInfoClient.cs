using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    /// <summary>
    /// What the public-info editor of a studio app needs from its owner: the app's details, the
    /// installed app, uploads, and saving the public info.
    /// </summary>
    interface IAppPublicInfoClient
    {
        bool Initialized { get; }

        Task<bool> InitAsync(CancellationToken cancellationToken);
        Task<DataResult<StudioAppDetail>> GetStudioAppDetailAsync(string name, CancellationToken ctoken);
        Task<HomeApp> GetHomeAppAsync(string name, string username);
        Task<DataResult<Blob>> UploadImageAsync(Stream image, CancellationToken ctoken);
        Task<DataResult<Blob>> UploadBlobAsync(Stream file, CancellationToken ctoken);
        Task<DataResult<StudioResponse>> SaveAppPublicInfoAsync(string name, StudioAppPublicInfo publicInfo, CancellationToken ctoken);
    }
}

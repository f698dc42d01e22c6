/*
 * Wraps an IDispatchedClient's soft-device calls (detail lookup, saves, blob and image uploads)
 * and exposes them through ISoftDevicePublicInfoClient. Each forwarding method awaits the client,
 * passes any exception to SetError so the base view model can surface it, and then returns the
 * client's result. Initialization has nothing to load, so the object can be used as soon as it is
 * constructed.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix
{
    class RootSdeViewModel : DispatchedViewModel, ISoftDevicePublicInfoClient
    {
        private string name;

        public RootSdeViewModel(string name, IDispatchedClient client)
            : base(client)
        {
            this.name = name;
        }

        /// <summary>
        /// SetError reports the failure, but the wrapped result is still returned, so callers must
        /// check it themselves.
        /// </summary>
        public async Task<DataResult<StudioSoftDeviceDetail>> GetSoftDeviceDetailsAsync(string name, CancellationToken ctoken)
        {
            var result = await this.Client.GetSoftDeviceDetailsAsync(name, ctoken);
            if (result.HasError)
            {
                SetError(result.Ex);
            }
            return result.Result;
        }

        public async Task<StudioSoftDevice> GetStudioSoftDeviceAsync(string name)
        {
            return await this.Client.GetStudioSoftDeviceAsync(name);
        }

        /// <summary>
        /// The save outcome becomes a status. Success broadcasts DdeSoftDeviceSaveCompleted. An
        /// exception goes to SetError and yields Error. With neither success nor an exception, a
        /// ForceRequired flag in the response yields ForceRequired, so the caller can retry with
        /// force set; anything else yields Error.
        /// </summary>
        public async Task<StudioResponseStatus> SaveSoftDeviceAsync(SdeSoftPanelContent softPanel, SdeAdapterContent adapter, bool force, CancellationToken ctoken)
        {
            var result = await this.Client.SaveSoftDeviceAsync(softPanel, adapter, force, ctoken);
            if (result.Succeeded)
            {
                DdeSoftDeviceSaveCompleted.Send();
            }
            else if (result.HasError)
            {
                SetError(result.Ex);
            }
            else if (result.Data.ForceRequired)
            {
                return StudioResponseStatus.ForceRequired;
            }
            // Only the success and exception branches reach this line, so Succeeded alone picks
            // between Success and Error.
            return result.Succeeded ?
                           StudioResponseStatus.Success :
                           StudioResponseStatus.Error;
        }

        public async Task<DataResult<StudioResponse>> SaveSoftDevicePublicInfoAsync(string name, StudioSoftDevicePublicInfo publicInfo, CancellationToken ctoken)
        {
            var result = await this.Client.SaveSoftDevicePublicInfoAsync(name, publicInfo, ctoken);
            if (result.HasError)
            {
                SetError(result.Ex);
            }
            return result.Result;
        }

        public async Task<DataResult<Blob>> UploadBlobAsync(Stream file, CancellationToken ctoken)
        {
            var result = await this.Client.UploadBlobAsync(file, ctoken);
            if (result.HasError)
            {
                SetError(result.Ex);
            }
            return result.Result;
        }

        public async Task<DataResult<Blob>> UploadImageAsync(Stream image, CancellationToken ctoken)
        {
            var result = await this.Client.UploadImageAsync(image, ctoken);
            if (result.HasError)
            {
                SetError(result.Ex);
            }
            return result.Result;
        }

        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            // Returns an already completed true task because there is nothing to load.
            return Task.FromResult(true);
        }
    }
}

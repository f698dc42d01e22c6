/*
 * Declares the cloud client the rest of the program calls to read and save adapters, soft panels,
 * soft devices, app sources and public info, and to upload images and blobs. Most calls are
 * asynchronous, take a CancellationToken and wrap their payload in DispatchedDataResult<T>, so
 * callers handle one result type whatever the data. Save calls take a force flag beside the
 * content.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talratix.SwaggerV2;
using Talratix.Model;

namespace Talratix.Cloud
{
    internal interface IDispatchedClient
    {
        /// <summary>
        /// The save calls for adapter, soft panel, soft device and app source all return a
        /// StudioResponseHolder and take force as a separate argument.
        /// </summary>
        Task<DispatchedDataResult<StudioResponseHolder>> SaveAdapterAsync(SdeAdapterContent save, bool force, CancellationToken ctoken);
        Task<DispatchedDataResult<JObject>> GetSoftDeviceContentAsync(string name, string version, CancellationToken ctoken);
        Task<DispatchedDataResult<StudioResponseHolder>> SaveSoftPanelAsync(SdeSoftPanelContent save, bool force, CancellationToken ctoken);
        Task<DispatchedDataResult<List<StudioExistingDeviceTemplate>>> GetExistingSoftDeviceTemplatesAsync(CancellationToken ctoken);
        Task<DispatchedDataResult<JObject>> ReloadSoftDeviceContentAsync(CancellationToken ctoken);

        Task<DispatchedDataResult<StudioSoftDeviceDetail>> GetSoftDeviceDetailsAsync(string name, CancellationToken ctoken);
        /// <summary>
        /// Takes a soft panel and an adapter together in one call, where SaveSoftPanelAsync and
        /// SaveAdapterAsync each take one.
        /// </summary>
        Task<DispatchedDataResult<StudioResponseHolder>> SaveSoftDeviceAsync(SdeSoftPanelContent softPanel, SdeAdapterContent adapter, bool force, CancellationToken ctoken);

        Task<DispatchedDataResult<StudioAppDetail>> GetStudioAppDetailAsync(string name, CancellationToken ctoken);
        Task<DispatchedDataResult<StudioResponse>> SaveAppPublicInfoAsync(string name, StudioAppPublicInfo publicInfo, CancellationToken ctoken);
        Task<DispatchedDataResult<StudioResponse>> SaveSoftDevicePublicInfoAsync(string name, StudioSoftDevicePublicInfo publicInfo, CancellationToken ctoken);
        Task<DispatchedDataResult<DAppSoftDeviceDef>> GetDScriptSoftDeviceDetailAsync(string name, string username, string version, CancellationToken ctoken);
        Task<DispatchedDataResult<JObject>> GetAppSourceAsync(string name, string username, string releaseStatus, CancellationToken ctoken);
        Task<DispatchedDataResult<DAppSupport>> GetDScriptDependenciesAsync(string username, string appName, CancellationToken ctoken);
        Task<DispatchedDataResult<StudioResponseHolder>> SaveAppSourceAsync(string name, JObject appSource, bool force, CancellationToken ctoken);

        Task<DispatchedDataResult<Blob>> UploadImageAsync(Stream image, CancellationToken ctoken);
        Task<DispatchedDataResult<Blob>> UploadBlobAsync(Stream file, CancellationToken ctoken);

        /// <summary>
        /// These three take no CancellationToken and return plain values rather than a
        /// DispatchedDataResult, so they cannot be cancelled through this interface.
        /// </summary>
        Task<string> GetUniqueAppNameAsync(string baseName);

        Task<HomeApp> GetHomeAppAsync(string name, string username);
        Task<StudioSoftDevice> GetStudioSoftDeviceAsync(string name);
    }
}

/*
 * Local implementation of IDispatchedClient that answers only reads. Three lookups (soft-device
 * detail, app source, dependencies) each create a new DataBroker, pass it an error callback that
 * captures the exception, and wrap the broker's DataResult and that exception in a
 * DispatchedDataResult. App-name uniqueness and home-app lookups are answered from
 * AppContext.DataModel as already-completed tasks. Every save, upload and studio-detail call
 * throws instead of returning a task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;
using Newtonsoft.Json.Linq;

namespace Talratix.Cloud
{
    class LocalVisualEditorClient : IDispatchedClient
    {
        /// <summary>
        /// Not an async method, so the exception is thrown at the call itself and is never
        /// delivered as a faulted task.
        /// </summary>
        public Task<DispatchedDataResult<StudioResponseHolder>> SaveAdapterAsync(SdeAdapterContent adapter, bool force, CancellationToken ctoken)
        {
            throw new NotSupportedException();
        }

        public Task<DispatchedDataResult<JObject>> GetSoftDeviceContentAsync(string name, string version, CancellationToken ctoken)
        {
            throw new NotSupportedException();
        }

        public Task<DispatchedDataResult<StudioResponseHolder>> SaveSoftPanelAsync(SdeSoftPanelContent save, bool force, CancellationToken ctoken)
        {
            throw new NotSupportedException();
        }

        public Task<DispatchedDataResult<List<StudioExistingDeviceTemplate>>> GetExistingSoftDeviceTemplatesAsync(CancellationToken ctoken)
        {
            throw new NotSupportedException();
        }

        public Task<DispatchedDataResult<JObject>> ReloadSoftDeviceContentAsync(CancellationToken ctoken)
        {
            throw new NotSupportedException();
        }

        public Task<DispatchedDataResult<StudioSoftDeviceDetail>> GetSoftDeviceDetailsAsync(string name, CancellationToken ctoken)
        {
            throw new NotSupportedException();
        }

        public async Task<DispatchedDataResult<DAppSoftDeviceDef>> GetDScriptSoftDeviceDetailAsync(string name, string username, string version,
            CancellationToken ctoken)
        {
            // Filled in by the broker's error callback; stays null when no error is reported.
            Exception exception = null;

            var dataBroker = new DataBroker();
            // The await inside the argument list completes before the second argument, exception,
            // is read, so any exception stored by the callback during the call is what gets
            // wrapped.
            return new DispatchedDataResult<DAppSoftDeviceDef>(
                await dataBroker.GetDScriptSoftDeviceDetailAsync(name, username, version, errorArgs =>
                {
                    exception = errorArgs.Ex;
                    // The callback only records errArgs.Ex; returning true hands control back to
                    // DataBroker, whose use of that value lies outside this class.
                    return true;
                }, ctoken), exception);
        }


        public async Task<DispatchedDataResult<JObject>> GetAppSourceAsync(string name, string username, string releaseStatus, CancellationToken ctoken)
        {
            Exception exception = null;

            // Same pattern as the soft-device lookup: a fresh broker for each call, with the error
            // captured through the closure.
            var dataBroker = new DataBroker();
            return new DispatchedDataResult<JObject>(
                await dataBroker.GetAppSourceAsync(name, username, releaseStatus, errorArgs =>
                {
                    exception = errorArgs.Ex;
                    return true;
                }, ctoken), exception);
        }

        public async Task<DispatchedDataResult<DAppSupport>> GetDScriptDependenciesAsync(string username, string appName,
            CancellationToken ctoken)
        {
            Exception exception = null;

            // The broker is given username before appName here, the reverse of this method's own
            // parameter order.
            var dataBroker = new DataBroker();
            return new DispatchedDataResult<DAppSupport>(
                await dataBroker.GetDScriptDependenciesAsync(username, appName, errorArgs =>
                {
                    exception = errorArgs.Ex;
                    return true;
                }, ctoken), exception);
        }

        public Task<DispatchedDataResult<StudioResponseHolder>> SaveAppSourceAsync(string name, JObject appSource, bool force, CancellationToken ctoken)
        {
            throw new NotSupportedException();
        }

        public Task<DispatchedDataResult<Blob>> UploadImageAsync(Stream image, CancellationToken ctoken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The name is computed synchronously, and Task.FromResult wraps it in a task that has
        /// already completed.
        /// </summary>
        public Task<string> GetUniqueAppNameAsync(string baseName)
        {
            return Task.FromResult(AppContext.DataModel.DetermineUniqueName(baseName));
        }

        public Task<DispatchedDataResult<StudioAppDetail>> GetStudioAppDetailAsync(string name, CancellationToken ctoken)
        {
            throw new NotImplementedException();
        }

        public Task<DispatchedDataResult<StudioResponse>> SaveAppPublicInfoAsync(string name, StudioAppPublicInfo publicInfo, CancellationToken ctoken)
        {
            throw new NotImplementedException();
        }

        public Task<DispatchedDataResult<StudioResponse>> RenameAppAsync(string name, string newName, CancellationToken ctoken)
        {
            throw new NotImplementedException();
        }

        public Task<DispatchedDataResult<StudioNameCheck>> CheckStudioAppNameAsync(string oldName, string newName, bool forPublish, CancellationToken ctoken)
        {
            throw new NotImplementedException();
        }

        public Task<DispatchedDataResult<StudioSoftDeviceDetail>> GetStudioSoftDeviceDetailAsync(string name, CancellationToken ctoken)
        {
            throw new NotImplementedException();
        }

        public Task<DispatchedDataResult<StudioResponse>> SaveSoftDevicePublicInfoAsync(string name, StudioSoftDevicePublicInfo publicInfo, CancellationToken ctoken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolved synchronously from the data model; the returned task has already completed.
        /// </summary>
        public Task<HomeApp> GetHomeAppAsync(string name, string username)
        {
            return Task.FromResult(AppContext.DataModel.GetHomeApp(name, username));
        }

        public Task<StudioSoftDevice> GetStudioSoftDeviceAsync(string name)
        {
            throw new NotImplementedException();
        }

        public Task<DispatchedDataResult<StudioResponseHolder>> SaveSoftDeviceAsync(SdeSoftPanelContent softPanel, SdeAdapterContent adapter, bool force, CancellationToken ctoken)
        {
            throw new NotImplementedException();
        }

        public Task<DispatchedDataResult<Blob>> UploadBlobAsync(Stream file, CancellationToken ctoken)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Carries an exception to the error callbacks passed to DataBroker; the parameterless
    /// constructor leaves Ex null.
    /// </summary>
    class DataErrorArgs
    {
        public Exception Ex;

        public DataErrorArgs()
        {
        }

        public DataErrorArgs(Exception ex)
        {
            Ex = ex;
        }
    }
}

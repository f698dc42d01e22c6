/*
 * Edits the manufacturer and model that make up a studio soft device's name, and saves the rename.
 * Init loads the current manufacturer and model for OriginalName. The edited values feed
 * SoftDeviceName and validation, and SaveEditedNameAsync checks and renames on the server. While
 * observing, the view model listens to the studio soft device list. If the tracked item is
 * replaced, it updates OriginalName and reloads; if the item disappears, this is reported through
 * Removed.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppContext = Talratix.AppContext;
using Talratix.Model;
using static Talratix.DataModel;

namespace Talratix.ViewModel
{
    internal class SoftDeviceNameViewModel : ConnectedViewModel, IDataCollectionChangedHandler<StudioSoftDevice>
    {
        public string? SoftDeviceName
        {
            get
            {
                // Null parts become empty strings and both parts are trimmed before composing, so
                // " A1 " with null composes the same as "A1" with "".
                var manu = Manufacturer.Value != null ? Manufacturer.Value.Trim() : string.Empty;
                var model = Model.Value != null ? Model.Value.Trim() : string.Empty;
                return SoftDevice.ComposeName(manu, model);
            }
        }

        public bool IsSoftDeviceNameValid
        {
            get { return isSoftDeviceNameValid; }
            set
            {
                isSoftDeviceNameValid = value;
                OnPropertyChanged(nameof(IsSoftDeviceNameValid));
            }
        }

        public string? SoftDeviceNameErrorText
        {
            get { return softDeviceNameErrorText; }
            set
            {
                softDeviceNameErrorText = value;
                OnPropertyChanged(nameof(SoftDeviceNameErrorText));
            }
        }

        /// <summary>
        /// Exposes validation as a delegate for binding; each call revalidates the current
        /// Manufacturer and Model values against OriginalName.
        /// </summary>
        public Action<string> SoftDeviceNameValidator { get => ValidateSoftDeviceName; }

        public string? OriginalName { get; private set; }

        public BaseStringVM Manufacturer { get; } = new NormalizedStringVM();
        public BaseStringVM Model { get; } = new NormalizedStringVM();

        /// <summary>
        /// Starts as an empty lambda; the null-conditional invokes still cover it being set to
        /// null.
        /// </summary>
        public Action<RenameRemovalReason> Removed = args => { };

        /// <summary>
        /// Serialises the async void collection handlers, so a reload or removal report finishes
        /// before the next event's work runs.
        /// </summary>
        private AsyncLock eventLock = new AsyncLock();

        /// <summary>
        /// Token from the constructor, used for reloads started by collection events, because those
        /// handlers receive no token of their own.
        /// </summary>
        private CancellationToken eventToken;

        private bool isSoftDeviceNameValid;

        private string? softDeviceNameErrorText;

        public SoftDeviceNameViewModel(string name, CancellationToken ctoken)
        {
            OriginalName = name;
            eventToken = ctoken;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken ctoken)
        {
            return await ReloadAsync(ctoken);
        }

        private async Task<bool> ReloadAsync(CancellationToken ctoken)
        {
            // On failure, Manufacturer and Model keep their previous values and false is returned.
            var getDetailRes = await DataBroker.GetStudioSoftDeviceDetailAsync(OriginalName!, DefaultErrorHandler, ctoken);
            if (getDetailRes.Succeeded)
            {
                var info = getDetailRes.Data!.PublicInfo!;
                Manufacturer.Value = info.Manufacturer;
                Model.Value = info.Model;
                OnAllPropertiesChanged();
            }
            return getDetailRes.Succeeded;
        }

        public async Task<AsyncResult<List<NameChangeError>>> SaveEditedNameAsync(bool force, CancellationToken ctoken)
        {
            var originalNameTrimmed = OriginalName!.Trim();
            var nameTrimmed = SoftDeviceName!.Trim();
            // Nothing is saved when the names differ only by outer whitespace. For example,
            // original "X Y " against composed "X Y" returns success with an empty list and makes
            // no server call.
            if (originalNameTrimmed == nameTrimmed)
                return new AsyncResult<List<NameChangeError>>(new List<NameChangeError>(), true, "");

            // Setting force skips the server-side name check and goes straight to the rename.
            if (!force)
            {
                var checkNameRes = await DataBroker.CheckSoftDeviceNameAsync(OriginalName, nameTrimmed, false, DefaultErrorHandler, ctoken);
                if (!checkNameRes.Succeeded)
                    return new AsyncResult<List<NameChangeError>>(null, false, ErrorSummary);
                
                // A rejected name comes back as success with a non-empty error list, so callers
                // must check the list and not only the success flag.
                if (!checkNameRes.Data!.NameOk)
                    return new AsyncResult<List<NameChangeError>>(checkNameRes.Data!.GetErrorList(), true, "");
            }

            // Sends the trimmed manufacturer and model along with the composed name, with null
            // parts sent as empty strings.
            var renameRes = await DataBroker.RenameSoftDeviceAsync(OriginalName, nameTrimmed,
                Manufacturer.Value?.Trim() ?? string.Empty, Model.Value?.Trim() ?? string.Empty, DefaultErrorHandler, ctoken);
            if (!renameRes.Succeeded)
                return new AsyncResult<List<NameChangeError>>(null, false, ErrorSummary);

            return new AsyncResult<List<NameChangeError>>(new List<NameChangeError>(), true, "");
        }

        /// <summary>
        /// Registers this object for StudioSoftDevice list events; StopObservingInternalAsync
        /// unregisters it.
        /// </summary>
        protected override Task<bool> StartObservingInternalAsync(CancellationToken ctoken)
        {
            AppContext.DataModel.StartListenStudioSoftDeviceList(this);
            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(
            bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            AppContext.DataModel.StopListenStudioSoftDeviceList(this);
            return Task.FromResult(true);
        }

        private void ValidateSoftDeviceName(string name)
        {
            // Results go to three places: overall validity and error text here, and per-field
            // validity and text on Manufacturer and on Model.
            var res = Validation.ValidateSoftDeviceName(Manufacturer.Value, Model.Value, OriginalName);
            IsSoftDeviceNameValid = res.IsNameValid;
            SoftDeviceNameErrorText = res.NameError;
            Manufacturer.IsValid = res.IsManufacturerValid;
            Manufacturer.ErrorText = res.ManufacturerError;
            Model.IsValid = res.IsModelValid;
            Model.ErrorText = res.ModelError;

            // Raises a change for SoftDeviceName so the composed name refreshes along with the
            // validation state.
            OnPropertyChanged(nameof(SoftDeviceName));
        }

        public void ItemAdded(StudioSoftDevice item, int index)
        {
            // NO-OP
        }

        public async void ItemRemoved(StudioSoftDevice item, int index)
        {
            // Only removal of the tracked device, matched by OriginalName, is reported.
            if (item.Name == OriginalName)
            {
                using (await eventLock.LockAsync())
                {
                    Removed?.Invoke(RenameRemovalReason.Removed);
                }
            }
        }

        public async void ItemReplaced(StudioSoftDevice newItem, StudioSoftDevice oldItem, int index)
        {
            if (oldItem.Name == OriginalName)
            {
                using (await eventLock.LockAsync())
                {
                    // Follows a rename of the tracked item, so later events and the reload below
                    // use the new name.
                    if (newItem.Name != OriginalName)
                        OriginalName = newItem.Name;

                    await ReloadAsync(eventToken);
                }
            }
        }

        public async void CollectionSet(List<StudioSoftDevice> items)
        {
            using (await eventLock.LockAsync())
            {
                // SingleOrDefault throws if two items share OriginalName. If no item matches, the
                // device was removed or renamed away; this is reported and no reload happens.
                var item = items.SingleOrDefault(s => s.Name == OriginalName);
                if (item == null)
                {
                    Removed?.Invoke(RenameRemovalReason.RemovedOrRenamed);
                    return;
                }

                await ReloadAsync(eventToken);
            }
        }
    }
}

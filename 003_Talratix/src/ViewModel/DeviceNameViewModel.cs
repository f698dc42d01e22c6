/*
 * Edits the name of one home device owned by a given user. Init copies the current name into
 * EditedName, and validation checks the edited name against the current one. Saving trims the
 * edit, returns early when nothing changed, optionally asks the cloud for naming conflicts, and
 * then renames. While observing, it follows the cached home device list, so a rename of this
 * device elsewhere updates Name and resets the edit field.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class DeviceNameViewModel : NameEditViewModel, DataModel.IDataCollectionChangedHandler<HomeDevice>
    {
        private string name;
        public override string Name
        {
            get => name;
            protected set { name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// The token is not used. A null error means the name is valid, and any error text is shown
        /// as it is.
        /// </summary>
        public override void ValidateEditedName(string token)
        {
            var error = Validation.ValidateDeviceName(EditedName, Name);

            EditedNameIsValid = error == null;
            NameEditErrorText = error;
        }

        public DeviceNameViewModel(string name, string ownerName)
        {
            this.name = name;
            OwnerName = ownerName;
        }

        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            EditedName = Name;
            return Task.FromResult(true);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeDeviceList(this);
            return base.StartObservingInternalAsync(cancellationToken);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeDeviceList(this);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }

        /// <summary>
        /// Returns success with an empty list when nothing changed or the rename succeeded. Returns
        /// success with the conflict list when the check found conflicts, and failure with
        /// ErrorSummary when either cloud call failed.
        /// </summary>
        protected override async Task<AsyncResult<List<NameChangeError>>> SaveNameInternal(bool force, CancellationToken ctoken)
        {
            // Trimming comes before the comparison, so an edit that only adds surrounding spaces
            // counts as unchanged.
            EditedName = EditedName.Trim();

            if (Name == EditedName)
                return new AsyncResult<List<NameChangeError>>(new List<NameChangeError>(), true);

            // Setting force skips the conflict check, so a save after the user accepts the listed
            // conflicts goes straight to the rename.
            if (!force)
            {
                var errorResult = await DataBroker.CheckDeviceNameAsync(Name, EditedName, null, null, DefaultErrorHandler, ctoken);
                if (!errorResult.Succeeded)
                    return new AsyncResult<List<NameChangeError>>(null, false, ErrorSummary);

                // Conflicts come back as a successful result, so the caller can show them and
                // decide whether to save again with force.
                if (errorResult.Data.Count > 0)
                    return new AsyncResult<List<NameChangeError>>(errorResult.Data, true);
            }

            var result = await DataBroker.RenameDeviceAsync(Name, EditedName, DefaultErrorHandler, ctoken);

            if (!result.Succeeded)
                return new AsyncResult<List<NameChangeError>>(null, false, ErrorSummary);

            return new AsyncResult<List<NameChangeError>>(new List<NameChangeError>(), true);
        }

        public void ItemAdded(HomeDevice item, int index)
        {
        }

        public void ItemRemoved(HomeDevice item, int index)
        {
        }

        /// <summary>
        /// Running init again sets EditedName to the new name, which discards any edit in progress.
        /// </summary>
        public async void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            if (oldItem.Name == name && oldItem.Owner.Username == OwnerName)
            {
                name = newItem.Name;
                await InitInternalAsync(EventToken);
            }
        }

        public void CollectionSet(List<HomeDevice> items)
        {
        }
    }
}

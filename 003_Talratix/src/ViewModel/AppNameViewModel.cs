/*
 * Edits an app's name. It holds the current name and owner and validates the edited text. On save
 * it trims the text, checks for name conflicts unless forced, then renames through the data
 * broker. It listens to the cached home app list, so a rename made elsewhere updates Name and
 * resets the edited text.
 */
using Talratix.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    class AppNameViewModel : NameEditViewModel, DataModel.IDataCollectionChangedHandler<HomeApp>
    {
        private string name;
        public override string Name { get { return name; } protected set { name = value; OnPropertyChanged("Name"); } }

        public override void ValidateEditedName(string token)
        {
            // Compares the edited name against the current one. A null message means valid;
            // otherwise the message becomes the error text.
            string err = Validation.ValidateAppName(EditedName, Name, null);
            EditedNameIsValid = (err == null);
            NameEditErrorText = err;
        }

        public AppNameViewModel(string name, string ownerName)
        {
            this.name = name;
            this.OwnerName = ownerName;
        }

        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            // Editing starts from the current name. ItemReplaced calls this again to reset it.
            EditedName = Name;

            return Task.FromResult(true);
        }
        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeAppList(this);
            return base.StartObservingInternalAsync(cancellationToken);
        }
        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeAppList(this);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }

        protected override async Task<AsyncResult<List<NameChangeError>>> SaveNameInternal(bool force, CancellationToken ctoken)
        {
            // Trimming happens before the comparison, so " App" for an app named "App" counts as
            // unchanged and returns success with no errors.
            EditedName = EditedName.Trim();
            if (Name == EditedName)
            {
                return new AsyncResult<List<NameChangeError>>(new List<NameChangeError>(), true, "");
            }

            // Unless forced, the conflict check runs first. A failed check returns failure with
            // the error summary, while found conflicts return success with the list, so the caller
            // can ask before forcing.
            if (!force)
            {
                var errRes = await DataBroker.CheckAppNameAsync(Name, EditedName, DefaultErrorHandler, ctoken);
                if (!errRes.Succeeded)
                {
                    return new AsyncResult<List<NameChangeError>>(null, false, ErrorSummary);
                }
                else if (errRes.Data.Count > 0)
                {
                    // .. e.g conflict errors
                    return new AsyncResult<List<NameChangeError>>(errRes.Data, true, "");
                }
            }

            // The rename uses the old Name, and Name is not changed here. ItemReplaced updates it
            // when the list entry is replaced.
            var dataRes = await DataBroker.RenameHomeAppAsync(Name, EditedName, DefaultErrorHandler, ctoken);
            if (!dataRes.Succeeded)
            {
                return new AsyncResult<List<NameChangeError>>(null, false, ErrorSummary);
            }
            return new AsyncResult<List<NameChangeError>>(new List<NameChangeError>(), true, "");
        }

        #region IDataCollectionChangedHandler
        public void ItemAdded(HomeApp item, int index)
        {
        }

        public void ItemRemoved(HomeApp item, int index)
        {
        }

        public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            // Matched on the old name and owner. The new name replaces Name, and init then resets
            // EditedName using the base class's EventToken.
            if (oldItem.Name == Name && oldItem.Owner.Username == OwnerName)
            {
                Name = newItem.Name;
                await this.InitInternalAsync(EventToken);
            }
        }

        public void CollectionSet(List<HomeApp> items)
        {
        }
        #endregion
    }
}

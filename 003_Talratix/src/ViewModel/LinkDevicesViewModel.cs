/*
 * Loads one home app's device links into editable row view models and writes the user's choices
 * back to the cloud. InitInternalAsync fetches the app detail by name and owner, sets the
 * ownership and sharing flags, and rebuilds Links. SaveAsync then copies each row's selected
 * device into its link model and sends the whole list in one call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.SwaggerV2.Client;

namespace Talratix.ViewModel
{
    /// <summary>Link device defs</summary>
    internal class LinkDevicesViewModel : ConnectedViewModel
    {
        public string Name { get; }
        public bool IsOwner { get; private set; }
        public bool IsShared { get; private set; }
        /// <summary>
        /// Linking is offered only to the owner of an app that is not shared; a non-owner, or an
        /// owner whose cached app has SharedByMe set, gets false.
        /// </summary>
        public bool CanLink
        {
            get { return IsOwner && !IsShared; }
        }

        public ObservableCollection<DeviceLinkViewModel> Links { get; } = new ObservableCollection<DeviceLinkViewModel>();

        private string ownerName;

        public LinkDevicesViewModel(string name, string ownerName)
        {
            Name = name;
            this.ownerName = ownerName;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var appRes = await DataBroker.GetHomeAppDetailAsync(Name, ownerName, DefaultErrorHandler, cancellationToken);
            // On failure nothing is changed, so the earlier Links and flags stay as they were.
            if (!appRes.Succeeded)
            {
                return false;
            }
            var app = appRes.Data;

            IsOwner = app.Owner.Username == AppContext.CurrentUserUsername;
            var appCache = CloudCache.GetHomeApp(app.Name, app.Owner.Username);
            IsShared = appCache.SharedByMe;

            Links.Clear();
            foreach (HomeDeviceLink link in app.DeviceLinks)
            {
                Links.Add(new DeviceLinkViewModel(link));
            }
            OnAllPropertiesChanged();
            return true;
        }

        public async Task<bool> SaveAsync(Action HandleCannotChangeLinkError, CancellationToken ctoken)
        {
            var links = new List<HomeDeviceLink>();
            foreach (var linkVm in Links)
            {
                // A selection that is not a device clears both the name and the owner, so the link
                // is sent as unlinked. The link models are changed in place and keep these values
                // even if the save fails.
                linkVm.Link.LinkedDeviceName = linkVm.SelectedDevice.IsDevice ? linkVm.SelectedDevice.DeviceName : null;
                linkVm.Link.LinkedDeviceOwnerName = linkVm.SelectedDevice.IsDevice ? linkVm.SelectedDevice.OwnerName : null;
                links.Add(linkVm.Link);
            }
            return (await DataBroker.ChangeAppDeviceLinksAsync(Name, links, args =>
            {
                // Only the locked-device error is routed to the caller's callback and reported as
                // handled; every other error goes to the default handler.
                if (args.Ex is ApiException apiEx
                    && Util.GetErrorName(apiEx) == "DeviceLockedCannotChangeAppDeviceLinks")
                {
                    HandleCannotChangeLinkError?.Invoke();
                    return true;
                }
                return DefaultErrorHandler(args);
            }, ctoken)).Succeeded;
        }
    }
}

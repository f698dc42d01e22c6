using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// One row in the circle list: a circle member plus the devices and apps shared with or by
    /// them.
    /// </summary>
    class MyCircleListItemViewModel : BaseViewModel, IListItem
    {
        /// <summary>
        /// Backend <see cref="CircleUserDetail"/>.
        /// </summary>
        public CircleUserDetail Circle { get; }
        /// <summary>
        /// Public readable name for the account.
        /// </summary>
        public string Name { get { return IsAnonymousUser ? ANONYMOUS_USER_NAME : Util.GetPublicUserDisplayName(Circle.User?.FullName, Circle.Email); } }
        /// <summary>
        /// Whether or not the user has an icon.
        /// </summary>
        public bool HasIcon { get { return Circle.User?.IconURI != null; } }
        /// <summary>
        /// URL of the user's icon.
        /// </summary>
        public string IconUrl { get { return Circle.User?.IconURI; } }
        /// <summary>
        /// Whether or not this user is an anonymous user.
        /// </summary>
        public bool IsAnonymousUser { get { return Circle.IsAnonymous; } }
        /// <summary>
        /// Whether or not this user is an active user.
        /// </summary>
        public bool IsDalvadexUser { get { return Circle.IsActive; } }
        /// <summary>
        /// Whether or not this user's public page can be viewed.
        /// </summary>
        public bool CanViewPublicProfile { get { return !IsAnonymousUser && IsDalvadexUser; } }
        /// <summary>
        /// Shared devices whose itemType == CircleModel
        /// </summary>
        public ObservableCollection<MyCircleDeviceViewModel> Devices { get; } = new ObservableCollection<MyCircleDeviceViewModel>();
        /// <summary>
        /// Whether there are any devices shared with this account
        /// </summary>
        public bool HasDevices { get { return Devices.Count != 0; } }
        /// <summary>
        /// Shared devices whose itemType == CircleAppModel
        /// </summary>
        public ObservableCollection<MyCircleAppViewModel> Apps { get; } = new ObservableCollection<MyCircleAppViewModel>();
        /// <summary>
        /// Whether there are any apps shared with this account
        /// </summary>
        public bool HasApps { get { return Apps.Count != 0; } }
        /// <summary>
        /// Whether there are any <see cref="Devices"/> or <see cref="Apps"/>.
        /// </summary>
        public bool HasShares { get { return HasDevices || HasApps; } }
        /// <summary>
        /// OnError to pass to datalayer sharing calls.
        /// </summary>
        public DataBroker.OnErrorHandler ErrorHandler { get; }

        /// <summary>
        /// Holds its own DataBroker rather than a shared one.
        /// </summary>
        private DataBroker DataBroker = new DataBroker();

        /// <summary>
        /// Null device or app lists from the backend leave the collections empty rather than
        /// failing.
        /// </summary>
        public MyCircleListItemViewModel(CircleUserDetail circle, DataBroker.OnErrorHandler errorHandler)
        {
            ErrorHandler = errorHandler;
            Circle = circle;
            if (Circle.Devices != null)
            {
                foreach (var device in Circle.Devices)
                {
                    // Each child is given a callback so a successful revoke removes it from this
                    // row.
                    Devices.Add(new MyCircleDeviceViewModel(device, circle, OnDevicePermitRevoked, ErrorHandler));
                }
            }
            if (Circle.Apps != null)
            {
                foreach (var app in Circle.Apps)
                {
                    Apps.Add(new MyCircleAppViewModel(app, circle, OnAppPermitRevoked, ErrorHandler));
                }
            }
        }

        /// <summary>
        /// HasDevices and HasShares are computed, so they must be raised by hand after the
        /// collection changes.
        /// </summary>
        private void OnDevicePermitRevoked(MyCircleSharedItemViewModel vm)
        {
            Devices.Remove((MyCircleDeviceViewModel) vm);
            OnPropertyChanged("HasDevices");
            OnPropertyChanged("HasShares");
        }

        private void OnAppPermitRevoked(MyCircleSharedItemViewModel vm)
        {
            Apps.Remove((MyCircleAppViewModel) vm);
            OnPropertyChanged("HasApps");
            OnPropertyChanged("HasShares");
        }

        /// <summary>
        /// The error callback records the message and returns true; the result pairs success with
        /// that message, which stays empty when no error was reported.
        /// </summary>
        public async Task<AsyncResult> DeleteUserAsync(CancellationToken ctoken)
        {
            string Error = "";
            return new AsyncResult((await DataBroker.RemoveCircleAsync(Circle.User?.Username, Circle.Email, args =>
            {
                var result = Util.ExtractError(args.Ex, I18N.String(I18N.UtilGenericErrorSummary));
                Error = result.Item1;
                return true;
            }, ctoken)).Succeeded, Error);
        }

        /// <summary>
        /// Resolved once when the type is first used, so it does not follow a later language
        /// change.
        /// </summary>
        public static readonly string ANONYMOUS_USER_NAME = I18N.String(I18N.SettingsCircleAnonymous);
    }
}

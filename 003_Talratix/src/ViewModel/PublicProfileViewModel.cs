using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
	/// <summary>
	/// View model for access to a user's public profile.
	/// </summary>
	internal class PublicProfileViewModel : ConnectedViewModel, IStatsProvider
	{
		private string fetchUsername;

		/// <summary>
		/// Viewmodel for user preview data.
		/// </summary>
		public UserPreviewViewModel User { get; private set; }

		/// <summary>
		/// Viewmodel for user apps.
		/// </summary>
		public ShowroomListViewModel Apps { get; set; }
		
		/// <summary>
		/// Viewmodel for user devices.
		/// </summary>
		public ShowroomListViewModel Devices { get; set; }

		/// <summary>
		/// Total number of apps.
		/// </summary>
		public long PublishedAppCount { get; private set; }

		/// <summary>
		/// Number of apps the user has added.
		/// </summary>
		public long AppAddCount { get; private set; }

		/// <summary>
		/// Total number of devices.
		/// </summary>
		public long PublishedDeviceCount { get; private set; }

		/// <summary>
		/// Number of devices user has added.
		/// </summary>
		public long DeviceAddCount { get; private set; }

		/// <summary>
		/// Number of maker wanted device requests fulfilled.
		/// </summary>
		public long MakerWantedFulfilledCount { get; private set; }

		/// <summary>
		/// Number of apps published for maker wanted requests.
		/// </summary>
		public long AppsPublishedForDevicesCount { get; private set; }

		/// <summary>
		/// True if the user account is available.
		/// False implies the account is closed.
		/// </summary>
		public bool UserAvailable { get; private set; }

		/// <summary>
		/// True when both lists are missing or empty, which is also the case before init.
		/// </summary>
		public bool EmptyProfile => (Apps == null || Apps.ItemList.Count == 0) && (Devices == null || Devices.ItemList.Count == 0);

		public ObservableCollection<StudioAppStatsViewModel> AppStats { get; } = new ObservableCollection<StudioAppStatsViewModel>();

		public ObservableCollection<StudioDeviceStatsViewModel> DeviceStats { get; } = new ObservableCollection<StudioDeviceStatsViewModel>();

		public PublicProfileViewModel( string username )
		{
			fetchUsername = username;
		}

		/// <summary>
		/// Any failed step returns false and leaves later properties unset; no change notifications
		/// are raised in that case.
		/// </summary>
		protected override async Task<bool> InitInternalAsync( CancellationToken cancellationToken )
		{
			// Always force refresh on own username.  There is UI access to this that can
			// invalidate the server cache, so we don't want to use the local cache as it could
			// be inaccurate.
			bool userIsViewer = AppContext.UserLoggedIn && fetchUsername == AppContext.CurrentUserUsername;

			// The value 20 is passed through to the broker; force refresh is passed as true only
			// for the viewer's own profile.
			var result = await DataBroker.ShowroomGetUserPublicInfoAsync( DefaultErrorHandler, fetchUsername,
				20, cancellationToken, userIsViewer );

			if ( !result.Succeeded ) {
				return false;
			}
			UserPublicInfo userModel = result.Data;
			
			// If user is valid, then create UserPreview
			UserAvailable = !userModel.IsEmpty;
			User = new UserPreviewViewModel( userModel );
			if ( !await User.InitAsync( cancellationToken ) ) {
				return false;
			}

			if ( AppContext.UserLoggedIn ) {
				// Force-refreshes the viewer's misc data so list items see current like and
				// reservation state; its result is not stored here.
				var result1 = await DataBroker.GetUserMiscAsync( DefaultErrorHandler, cancellationToken, true );

				if ( !result1.Succeeded ) {
					return false;
				}
			}

			// Create app, device lists
			if ( userModel.PublishedApps != null ) {
				// A list is created only when the server sent one, so Apps or Devices can stay
				// null.
				Apps = new ShowroomListViewModel( userModel.PublishedApps, true, false, fetchUsername, null, null,
					DefaultErrorHandler );
				await Apps.InitAsync( cancellationToken );
			}
			if ( userModel.PublishedDevices != null ) {
				Devices = new ShowroomListViewModel( userModel.PublishedDevices, true, false, fetchUsername, null,
					null, DefaultErrorHandler );
				await Devices.InitAsync( cancellationToken );
			}

			// Set counts 
			PublishedAppCount = userModel.PublishedAppCount;
			// The device count comes from the soft device count.
			PublishedDeviceCount = userModel.PublishedSoftDeviceCount;
			AppAddCount = User.AppsAdded;
			DeviceAddCount = User.DevicesAdded;
			MakerWantedFulfilledCount = User.MakerWantedFulfilled;
			AppsPublishedForDevicesCount = User.AppsPublishedForDevices;

			// A single notification covers every property set above.
			OnAllPropertiesChanged();

			return true;
		}

	}

}

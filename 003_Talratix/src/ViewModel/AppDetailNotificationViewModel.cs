/*
 * Loads and saves the email and mobile alert flags of one app. FetchAppAsync, under fetchLock,
 * reads the app detail and copies its notification settings into the two bindable properties.
 * SaveSettingsAsync writes the flags back into that same detail object and sends its settings to
 * DataBroker, so a successful fetch must come before a save. A replaced home-app entry for this
 * app updates the name and fetches again, using the token given to the constructor.
 */
using System;
using System.Collections.Generic;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.SwaggerV2.Client;
using Talratix.SwaggerV2.Model;
using Nito.AsyncEx;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
	internal class AppDetailNotificationViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeApp>
	{
		bool emailAlerts;
		public bool EmailAlerts { get => emailAlerts; set { emailAlerts = value; OnPropertyChanged(nameof(EmailAlerts)); } }
		bool mobileAlerts;
		public bool MobileAlerts { get => mobileAlerts; set { mobileAlerts = value; OnPropertyChanged(nameof(MobileAlerts)); } }

		string appName;
		string ownerName;
		HomeAppDetail app;
		/// <summary>
		/// Used for refetches started by ItemReplaced, which gets no token of its own.
		/// </summary>
		System.Threading.CancellationToken eventToken;

		AsyncLock fetchLock = new AsyncLock();

		public AppDetailNotificationViewModel(string appName, string ownerName, System.Threading.CancellationToken ctoken) : base()
		{
			this.appName = appName;
			this.ownerName = ownerName;
			eventToken = ctoken;
		}

		protected override async Task<bool> InitInternalAsync(System.Threading.CancellationToken cancellationToken)
		{
			return await FetchAppAsync(cancellationToken);
		}

		async Task<bool> FetchAppAsync(System.Threading.CancellationToken cancellationToken)
		{
			using (await fetchLock.LockAsync())
			{
				var result = await DataBroker.GetHomeAppDetailAsync(appName, ownerName, DefaultErrorHandler, cancellationToken);
				if (result.Succeeded)
				{
					app = result.Data;
					EmailAlerts = app.NotificationSettings.EmailAlerts;
					MobileAlerts = app.NotificationSettings.MobileAlerts;
				}
				// On failure, app and both flags keep their previous values.
				return result.Succeeded;
			}
		}

		public async Task<AsyncResult> SaveSettingsAsync(System.Threading.CancellationToken ctoken)
		{
			// app is null until a fetch succeeds; the flags are copied into its settings object,
			// which is then sent whole.
			app.NotificationSettings.EmailAlerts = EmailAlerts;
			app.NotificationSettings.MobileAlerts = MobileAlerts;
			// ErrorSummary is passed along whether or not the call succeeded.
			return new AsyncResult((await DataBroker.ChangeAppNotificationSettingsAsync(appName, ownerName, app.NotificationSettings, DefaultErrorHandler, ctoken)).Succeeded, ErrorSummary);
		}

		public void ItemAdded(HomeApp item, int index)
		{
			// nothing to do
		}

		public void ItemRemoved(HomeApp item, int index)
		{
			// nothing to do
		}

		public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
		{
			if (oldItem.Name == appName && oldItem.Owner.Username == ownerName)
			{
				appName = newItem.Name;
				await FetchAppAsync(eventToken);
			}
		}

		public void CollectionSet(List<HomeApp> items) {
			// nothing to do
		}
	}
}

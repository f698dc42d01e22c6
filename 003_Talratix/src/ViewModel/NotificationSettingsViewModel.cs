using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;

namespace Talratix.ViewModel
{
    /// <summary>
    /// The user's notification settings: loaded from the cloud on init and refresh, saved whole
    /// after each change.
    /// </summary>
    class NotificationSettingsViewModel : ConnectedViewModel
    {
        private NotificationSettings notificationSettings;

        public NotificationSettings NotificationSettings
        {
            get => notificationSettings;
            private set
            {
                notificationSettings = value;
                OnPropertyChanged(nameof(NotificationSettings));
            }
        }

        /// <summary>
        /// Initialising is a refresh with force set, using the same cloud fetch.
        /// </summary>
        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return RefreshInternalAsync(cancellationToken, true);
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            var result = await DataBroker.GetNotificationSettingsAsync(DefaultErrorHandler, cancellationToken);
            // On failure the settings loaded earlier stay in place and no change is raised; the
            // error goes through DefaultErrorHandler.
            if (!result.Succeeded)
                return false;
            NotificationSettings = result.Data;
            return true;
        }

        public async Task<bool> SaveSettingsAsync(CancellationToken ctoken)
        {
            // The whole settings object is sent, including fields the user did not touch.
            var result = await DataBroker.PutNotificationSettingsAsync(NotificationSettings, DefaultErrorHandler, ctoken);
            // Counts as saved only if the request succeeded and the broker's data is true.
            return result.Succeeded && result.Data;
        }
    }
}

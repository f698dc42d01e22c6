/*
 * Backs the settings screen for inviting a user by email and sending feedback posts. The invite
 * address lives in an EmailViewModel whose changes are forwarded as EnableSendInvite
 * notifications, and after a successful invite the field is replaced with a fresh holder. Feedback
 * is validated, extended with platform and version details, and posted through the data broker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Nito.AsyncEx;

namespace Talratix.ViewModel
{
    class SettingsViewModel : ConnectedViewModel
    {
        public EmailViewModel InviteEmail { get; set; }
        public bool EnableSendInvite => InviteEmail.IsValidAndNotEmpty;

        private bool saving;
        public bool Saving
        {
            get { return saving; }
            set { saving = value; OnPropertyChanged("Saving"); }
        }

        public SettingsViewModel()
        {
            ResetEmailField();
        }

        /// <summary>
        /// Builds a new holder rather than clearing the old one. An empty address counts as
        /// acceptable, but the signed-in user's own address does not.
        /// </summary>
        public void ResetEmailField()
        {
            var emailHolder = new EmailViewModel();
            emailHolder.PropertyChanged += EmailHolderChanged;
            emailHolder.EmptyEmailOkay = true;
            emailHolder.CurrentUserEmailOkay = false;
            InviteEmail = emailHolder;
            OnPropertyChanged("InviteEmail");
            OnPropertyChanged("EnableSendInvite");
        }

        private void EmailHolderChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("EnableSendInvite");
        }

        /// <summary>
        /// Saving brackets only the broker call. On failure the address stays in the field and the
        /// result carries the current ErrorSummary; on success the returned value is the address
        /// that was invited.
        /// </summary>
        public async Task<AsyncResult<string>> SendInviteAsync(CancellationToken ctoken)
        {
            Saving = true;
            var email = this.InviteEmail.Value;
            bool success = (await DataBroker.InviteUserAsync(email, DefaultErrorHandler, ctoken)).Succeeded;
            Saving = false;
            if (!success) {
                return new AsyncResult<string>(null, false, ErrorSummary);
            }
            ResetEmailField();
            return new AsyncResult<string>(email, true, "");
        }

        public async Task<bool> SendFeedbackAsync(string message, string title, List<Attachment> userAttachments, CancellationToken ctoken, List<Attachment> logs = null)
        {
            // An empty title or message fails with a validation summary before any network call is
            // made.
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(message))
            {
                ErrorSummary = I18N.String(I18N.SettingsSendFeedbackEmptyValidationError);
                return false;
            }

            // Logs, when given, are appended after the user's attachments; in that case
            // userAttachments must be non-null, since Concat is called on it.
            var attachments = logs == null ? userAttachments : userAttachments.Concat(logs).ToList();

            // The footer is added to the message body itself, so it is stored with the post as its
            // message.
            message += "\n\n--------------------------------" +
                "\nPlatform: " + AppContext.PlatformApp.GetPlatform() +
                "\nApp Version: " + PackageVersion.GetVersion() +
                "\nPlatform Version: " + AppContext.PlatformApp.GetPlatformVersion() +
                "\nDevice Make/Model: " + AppContext.PlatformApp.GetDeviceMakeAndModel();

            var post = new Post
            {
                Type = "feedback",
                Title = title,
                Message = message,
                Attachments = attachments
            };

            return (await DataBroker.CreatePostAsync(DefaultErrorHandler, post, ctoken)).Succeeded;
        }

    }
}

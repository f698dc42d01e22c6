/*
 * Builds the dialog shown when a device needed to run an app is locked by another app. The
 * constructor is private and needs parsed lock content. Build therefore extracts that content from
 * the lock error and returns null when there is none. The two overrides supply the lock wording
 * and decide which buttons the dialog offers.
 */
using Talratix.Cloud;
using System;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    class DeviceLockedViewModel : DevicesLockedViewModel
    {
        private string deviceName;

        /// <summary>
        /// Callers must handle a null result, which means GetLockErrorContent found no lock content
        /// in the exception.
        /// </summary>
        internal static DeviceLockedViewModel Build(
            string deviceName,
            AsyncMessageHandlerErrorException lockException, 
            Func<Task<AsyncResult>> stopAndRun,
            Func<Task<AsyncResult>> runTogether,
            Action closeAction)
        {
            var content = GetLockErrorContent(lockException);
            if (content != null)
            {
                return new DeviceLockedViewModel(deviceName, content, stopAndRun, runTogether, closeAction);
            }
            else
            {
                return null;
            }
        }

        private DeviceLockedViewModel(
            string deviceName,
            JObject errorContent,
            Func<Task<AsyncResult>> stopAndRun,
            Func<Task<AsyncResult>> runTogether,
            Action closeAction)
            : base(errorContent, stopAndRun, runTogether)
        {
            this.deviceName = deviceName;
            // The close action serves as the cancel button, and it is also what the OK button runs
            // when the lock cannot be taken over.
            TertiaryAction = closeAction;
        }

        protected override string GetLockString(string ownerUsername, string ownerFullName, string subjectName, string deviceName)
        {
            // Three cases. When the current user owns the locking app, the message names that app.
            // When the app has no subject name, only its owner is named. Otherwise both the app
            // and its owner are named.
            if (ownerUsername == AppContext.CurrentUserUsername)
            {
                return I18N.Format(I18N.DdDeviceLockedByMyApp, subjectName);
            }
            else if (string.IsNullOrEmpty(subjectName))
            {
                return I18N.Format(I18N.DdDeviceLockedByUnknownApp, ownerFullName);
            }
            else
            {
                return I18N.Format(I18N.DdDeviceLockedBySharedApp, subjectName, ownerFullName);
            }
        }

        protected override void PopulateContent(bool canLock)
        {
            // When canLock holds, the user may stop the other app and run, run both together, or
            // cancel. Otherwise only an OK button closes the dialog, and the other labels are
            // emptied.
            if (canLock)
            {
                Title = I18N.Format(I18N.DdLockedTitle, deviceName);
                Message = I18N.Format(I18N.DdLockedByMeMessage, deviceName);
                PrimaryActionLabel = I18N.String(I18N.DdLockedStopLabel);
                SecondaryActionLabel = I18N.String(I18N.DdLockedUseTogetherLabel);
                TertiaryActionLabel = I18N.String(I18N.DdLockedCancelLabel);
                PrimaryAction = StopAndRun;
                SecondaryAction = RunTogether;
            }
            else
            {
                Title = I18N.Format(I18N.DdLockedTitle, deviceName);
                Message = I18N.Format(I18N.DdLockedByOtherMessage, deviceName);
                PrimaryActionLabel = I18N.String(I18N.DdLockedOkLabel);
                PrimaryAction = () => 
                {
                    TertiaryAction?.Invoke();
                    return Task.FromResult(new AsyncResult(true));
                };
                SecondaryActionLabel = string.Empty;
                TertiaryActionLabel = string.Empty;
            }
        }
    }
}

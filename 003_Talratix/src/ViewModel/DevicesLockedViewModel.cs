/*
 * Builds the content of a dialog shown when running something fails because devices are locked.
 * GetLockedAppList accepts only a "DeviceLocked" error and wraps the data.error JSON from it. Init
 * walks the listed devices and each device's subjects to produce one readable line per locking
 * app. It then fills the title, message and action labels depending on whether the lock can be
 * changed. The caller supplies the stop-and-run and run-together callbacks, which become the
 * primary and secondary actions only when the lock is changeable.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel
{
    internal class DevicesLockedViewModel : ConnectedViewModel
    {
        private JObject content;
        public List<string> Items { get; } = new List<string>();
        public string Title { get; protected set; }
        public string Message { get; protected set; }
        public string PrimaryActionLabel { get; protected set; } = string.Empty;
        public string SecondaryActionLabel { get; protected set; } = string.Empty;
        public string TertiaryActionLabel { get; protected set; } = string.Empty;

        public const string LOCK_STATUS = "exclusive";
        public const string NO_LOCK_STATUS = "shared";

        public System.Func<Task<AsyncResult>> PrimaryAction { get; protected set; }
        public System.Func<Task<AsyncResult>> SecondaryAction { get; protected set; }
        public System.Action TertiaryAction { get; protected set; }
        protected System.Func<Task<AsyncResult>> StopAndRun { get; }
        protected System.Func<Task<AsyncResult>> RunTogether { get; }

        public DevicesLockedViewModel(
            Newtonsoft.Json.Linq.JObject errorContent,
            System.Func<Task<AsyncResult>> stopAndRun,
            System.Func<Task<AsyncResult>> runTogether)
        {
            content = errorContent;
            StopAndRun = stopAndRun;
            RunTogether = runTogether;
        }

        /// <summary>
        /// Returns null for any other error name, so a null result means the error was not a device
        /// lock.
        /// </summary>
        internal static DevicesLockedViewModel GetLockedAppList(
            AsyncMessageHandlerErrorException lockException,
            System.Func<Task<AsyncResult>> stopAndRun,
            System.Func<Task<AsyncResult>> runTogether)
        {
            var content = GetLockErrorContent(lockException);
            if (content != null)
                return new DevicesLockedViewModel(content, stopAndRun, runTogether);

            return null;
        }

        protected static JObject GetLockErrorContent(AsyncMessageHandlerErrorException lockException)
        {
            if (lockException.ErrorName == "DeviceLocked")
            {
                // Expects an object at data.error in the exception's JSON; the explicit cast makes
                // any other shape throw.
                return (Newtonsoft.Json.Linq.JObject)lockException.Json["data"]["error"];
            }
            return null;
        }

        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            AppContext.DataModel.GetHomeAppList();

            var devices = (Newtonsoft.Json.Linq.JArray)content["devices"];
            // lockChangeable must be present, since a missing value makes the bool cast throw.
            var canLock = (bool)content["lockChangeable"];

            // Example: two devices, one with one subject and one with two, give three entries in
            // Items, grouped device by device.
            foreach (var dev in devices)
            {
                var d = (JObject)dev;
                var deviceName = (string)d["name"];
                var subjects = (Newtonsoft.Json.Linq.JArray)d["subjects"];
                foreach (var subject in subjects)
                {
                    var s = (JObject)subject;
                    var userPublic = (JObject)s["userPublic"];
                    var username= (string)userPublic["username"];
                    var fullName = (string)userPublic["fullName"];
                    var appName = (string)s["name"];

                    // Each subject must carry a userPublic object, or reading username from it
                    // fails.
                    Items.Add(GetLockString(username, fullName, appName, deviceName));
                }
            }

            PopulateContent(canLock);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Apps of the current user get the "my app" wording. For other users, a missing app name
        /// selects the unknown-app wording with the owner's full name; otherwise the app name and
        /// owner are both named.
        /// </summary>
        protected virtual string GetLockString(string ownerUsername, string ownerFullName, string subjectName, string deviceName)
        {
            if (ownerUsername == AppContext.CurrentUserUsername)
            {
                return I18N.Format(I18N.LddDeviceLockedByMyApp, deviceName, subjectName);
            }

            if(string.IsNullOrEmpty(subjectName))
            {
                return I18N.Format(I18N.LddDeviceLockedByUnknownApp, deviceName, ownerFullName);
            }

            return I18N.Format(I18N.LddDeviceLockedBySharedApp, deviceName, subjectName, ownerFullName);
        }

        /// <summary>
        /// Virtual, like GetLockString, so a subclass can change the dialog's wording and actions.
        /// </summary>
        protected virtual void PopulateContent(bool canLock)
        {
            if (canLock)
            {
                Title = I18N.String(I18N.LddLockedTitle);
                Message = I18N.String(I18N.LddLockedByMyAppMessage);
                PrimaryActionLabel = I18N.String(I18N.LddStopAndRunLabel);
                SecondaryActionLabel = I18N.String(I18N.LddRunTogetherLabel);
                TertiaryActionLabel = I18N.String(I18N.LddCancelLabel);
                PrimaryAction = StopAndRun;
                SecondaryAction = RunTogether;
            }
            else
            {
                // In this branch neither action is assigned, so PrimaryAction stays null and the
                // secondary and tertiary labels stay empty.
                Title = I18N.String(I18N.LddLockedTitle);
                Message = I18N.String(I18N.LddLockedByOtherAppMessage);
                PrimaryActionLabel = I18N.String(I18N.LddOkLabel);
            }
        }
    }
}

/*
 * Drives the screen shown after a device or app is published, choosing the header, description,
 * logo, thanks text and sharing options by type and by whether it is a first, update or regular
 * publication. Device mode requires an action item, from which it reads the published name, the
 * release status and whether production apps exist. Init loads the user's profile for the
 * congratulations text and, for updates, re-fetches the published detail with force.
 * GetShowroomItemAsync builds the matching showroom detail view model so the user can open what
 * was just published.
 */
using Talratix.Model;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace Talratix.ViewModel
{
    class StudioPublishSuccessViewModel : ConnectedViewModel
    {
        public enum PublishType { Device, DApp };
        public string CongratulationsText { get; private set; }
        public string ThanksText { get; private set; }
        public string PublishName {
            get {
                return publishName;
            }
            set {
                publishName = value;
                OnPropertyChanged ("PublishName");
                // EarlyAccessDescription embeds PublishName, so it is raised too.
                OnPropertyChanged ("EarlyAccessDescription");
            }
        }
        public string PublishSuccessText { get
            {
                // First publication takes precedence over update, and update over regular, so both
                // flags true still shows the first-publication header.
                if (IsFirstPublication) {
                    return FirstPublishHeader;
                } else if (IsUpdatePublication) {
                    return PublishUpdateHeader;
                } else {
                    return PublishRegularHeader;
                }
            }
        }
        public string PublishSuccessDesc { get {
                if (IsFirstPublication) {
                    return FirstPublishDesc;
                } else if (IsUpdatePublication) {
                    return PublishUpdateDesc;
                } else {
                    // A regular publication has no description, so views get null.
                    return null;
                }
             } }
        public string LogoUri { get; private set; }
        public string SendToUri { get; private set; }
        public string EarlyAccessDescription
        {
            get
            {
                // HasProductionDApps is only read from the action item in device mode; for apps it
                // stays false and the no-apps wording is used.
                if (HasProductionDApps) {
                    return I18N.Format(I18N.CmnPublishSuccessEarlyAccessLongDescription, PublishName);
                } else {
                    return I18N.Format(I18N.CmnPublishSuccessEarlyAccessLongDescriptionNoDApps, PublishName);
                }
            }
        }

        string FirstPublishHeader {
            get {
                if (IsTypeDevice) {
                    return I18N.String(I18N.PublishFirstDeviceHeader);
                } else {
                    return I18N.String(I18N.PublishFirstAppHeader);
                }
            }
        }
        string FirstPublishDesc {
            get {
                if (IsTypeDevice) {
                    return I18N.String(I18N.PublishFirstDeviceDesc);
                } else {
                    return I18N.String(I18N.PublishFirstAppDesc);
                }
            }
        }

        string PublishUpdateHeader {
            get {
                if (IsTypeDevice) {
                    return I18N.String(I18N.PublishDeviceUpdateHeader);
                } else {
                    return I18N.String(I18N.PublishAppUpdateHeader);
                }
            }
        }
        string PublishRegularHeader {
            get {
                if (IsTypeDevice) {
                    return I18N.String(I18N.CmnPublishSuccessDevicePublished);
                } else {
                    return I18N.String(I18N.CmnPublishSuccessAppPublished);
                }
            }
        }

        string PublishUpdateDesc {
            get {
                if (IsTypeDevice) {
                    return I18N.String(I18N.PublishDeviceUpdateDesc);
                } else {
                    return I18N.String(I18N.PublishAppUpdateDesc);
                }
            }
        }
        public string PublishShareContent {
            get {
                if (IsTypeDevice) {
                    return I18N.String(I18N.PublishShareDeviceContent);
                } else {
                    return I18N.String(I18N.PublishShareAppContent);
                }
            }
        }
        bool HasProductionDApps { get; }
        public bool ShowShareAction { get; }

        bool IsUpdatePublication { get; }
        public bool IsTypeDevice { get
            {
                return Type == PublishType.Device;
            }
        }
        public bool IsTypeApp
        {
            get
            {
                return Type == PublishType.DApp;
            }
        }
        public bool IsFirstPublication { get; private set; }
        private string ReleaseStatus { get; }
        readonly PublishType Type;
        readonly MyProfileViewModel profileVM;
        private string publishName;
        private string DEVICE_LOGO_URI = "ms-appx:///Assets/maker-logo.png";
        private string APP_LOGO_URI = "ms-appx:///Assets/creator-logo.png";
        public StudioPublishSuccessViewModel(PublishType type, string name, bool isUpdate, bool isFirstPublish, string shareLink, ActionItem actionItem = null) : base()
        {
            Type = type;
            PublishName = name;
            IsUpdatePublication = isUpdate;
            IsFirstPublication = isFirstPublish;
            
            if (IsTypeDevice) {
                if (actionItem == null) {
                    // Needed to get the product and release details
                    throw new ArgumentNullException ("actionItem", "actionItem is required for SoftDevice publish success mode");
                }
                ThanksText = I18N.String(I18N.CmnPublishSuccessMakerThanksText);
                // Replaces the name argument, so in device mode the published name always comes
                // from the action item's targetName.
                PublishName = (string)actionItem.Params ["targetName"];
                var target = (JObject)actionItem.Params ["target"];
                ReleaseStatus = (string)target ["releaseStatus"];

                SendToUri = shareLink;
                HasProductionDApps = actionItem.Params.BoolOrDefault ("hasProductionDApps", false);
                // In device mode sharing is offered only when production apps exist; app mode
                // always offers it.
                ShowShareAction = HasProductionDApps;
            } else if (IsTypeApp) {
                ThanksText = I18N.String(I18N.CmnPublishSuccessCreatorThanksText);
                ShowShareAction = true;
                SendToUri = shareLink;
            } else {
                // An unrecognized type only raises a debug alert; the logo check below then falls
                // through to the app logo.
                DebugAlert.Fail ("Unknown publication type");
            }

            if (Type == PublishType.Device)
            {
                LogoUri = DEVICE_LOGO_URI;
            }
            else
            {
                LogoUri = APP_LOGO_URI;
            }
            // Created here but initialized in InitInternalAsync.
            this.profileVM = new MyProfileViewModel(DefaultErrorHandler);
            OnAllPropertiesChanged();
        }

        protected async override Task<bool> InitInternalAsync (CancellationToken cancellationToken)
        {
            // A failed profile load leaves CongratulationsText null but does not skip the detail
            // fetch; the method returns the profile result unless a detail fetch fails, which
            // returns false.
            bool success = await profileVM.InitAsync (cancellationToken);
            if (success) {
                string username = profileVM.Name;
                CongratulationsText = I18N.Format(I18N.CmnPublishSuccessCongratsText, username);
            }

            if (IsUpdatePublication)
            {
                if (IsTypeDevice)
                {
                    // Only success is checked here; the fetched detail itself is not kept by this
                    // view model.
                    var result = await DataBroker.GetDeviceDetailAsync(DefaultErrorHandler, PublishName, 0, "production", null, cancellationToken, true);
                    if (!result.Succeeded) return false;
                }
                else
                {
                    var result = await DataBroker.GetAppDetailAsync(DefaultErrorHandler, PublishName, 0, null, cancellationToken, true);
                    if (!result.Succeeded) return false;
                }
            }
            OnAllPropertiesChanged();
            return success;
        }
        public async Task<ShowroomItemDetailViewModel> GetShowroomItemAsync(CancellationToken ctoken)
        {
            if (IsTypeDevice)
            {
                var item = new ShowroomDeviceDetailViewModel(PublishName, ReleaseStatus);
                // The detail view model must initialize first; its failure returns null before the
                // second fetch.
                if (!await item.InitAsync(ctoken))
                {
                    return null;
                }
                var result = await DataBroker.GetDeviceDetailAsync(DefaultErrorHandler, PublishName, 6, "experimental", null, ctoken, true);
                // The item is returned only when both its init and this extra experimental fetch
                // succeed.
                return result.Succeeded ? item : null;
            }
            else
            {
                var item = new ShowroomAppDetailViewModel(PublishName);
                if (!await item.InitAsync(ctoken))
                {
                    return null;
                }
                var result = await DataBroker.GetAppDetailAsync(DefaultErrorHandler, PublishName, 6, null, ctoken, true);
                return result.Succeeded ? item : null;
            }
        }
    }
}

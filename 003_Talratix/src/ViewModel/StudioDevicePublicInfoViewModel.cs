using Talratix.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// This VM is part of the publish DevicePlugin (DDE) feature.
    ///
    /// It handles the published info of a soft device: validating it, saving it and checking the name before
    /// publishing.
    /// </summary>
    class StudioDevicePublicInfoViewModel : StudioPublicInfoViewModel, DataModel.IDataCollectionChangedHandler<StudioSoftDevice>
    {
        /// <summary>
        /// Both parts are composed into Name, so a change to either one changes the name checked
        /// against the cloud and the name used for a rename on save.
        /// </summary>
        public BaseStringVM Manufacturer { get; } = new NormalizedStringVM();
        public BaseStringVM Model { get; } = new NormalizedStringVM();

        private bool showShowroomLink = false;
        public bool ShowShowroomLink
        {
            get
            {
                return showShowroomLink;
            }
            set
            {
                showShowroomLink = value;
                OnPropertyChanged("ShowShowroomLink");
            }
        }

        private string driverAppId = null;
        public string DriverAppId
        {
            get
            {
                return driverAppId;
            }
            set
            {
                driverAppId = value;
                OnPropertyChanged("DriverAppId");
            }
        }

        private string driverAppIdError = null;
        public string DriverAppIdError
        {
            get
            {
                return driverAppIdError;
            }
            set
            {
                driverAppIdError = value;
                OnPropertyChanged("DriverAppIdError");
            }
        }

        private string driverAppIdValidText = null;
        public string DriverAppIdValidText
        {
            get
            {
                return driverAppIdValidText;
            }
            set
            {
                driverAppIdValidText = value;
                OnPropertyChanged("DriverAppIdValidText");
            }
        }

        private bool driverAppIdValid = true;
        public bool DriverAppIdValid
        {
            get
            {
                return driverAppIdValid;
            }
            set
            {
                driverAppIdValid = value;
                OnPropertyChanged("DriverAppIdValid");
            }
        }

        /// <summary>
        /// Exposed as an Action so the view can call it on each edit, with the same call shape as
        /// the other field validators.
        /// </summary>
        public Action<string> ValidateDriverAppId => DoValidateDriverAppId;

        public string ProtocolId { get; } /* E.g., zwave */
        /// <summary>
        /// Looked up on every read, so an unknown ProtocolId fails here and in every other place
        /// that calls ProtocolConfig.For.
        /// </summary>
        public string Protocol => ProtocolConfig.For(ProtocolId).DisplayName; /* E.g., Z-Wave or Z-Wave & Z-Wave Plus (this is the localized value) */

        // Derived from our state (used for id in Cloud calls after the device has been published)
        // should never change for the duration of this screen.
        public string OriginalName { get => NameHolder.Name; private set => NameHolder.Name = value; }

        // Usually the data here is in sync with "OriginalName" (both are the same). On the first pass
        // `OriginalName` is used, and then if the user changes the manufacturer or model, then
        // `Name` gets updated with the newly composed name.
        public string Name => SoftDevice.ComposeName(Manufacturer.Value, Model.Value);

        public string DisplayTitle => I18N.Format(I18N.DcrpbPublishTitle, Name);

        private string nameError;
        public string NameError
        {
            get
            {
                return nameError;
            }
            set
            {
                nameError = value;
                OnPropertyChanged("NameError");
            }
        }

        private string nameValidText;
        public string NameValidText
        {
            get
            {
                return nameValidText;
            }
            set
            {
                nameValidText = value;
                OnPropertyChanged("NameValidText");
            }
        }

        private bool nameValid = false;
        public bool NameValid
        {
            get
            {
                return nameValid;
            }
            set
            {
                nameValid = value;
                OnPropertyChanged("NameValid");
            }
        }

        public Action<String> ValidateName => DoValidateName;

        private string modelNumber;
        public string ModelNumber
        {
            get
            {
                return modelNumber;
            }
            set
            {
                modelNumber = value;
                OnPropertyChanged("ModelNumber");
            }
        }

        private string connectionInstructions = null;
        /// <summary>
        /// Counted after Trim, so leading and trailing whitespace never counts toward the 2000
        /// characters.
        /// </summary>
        private const int CONNECT_INST_LIMIT = 2000;

        public string ConnectionInstructions
        {
            get
            {
                return connectionInstructions;
            }
            set
            {
                connectionInstructions = value;
                OnPropertyChanged("ConnectionInstructions");
            }
        }

        private string connectionInstructionsError = null;
        public string ConnectionInstructionsError
        {
            get
            {
                return connectionInstructionsError;
            }
            set
            {
                connectionInstructionsError = value;
                OnPropertyChanged("ConnectionInstructionsError");
            }
        }

        private string connectionInstructionsValidText = null;
        public string ConnectionInstructionsValidText
        {
            get
            {
                return connectionInstructionsValidText;
            }
            set
            {
                connectionInstructionsValidText = value;
                OnPropertyChanged("ConnectionInstructionsValidText");
            }
        }

        private bool connectionInstructionsValid = true;
        public bool ConnectionInstructionsValid
        {
            get
            {
                return connectionInstructionsValid;
            }
            set
            {
                connectionInstructionsValid = value;
                OnPropertyChanged("ConnectionInstructionsValid");
            }
        }

        public Action<string> ValidateConnectionInstructions => DoValidateConnectionInstructions;

        private string disconnectionInstructions = null;
        private const int DISCONNECT_INST_LIMIT = 2000;

        public string DisconnectionInstructions
        {
            get
            {
                return disconnectionInstructions;
            }
            set
            {
                disconnectionInstructions = value;
                OnPropertyChanged("DisconnectionInstructions");
            }
        }

        private string disconnectionInstructionsError = null;
        public string DisconnectionInstructionsError
        {
            get
            {
                return disconnectionInstructionsError;
            }
            set
            {
                disconnectionInstructionsError = value;
                OnPropertyChanged("DisconnectionInstructionsError");
            }
        }

        private string disconnectionInstructionsValidText = null;
        public string DisconnectionInstructionsValidText
        {
            get
            {
                return disconnectionInstructionsValidText;
            }
            set
            {
                disconnectionInstructionsValidText = value;
                OnPropertyChanged("DisconnectionInstructionsValidText");
            }
        }

        private bool disconnectionInstructionsValid = true;
        public bool DisconnectionInstructionsValid
        {
            get
            {
                return disconnectionInstructionsValid;
            }
            set
            {
                disconnectionInstructionsValid = value;
                OnPropertyChanged("DisconnectionInstructionsValid");
            }
        }

        public Action<string> ValidateDisconnectionInstructions => DoValidateDisconnectionInstructions;

        private string iconurl = null;
        /// <summary>
        /// The source value for the device icon
        /// </summary>
        public string IconUrl
        {
            get
            {
                return iconurl;
            }
            set
            {
                iconurl = value;
                OnPropertyChanged("IconUrl");
            }
        }

        /// <summary>
        /// True if the device icon is ready to be displayed and published
        /// </summary>
        public bool IconUrlValid => !String.IsNullOrEmpty(IconUrl);
        
        /// <summary>
        /// The URL of the uploaded device icon source. Set when the icon is saved
        /// </summary>
        public string IconSourceUrl { get; set; }

        /// <summary>
        /// Copied into the saved model unchanged; nothing here checks its range.
        /// </summary>
        private double iconScale;

        /// <summary>
        /// The scale to apply to the icon (for multiple screen sizes)
        /// </summary>
        public double IconScale
        {
            get
            {
                return iconScale;
            }

            set
            {
                iconScale = value;
                OnPropertyChanged("IconScale");
            }
        }

        /// <summary>
        /// The icon stream waiting to be uploaded
        /// </summary>
        private System.IO.Stream iconSource;
        public System.IO.Stream IconSource
        {
            get
            {
                return iconSource;
            }

            set
            {
                iconSource = value;
                OnPropertyChanged("IconSource");
            }
        }

        private bool breaksCompatibility;

        /// <summary>
        /// When true, indicates this PDP version is not backwards compatible with previous versions
        /// </summary>
        public bool BreaksCompatibility
        {
            get
            {
                return breaksCompatibility;
            }

            set
            {
                breaksCompatibility = value;
                OnPropertyChanged("BreaksCompatibility");
            }
        }

        /// <summary>
        /// Set once from the constructor args and only changed by a subclass; it decides whether
        /// the change log is validated and saved.
        /// </summary>
        public override bool HasPublicVersion // Phase II only
        {
            get;
            protected set;
        }

        /// <summary>
        /// This is the way to read/save the publish info.
        /// </summary>
        public Talratix.Model.StudioSoftDevicePublicInfo PublicInfo { get; private set; }

        /// <summary>
        /// The "Name" this device had when it was created (or it was loaded from the Cloud)
        /// </summary>
        public StudioNameHolder NameHolder { get; }

        private ObservableCollection<DdeHostnameHolder> hostnames = new ObservableCollection<DdeHostnameHolder>();
        public ObservableCollection<DdeHostnameHolder> Hostnames { get => hostnames; private set { hostnames = value; OnPropertyChanged("Hostnames"); } }

        private bool showHostnames = false;

        public bool ShowHostnames
        {
            get => showHostnames;
            private set
            {
                showHostnames = value;
                OnPropertyChanged("ShowHostnames");
            }
        }

        public override ObservableCollection<Attachment> SelectedTextFiles { get; } = new ObservableCollection<Attachment>();

        private string LatestPublicVersion { get; }

        /// <summary>
        /// Serializes the collection event handlers, which are async void and can otherwise overlap
        /// while a reload is running.
        /// </summary>
        private AsyncLock eventLock = new AsyncLock();
        /// <summary>
        /// Starts as an empty delegate so subscribers can be added with += without a null check.
        /// </summary>
        public Action<StudioRemovalReason> Removed = delegate { };

        public StudioDevicePublicInfoViewModel(StudioDevicePublicInfoArgs args)
        {
            NameHolder = args.NameHolder;
            PublicInfo = args.PublicInfo;
            ProtocolId = args.ProtocolId;
            LatestPublicVersion = args.LatestPublicVersion;
            HasPublicVersion = args.HasPublicVersion;

            // If device is in circulation, the backend doesn't allow the user to change the Name.
            if (!args.CanEditName)
            {
                NameEditBlockedReason = I18N.String(I18N.DcrpCannotEditPublishedName);
            }

            PublicInfoHash = args.PublicInfoHash;

            // A null list keeps whatever UsedVersionNumbers already holds, because ValidateVersion
            // calls Contains on it without a null check.
            if (args.UsedVersionNumbers != null)
            {
                UsedVersionNumbers = args.UsedVersionNumbers;
            }

            // Runs last because PopulateFrom reads ProtocolId and LatestPublicVersion, which are
            // set above.
            PopulateFrom(args.PublicInfo);
        }

        /// <summary>
        /// Called after constructor. To load the object.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // Subscribes this instance to soft device list changes; the stop method must remove it
            // again so the data model does not keep calling a closed screen.
            AppContext.DataModel.StartListenStudioSoftDeviceList(this);
            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            AppContext.DataModel.StopListenStudioSoftDeviceList(this);
            return Task.FromResult(true);
        }

        private async Task<bool> SaveIconAsync(CancellationToken ctoken)
        {
            var result = true;
            // With no pending stream, this returns true and leaves the current IconSourceUrl
            // unchanged.
            if (IconSource != null)
            {
                // The plugin package was authored using files from Plugin Script or
                // the PM. We don't know exactly which screen size they intended, and
                // we haven't enforced a png image. Until we collect and enforce,
                // the best we can do to please as many people as possible is upload
                // the original icon.png. The cloud will detect the size of the icon
                // and use that to configure the PDP with different scales for bigger
                // screens.
                var icon = await DataBroker.UploadImageAsync(IconSource, DefaultErrorHandler, ctoken);
                result = icon.Succeeded;

                // The stream is disposed only after a successful upload, so a failed save can be
                // retried with the same stream.
                if (result)
                {
                    IconSourceUrl = icon.Data.Url;
                    IconSource.Dispose();
                    IconSource = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Stops at the first failure, so ErrorSummary only ever holds one message, and the order
        /// of checks decides which one the user sees.
        /// </summary>
        public async Task<bool> ValidatePublicInfoAsync(CancellationToken ctoken)
        {
            // Reset - we'll build this up as items fail validation
            ErrorSummary = null;

            // Ensure the version hasn't been used already
            ValidateVersion(VersionNumber);
            if (!VersionNumberValid)
            {
                ErrorSummary = I18N.String(I18N.DcrVersionInvalid);
                return false;
            }

            // ensure changelog has content for phase II publish
            if (HasPublicVersion)
            {
                ValidateChangeLog(ChangeLog);
                if (ChangeLogValid == false)
                {
                    ErrorSummary = I18N.String(I18N.DcrWhatsNewInvalid);
                    return false;
                }
            }

            // ensure name has content
            ValidateName(Name);
            // Manufacturer and Model flags are checked first because DoValidateName sets them in
            // the same pass, and their messages are more specific than NameError.
            if (!Manufacturer.IsValid)
            {
                ErrorSummary = Manufacturer.ErrorText;
                return false;
            }
            if (!Model.IsValid)
            {
                ErrorSummary = Model.ErrorText;
                return false;
            }
            if (!NameValid)
            {
                ErrorSummary = NameError;
                return false;
            }

            // This makes a network call, so the local checks above run first and avoid a round
            // trip when the input is already invalid locally.
            var checkResult = await CheckStudioDeviceNameAsync(false, ctoken);
            if (!checkResult.Success)
            {
                return false;
            }

            // Item1 is whether the name is acceptable; CheckStudioDeviceNameAsync has already set
            // NameError to the cloud's message.
            if (!checkResult.Data.Item1)
            {
                ErrorSummary = I18N.Format(I18N.AcrNameInvalid, NameError);
                return false;
            }

            // ensure short description has content
            ValidateShortDescription(ShortDescription);
            if (ShortDescriptionValid == false)
            {
                ErrorSummary = I18N.Format(I18N.DcrShortDescInvalid, ShortDescriptionError);
                return false;
            }

            // ensure desc has either an image or text
            ValidateDesc(Desc);
            if (DescValid == false)
            {
                ErrorSummary = I18N.String(I18N.DcrDescInvalid);
                return false;
            }

            // ensure keywords are valid
            ValidateKeywords(Keywords);
            if (KeywordsValid == false)
            {
                ErrorSummary = I18N.String(I18N.DcrKeywordsInvalid);
                return false;
            }

            if (string.IsNullOrWhiteSpace(CoverImageUrl))
            {
                ErrorSummary = I18N.String(I18N.DcrCoverImageRequired);
                return false;
            }

            var protocol = ProtocolConfig.For(ProtocolId);
            // The driver app id is only required for protocols whose showroom config shows the
            // link; elsewhere PopulateFrom sets it to an empty string.
            if (protocol.Showroom.ShowShowroomLink)
            {
                ValidateDriverAppId(DriverAppId);
                if (DriverAppIdValid == false)
                {
                    ErrorSummary = protocol.Showroom.ShowroomLinkInvalidSummary;
                    return false;
                }
            }

            // ensure connect instructions are valid
            ValidateConnectionInstructions(ConnectionInstructions);
            if (ConnectionInstructionsValid == false)
            {
                ErrorSummary = I18N.String(I18N.DcrConnectionInstrInvalid);
                return false;
            }

            // ensure disconnect instructions are valid
            ValidateDisconnectionInstructions(DisconnectionInstructions);
            if (DisconnectionInstructionsValid == false)
            {
                ErrorSummary = I18N.String(I18N.DcrDisconnectionInstrInvalid);
                return false;
            }

            return true;
        }

        public void AddHostname()
        {
            Hostnames.Add(new DdeHostnameHolder(null));
        }

        public void DeleteHostname(DdeHostnameHolder holder)
        {
            if (holder != null)
            {
                Hostnames.Remove(holder);
            }
        }

        public void DeleteAttachment(Attachment attachment)
        {
            SelectedTextFiles.Remove(attachment);
        }

        /// <summary>
        /// forceRename skips the name check done before saving. When forPublish is false, this
        /// returns right after a successful save without checking the name for publish.
        /// </summary>
        public async Task<PublicInfoSaveResult> SaveAsync(bool forceRename, bool forPublish, CancellationToken ctoken)
        {
            // check name
            if (!forceRename && OriginalName != Name)
            {
                var nameChange = await CheckStudioDeviceNameAsync(false, ctoken);
                if (!nameChange.Success)
                {
                    return new PublicInfoSaveResult { CloudError = true };
                }
                if (!nameChange.Data.Item1)
                {
                    return new PublicInfoSaveResult
                    {
                        NameInvalid = !nameChange.Data.Item1,
                        CanForceChangeName = nameChange.Data.Item2
                    };
                }
            }
            else
            {
                ClearNameErrors();
            }

            // save plugin data
            if (!await SaveInternalAsync(ctoken))
            {
                return new PublicInfoSaveResult { CloudError = true };
            }

            // A plain save ends here; only a publish needs the second name check below.
            if (!forPublish)
            {
                return new PublicInfoSaveResult();
            }

            // if everything succeeded, check name again because publish may be different than save
            var nameAgain = await CheckStudioDeviceNameAsync(true, ctoken);
            if (!nameAgain.Success)
            {
                return new PublicInfoSaveResult { CloudError = true };
            }
            return new PublicInfoSaveResult
            {
                NameInvalid = !nameAgain.Data.Item1,
                CanForceChangeName = nameAgain.Data.Item2
            };
        }

        private StudioSoftDevicePublicInfo ToModel()
        {
            // need to convert to normal semver string
            var info = new StudioSoftDevicePublicInfo
            {
                Version = String.Format("{0}.{1}.{2}", 
                    VersionNumber.Major, VersionNumber.Minor, VersionNumber.Patch),
                ImageURIs = GetImages()
            };

            info.Manufacturer = Manufacturer.Value;
            info.Model = Model.Value;
            info.IconURI = IconUrl;
            info.IconSourceURI = IconSourceUrl;
            info.IconScale = IconScale;
            info.CoverImageURI = CoverImageUrl;

            if (ProtocolConfig.For(ProtocolId).Showroom.ShowShowroomLink)
            {
                // PopulateFrom sets it from info.DriverAppId when the link is shown, which may be
                // null.
                info.DriverAppId = DriverAppId?.Trim();
            }

            info.Description = Desc.Trim();
            info.Summary = ShortDescription;
            info.Category = SelectedCategory;
            // Splits the comma list and drops blank entries, e.g. "a, ,b," becomes ["a","b"].
            var separate = Keywords.Split(',');
            List<string> images = new List<string>();
            foreach(var key in separate)
            {
                if(!String.IsNullOrWhiteSpace(key))
                {
                    images.Add(key.Trim());
                }
            }

            info.Keywords = images;

            List<string> hostnames = new List<string>();

            // Rows added with AddHostname start with a null hostname and are dropped here until
            // filled in.
            foreach(var ho in Hostnames)
            {
                if(!String.IsNullOrWhiteSpace(ho.Hostname))
                {
                    hostnames.Add(ho.Hostname);
                }
            }

            info.HostNames = hostnames;
            info.Attachments = SelectedTextFiles.ToList();

            if (HasPublicVersion) // Phase II
            {
                info.WhatsNew = ChangeLog.Trim();
                info.Version = string.Format("{0}.{1}.{2}",
                    VersionNumber.Major, VersionNumber.Minor, VersionNumber.Patch);
            }

            info.ConnectionInstructions = ConnectionInstructions?.Trim() ;
            info.DisconnectionInstructions = DisconnectionInstructions?.Trim();
            info.BreaksCompat = BreaksCompatibility;
            info.ModelNumber = ModelNumber;

            // don't copy name
            return info;
        }

        public override string ToString()
        {
            return ToModel().ToString();
        }

        // Precodition: Input has been validated.
        private async Task<bool> SaveInternalAsync(CancellationToken ctoken)
        {
            try
            {
                Saving = true;
                // save icon stream if needed
                if (!await SaveIconAsync(ctoken))
                {
                    return false;
                }

                var info = ToModel();

                // Saved under OriginalName because the cloud still knows the device by that id
                // until the rename below succeeds.
                var result = await DataBroker.SaveSoftDevicePublicInfoAsync(OriginalName, info, DefaultErrorHandler, ctoken);
                if (!result.Succeeded)
                {
                    return false;
                }

                //This is necessary for getting full name on push notifications and saving changes.
                string newName = Name.Trim();
                string manufacturer = Manufacturer.Value.Trim();
                string model = Model.Value.Trim();

                // After a rename the hash is not updated here; the list replace event that follows
                // changes OriginalName and forces a reload.
                if (OriginalName != newName)
                {
                    var successRename = (await DataBroker.RenameSoftDeviceAsync(OriginalName, newName, manufacturer, model, DefaultErrorHandler, ctoken)).Succeeded;

                    if (!successRename)
                    {
                        return false;
                    }
                }
                else
                {
                    // Judging by the call, the last argument tells UpdateHash that a local save is
                    // in progress, so the new hash is not treated as someone else's change.
                    var changed = StudioUtil.UpdateHash(PublicInfoHash, result.Data.PublicInfoHashCode, false, true);
                    PublicInfoHash = changed.Item2;

                    if (changed.Item1)
                    {
                        await PopulateFromDetailsAsync(ctoken);
                    }
                }

                // Resets the baseline used to detect unsaved changes to what was just saved.
                OriginalInfo = info.ToString();

                return true;
            }
            finally 
            {
                Saving = false;
            }
        }

        public async Task<ShowroomDeviceDetailViewModel> GetCatalogItemAsync(string releaseStatus, CancellationToken ctoken)
        {
            var item = new ShowroomDeviceDetailViewModel(Name,
                                                        releaseStatus,
                                                        null);

            return await item.InitAsync(ctoken) ? item : null;
        }


        private void DoValidateDriverAppId(string value)
        {
            // A null, empty or whitespace-only value is rejected, since ToModel trims it on save.
            if (value != null)
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    DriverAppIdValid = false;
                    DriverAppIdError = I18N.String(I18N.DcrAndroidPackageNameRequired);
                }
                else
                {
                    DriverAppIdValid = true;
                }
            }
            else
            {
                DriverAppIdValid = false;
                DriverAppIdError = I18N.String(I18N.DcrAndroidPackageNameRequired);
            }
        }

        private void ValidateVersion(SemVersion value)
        {
            // This shouldn't be possible
            if (value == null)
            {
                DebugAlert.Fail("version should never be null");
            }

            // A version already used by an earlier release is invalid; a null value throws here
            // after the debug alert.
            VersionNumberValid = !UsedVersionNumbers.Contains(value);

            return;
        }

        // Little chance for pattern matching of names as in mobile device editing, 
        // but keep the boilerplate of similar things calling validate with an Action,
        // and knowing the internal names
        private void DoValidateName(String value)
        {
            // force names to conform to cloud expectation: aa~bb
            var validateResult = Validation.ValidateSoftDeviceName(Manufacturer.Value, Model.Value, OriginalName, true);
            NameValid = validateResult.IsNameValid;
            NameError = validateResult.NameError;
            Manufacturer.IsValid = validateResult.IsManufacturerValid;
            Manufacturer.ErrorText = validateResult.ManufacturerError;
            Model.IsValid = validateResult.IsModelValid;
            Model.ErrorText = validateResult.ModelError;
            // The case where the name is valid
            if (NameValid)
            {
                int used = Name.Length;
                NameValidText = I18N.Format(
                    I18N.DcrDeviceNameValid, used, Validation.MAX_DEVICE_NAME_LENGTH);
            }
        }

        private void DoValidateConnectionInstructions(String value)
        {
            // A null value leaves the previous valid state and texts as they were. Example: 2001
            // trimmed characters fails, and 2000 passes.
            if (value != null)
            {
                int used = value.Trim().Length;

                if (used > CONNECT_INST_LIMIT)
                {
                    ConnectionInstructionsError = I18N.Format(I18N.DcrConnectionInstrTooLong, CONNECT_INST_LIMIT);
                    ConnectionInstructionsValid = false;
                    return;
                }

                ConnectionInstructionsValid = true;
                ConnectionInstructionsValidText = I18N.Format(I18N.DcrConnectionInstrValid, used, CONNECT_INST_LIMIT);
            }
        }

        private void DoValidateDisconnectionInstructions(String value)
        {
            if (value != null)
            {
                int used = value.Trim().Length;

                if (used > DISCONNECT_INST_LIMIT)
                {
                    DisconnectionInstructionsError = I18N.Format(I18N.DcrDisconnectionInstrTooLong, DISCONNECT_INST_LIMIT);
                    DisconnectionInstructionsValid = false;
                    return;
                }

                DisconnectionInstructionsValid = true;
                DisconnectionInstructionsValidText = I18N.Format(I18N.DcrDisconnectionInstrValid, used, DISCONNECT_INST_LIMIT);
            }
        }

        private void PopulateFrom(Talratix.Model.StudioSoftDevicePublicInfo info)
        {
            // The version text is normalized to a SemVersion here, and SetVersion below may then
            // adjust it against the latest public version.
            VersionNumber = new SemVersion(info.Version); // force semver string
            Desc = info.Description;
            ShortDescription = info.Summary;
            // Joins the keywords back into the comma-separated form that ToModel splits again,
            // e.g. ["a","b"] becomes "a,b".
            Keywords = info.Keywords.Count > 0 ? info.Keywords.Aggregate((agg,item) => agg + "," + item) : "";

            ShowShowroomLink = ProtocolConfig.For(ProtocolId).Showroom.ShowShowroomLink;
            if (ShowShowroomLink)
            {
                DriverAppId = info.DriverAppId;
            }
            else
            {
                DriverAppId = string.Empty;
            }

            ShowroomConfig sr = ProtocolConfig.For(ProtocolId).Showroom;
            ShowHostnames = sr.HasHostnames;

            Hostnames.Clear();
            foreach(String hostname in info.HostNames)
            {
                Hostnames.Add(new DdeHostnameHolder(hostname));
            }

            // Attachments are cleared first, so each reload from details replaces the list.
            SelectedTextFiles.Clear();
            foreach (var attachment in info.Attachments)
            {
                SelectedTextFiles.Add(attachment);
            }

            Categories.Clear();
            foreach(String cat in info.Categories)
            {
                Categories.Add(cat);
            }

            SelectedCategory = info.Category;
            IconUrl = info.IconURI;
            IconSourceUrl = info.IconSourceURI;
            IconScale = info.IconScale;

            CoverImageUrl = info.CoverImageURI;
            PopulateImages(info.ImageURIs);

            BreaksCompatibility = info.BreaksCompat;

            SetVersion(info.Version, LatestPublicVersion);
            ChangeLog = info.WhatsNew;
            Manufacturer.Value = info.Manufacturer;
            Model.Value = info.Model;
            ModelNumber = info.ModelNumber;
            ConnectionInstructions = info.ConnectionInstructions;
            DisconnectionInstructions = info.DisconnectionInstructions;

            // used to determine if there are pending changes
            OriginalInfo = info.ToString();

            OnAllPropertiesChanged();
        }

        private async Task<bool> PopulateFromDetailsAsync(CancellationToken ctoken)
        {
            var result = await DataBroker.GetStudioSoftDeviceDetailAsync(OriginalName,
                                                                         DefaultErrorHandler,
                                                                         ctoken,
                                                                         false);

            if (result.Succeeded)
            {
                // The shared PublicInfo object is updated in place because other code may hold a
                // reference to it.
                PublicInfo.FromJson(result.Data.PublicInfo.ToJson());

                PopulateFrom(result.Data.PublicInfo);
            }

            return result.Succeeded;
        }
        /// <summary>
        /// Item1 is whether the name is acceptable. Item2 is whether the user may force the change
        /// anyway. A failed call returns a null result with Success false.
        /// </summary>
        public async Task<AsyncResult<Tuple<bool, bool>>> CheckStudioDeviceNameAsync(bool forPublish, CancellationToken ctoken)
        {
            var checkResult = await DataBroker.CheckSoftDeviceNameAsync(OriginalName, Name, forPublish, DefaultErrorHandler, ctoken, false);
            if (!checkResult.Succeeded)
            {
                return new AsyncResult<Tuple<bool, bool>>(null, false);
            }

            // Marks all three name fields invalid together, because the cloud error cannot be
            // traced to one part.
            if (!checkResult.Data.NameOk)
            {
                var name = NameChangeUtil.GetAlertContent(checkResult.Data.GetErrorList(), Name, OriginalName);
                NameError = name.Item2;
                NameValid = false;
                Manufacturer.IsValid = false;
                Model.IsValid = false;

                var canForce = name.Item1;
                return new AsyncResult<Tuple<bool, bool>>(new Tuple<bool, bool>(false, canForce));
            }
            else
            {
                ClearNameErrors();
                return new AsyncResult<Tuple<bool, bool>>(new Tuple<bool, bool>(true, false));
            }
        }

        private void ClearNameErrors()
        {
            NameError = string.Empty;
            NameValid = true;
            Manufacturer.IsValid = true;
            Model.IsValid = true;
        }

        public void ItemAdded(StudioSoftDevice item, int index) { }

        public async void ItemRemoved(StudioSoftDevice item, int index)
        {
            // Only removal of the device being edited closes the screen.
            if (item.Name == OriginalName)
            {
                using (await eventLock.LockAsync())
                {
                    Removed?.Invoke(StudioRemovalReason.Removed);
                }
            }
        }

        public async void ItemReplaced(StudioSoftDevice newItem, StudioSoftDevice oldItem, int index)
        {
            // We're concerned about the currently selected item changing (name or otherwise)
            // the current item is referenced in many different async methods, which may result in follow-up
            // actions like updating a different collection, so we serialize the handling behind a lock
            // to prevent races and inconsistent behavior
            if (oldItem.Name == OriginalName)
            {
                using (var releaser = await eventLock.LockAsync())
                {
                    var forceReload = false;
                    if (newItem.Name != OriginalName)
                    {
                        // OriginalName is kept in step with the cloud id so later saves and checks
                        // use the new name.
                        OriginalName = newItem.Name;
                        forceReload = true;
                    }
                    await UpdateEventTimestampAsync(newItem, EventToken, forceReload);
                }
            }
        }

        public async void CollectionSet(List<StudioSoftDevice> items)
        {
            // In the new PDP model, the use might be editing this page through the review flow, 
            // while the set event comes on, and removes the item (i.e. tty could have been deleted).
            // So we'll check if it currently exists, and close the editing screen if it's missing.
            using (var releaser = await eventLock.LockAsync())
            {
                // SingleOrDefault throws if two items share this name.
                var match = items.SingleOrDefault(s => s.Name == OriginalName);
                if (match == null)
                {
                    Removed?.Invoke(StudioRemovalReason.RemovedOrRenamed);
                    return;
                }

                await UpdateEventTimestampAsync(match, EventToken);
            }
        }

        private async Task UpdateEventTimestampAsync(StudioSoftDevice softDevice, CancellationToken ctoken, bool forceReload = false)
        {
            // Passing Saving lets UpdateHash tell this screen's own save apart from a remote
            // change.
            var changed = StudioUtil.UpdateHash(PublicInfoHash, softDevice.PublicInfoHashCode, true, Saving);
            PublicInfoHash = changed.Item2;

            if (changed.Item1 || forceReload)
            {
                // If the timestamp has changed, this means the data has changed, so we need to reload
                await PopulateFromDetailsAsync(ctoken);
            }
        }
    }
}

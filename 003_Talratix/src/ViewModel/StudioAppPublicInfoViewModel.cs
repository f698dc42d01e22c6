/*
 * Edits and publishes a studio app's public listing. StudioAppPublicInfoArgs carries the name
 * holder, published flag, listing, latest version and hash. The view model copies the listing into
 * observable fields through PopulateFrom. ValidatePublicInfoAsync checks the fields in a fixed
 * order that includes a server name check, and SaveAsync writes the listing back, renaming the app
 * when the edited Name differs from OriginalName. While observing, it listens to the home app
 * list: replace events release a pending rename wait, adopt the server's name and reload the
 * listing when the hash calls for it, and removal events raise Removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using static Talratix.DataModel;


namespace Talratix.ViewModel
{
    class StudioAppPublicInfoArgs
    {
        public StudioNameHolder NameHolder { get; }
        public bool IsPublished { get; }
        public StudioAppPublicInfo PublicInfo { get; }
        public string LatestVersion { get; }
        public string PublicInfoHash { get; }

        public StudioAppPublicInfoArgs(StudioNameHolder name,
            bool hasPublicVersion, StudioAppPublicInfo publicInfo, string latestVersion)
        {
            NameHolder = name;
            IsPublished = hasPublicVersion;
            PublicInfo = publicInfo;
            LatestVersion = latestVersion;
            // Takes the hash from the current user's cached home app of the same name; the other
            // constructor receives the hash directly.
            var app = AppContext.DataModel.GetHomeApp(name.Name, AppContext.CurrentUserUsername);
            PublicInfoHash = app.PublicInfoHashCode;
        }

        public StudioAppPublicInfoArgs(StudioNameHolder name,
            bool hasPublicVersion, StudioAppPublicInfo publicInfo, string latestVersion, string hashCode)
        {
            NameHolder = name;
            IsPublished = hasPublicVersion;
            PublicInfo = publicInfo;
            LatestVersion = latestVersion;
            PublicInfoHash = hashCode;
        }
    }

    class StudioAppPublicInfoViewModel : StudioPublicInfoViewModel, IDataCollectionChangedHandler<HomeApp>
    {
        public override System.Collections.ObjectModel.ObservableCollection<Attachment> SelectedTextFiles { get; } = new System.Collections.ObjectModel.ObservableCollection<Attachment>();

        const int NAME_MAX_LEN = 24;

        string name;
        /// <summary>
        /// OriginalName is the name the server knows and lives in the shared NameHolder, while Name
        /// holds the edited text. A save renames the app when the two differ.
        /// </summary>
        public string OriginalName { get { return NameHolder.Name; } private set { NameHolder.Name = value; } }
        public string Name
        {
            get { return name; }

            set
            {
                name = value;
                OnPropertyChanged("Name");
                OnPropertyChanged("DisplayTitle");
            }
        }

        public string DisplayTitle
        {
            get
            {
                return I18N.Format(I18N.AcrpbPublishTitle, Name);
            }
        }

        string nameError;
        public string NameError
        {
            get { return nameError; }
            set
            {
                nameError = value;
                OnPropertyChanged("NameError");
            }
        }

        string nameValidText;
        public string NameValidText
        {
            get { return nameValidText; }
            set
            {
                nameValidText = value;
                OnPropertyChanged("NameValidText");
            }
        }

        bool nameValid;
        public bool NameValid
        {
            get { return nameValid; }
            set
            {
                nameValid = value;
                OnPropertyChanged("NameValid");
            }
        }

        public Action<string> ValidateName => DoValidateName;
        public Func<string, int> NameNormalizer => Normalize;

        bool hasBeenNormalized;
        public bool HasBeenNormalized
        {
            get { return hasBeenNormalized; }
            set
            {
                hasBeenNormalized = value;
                OnPropertyChanged("HasBeenNormalized");
            }
        }

        public override bool HasPublicVersion { get; protected set; }

        string videoThumbUrl;
        public string VideoThumbUrl
        {
            get { return videoThumbUrl; }
            set
            {
                videoThumbUrl = value;
                OnPropertyChanged("VideoThumbUrl");
            }
        }
 
        string videoUrl;
        public string VideoUrl
        {
            get { return videoUrl; }
            set
            {
                videoUrl = value;
                OnPropertyChanged("VideoUrl");
                OnPropertyChanged("HasVideo");
            }
        }

        string hlsVideoUrl;
        public string HlsVideoUrl
        {
            get { return hlsVideoUrl; }
            set
            {
                hlsVideoUrl = value;
                OnPropertyChanged("HlsVideoUrl");
            }
        }

        string cmafVideoUrl;
        public string CmafVideoUrl
        {
            get { return cmafVideoUrl; }
            set
            {
                cmafVideoUrl = value;
                OnPropertyChanged("CmafVideoUrl");
            }
        }

        public bool HasVideo
        {
            get { return !string.IsNullOrEmpty(VideoUrl);}
        }

        public Dictionary<string, AppDeviceBindingViewModel> Devices { get; private set; }
        public bool HasDevices { get { return Devices?.Count != 0;  } }

        /// <summary>
        /// True when each link's description passed its last validation. WarmStartValsValid applies
        /// the same rule to warm start values.
        /// </summary>
        public bool DeviceLinksValid
        {
            get
            {
                if (!HasDevices)
                {
                    return true;
                }
                foreach (var pair in Devices)
                {
                    if (!pair.Value.IsValid)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Dictionary<string, AppIOMappingViewModel> WarmStartVals { get; private set; }
        public bool HasWarmStartVals { get { return WarmStartVals?.Count != 0; } }
        public bool WarmStartValsValid
        {
            get
            {
                if (!HasWarmStartVals)
                {
                    return true;
                }
                foreach (var pair in WarmStartVals)
                {
                    if (!pair.Value.IsValid)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public StudioAppPublicInfo PublicInfo { get; private set; }

        public StudioNameHolder NameHolder { get; }

        public string LatestVersion { get; }

        /// <summary>
        /// Starts as an empty handler, so raising it needs no subscriber.
        /// </summary>
        public Action<StudioRemovalReason> Removed = (StudioRemovalReason reason) => { };

        public StudioAppPublicInfoViewModel(StudioAppPublicInfoArgs args)
        {
            NameHolder = args.NameHolder;
            PublicInfo = args.PublicInfo;
            Name = args.NameHolder.Name;
            HasPublicVersion = args.IsPublished;
            // A published app gets a reason that blocks editing of its name.
            if (HasPublicVersion)
            {
                NameEditBlockedReason = I18N.String(I18N.AcrpCannotEditPublishedName);
            }
            LatestVersion = args.LatestVersion;
            PublicInfoHash = args.PublicInfoHash;
            // Runs after LatestVersion is assigned because PopulateFrom passes it to SetVersion.
            PopulateFrom(args.PublicInfo);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // Registers this instance for home app list events. StopObservingInternalAsync
            // unregisters the same instance.
            CloudCache.StartListenHomeAppList(this);

            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeAppList(this);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Stops at the first failing check and describes it in ErrorSummary, which is cleared at
        /// the start so a passing run leaves no old message. The order is: version, non-empty name,
        /// local name rules, server name check, short description, description, keywords, change
        /// log for published apps, then warm start values and device links.
        /// </summary>
        public async Task<bool> ValidatePublicInfoAsync(CancellationToken ctoken)
        {
            ErrorSummary = null;
            ValidateVersion(VersionNumber);
            if (!VersionNumberValid)
            {
                ErrorSummary = I18N.String(I18N.AcrVersionInvalid);
                return false;
            }

            if (String.IsNullOrWhiteSpace(Name))
            {
                ErrorSummary = I18N.String(I18N.AcrNameRequired);
                return false;
            }

            ValidateName(Name);
            if (!NameValid)
            {
                ErrorSummary = I18N.Format(I18N.AcrNameInvalid, NameError);
                return false;
            }

            //Validate app name with server
            var checkResult = await CheckStudioAppNameAsync(false, ctoken);
            // A failed server call returns false without setting ErrorSummary. A rejected name
            // reuses the NameError that CheckStudioAppNameAsync has just set.
            if (!checkResult.Success)
            {
                return false;
            }

            if (!checkResult.Data.Item1)
            {
                ErrorSummary = I18N.Format(I18N.AcrNameInvalid, NameError);
                return false;
            }

            ValidateShortDescription(ShortDescription);
            if (!ShortDescriptionValid)
            {
                ErrorSummary = I18N.Format(I18N.AcrShortDescInvalid, ShortDescriptionError);
                return false;
            }

            ValidateDesc(Desc);
            if (!DescValid)
            {
                ErrorSummary = I18N.Format(I18N.AcrDescInvalid, DescError);
                return false;
            }

            ValidateKeywords(Keywords);
            if (!KeywordsValid)
            {
                ErrorSummary = I18N.Format(I18N.AcrKeywordsInvalid, KeywordsError);
                return false;
            }

            // Only an app that is already published must have a valid change log.
            if (HasPublicVersion)
            {
                ValidateChangeLog(ChangeLog);
                if (!ChangeLogValid)
                {
                    ErrorSummary = I18N.Format(I18N.AcrWhatsNewInvalid, ChangeLogError);
                    return false;
                }
            }

            if (!WarmStartValsValid)
            {
                ErrorSummary = I18N.String(I18N.AcrWarmStartValsInvalid);
                return false;
            }

            if (!DeviceLinksValid)
            {
                ErrorSummary = I18N.String(I18N.AcrDeviceLinksInvalid);
                return false;
            }

            return true;
        }

        /// <summary>
        /// CloudError marks a failed call, NameInvalid and CanForceChangeName come from a name
        /// check, and an empty result means a plain save succeeded. Without forceRename, a changed
        /// name is checked before anything is saved. With forceRename, or with an unchanged name,
        /// the name error is cleared and the save proceeds.
        /// </summary>
        public async Task<PublicInfoSaveResult> SaveAsync(bool forceRename, bool forPublish, CancellationToken ctoken)
        {
            if (!forceRename && OriginalName != Name)
            {
                var availableName = await CheckStudioAppNameAsync(false, ctoken);
                if (!availableName.Success)
                {
                    return new PublicInfoSaveResult { CloudError = true };
                }

                if (!availableName.Data.Item1)
                {
                    return new PublicInfoSaveResult { NameInvalid = !availableName.Data.Item1, CanForceChangeName = availableName.Data.Item2 };
                }
            }
            else
            {
                NameError = string.Empty;
                NameValid = true;
            }

            try
            {
                if (!await SaveInternalAsync(forPublish, ctoken))
                {
                    return new PublicInfoSaveResult { CloudError = true };
                }

                if (!forPublish)
                {
                    return new PublicInfoSaveResult();
                }

                //wait till after the event come with new app, we will check name again to see if there are conflicts.
                if (renameTCS != null)
                {
                    // When SaveInternalAsync renamed the app for publishing, this waits until
                    // ItemReplaced reports the renamed app, so the final name check runs after the
                    // list event has been handled. Cancelling the token cancels the wait, and
                    // control lands in the TaskCanceledException branch.
                    await renameTCS.Task;
                }

                // This second check passes forPublish = true and runs after the listing and any
                // rename have been saved.
                var availableName2 = await CheckStudioAppNameAsync(true, ctoken);
                if (!availableName2.Success)
                {
                    return new PublicInfoSaveResult { CloudError = true };
                }

                return new PublicInfoSaveResult { NameInvalid = !availableName2.Data.Item1, CanForceChangeName = availableName2.Data.Item2 };
            }
            catch (TaskCanceledException)
            {
                // Cancellation reports neither a cloud error nor an invalid name.
                return new PublicInfoSaveResult { NameInvalid = false, CanForceChangeName = false };
            }
            finally
            {
                renameTCS = null;
            }
        }

        /// <summary>
        /// Builds a new model from the current field values, using the Devices and WarmStartVals
        /// dictionaries that PopulateFrom filled.
        /// </summary>
        StudioAppPublicInfo ToModel()
        {
            // Formats the version as Major.Minor.Patch; for example, version 2.0.5 becomes
            // "2.0.5".
            var version = $"{VersionNumber.Major}.{VersionNumber.Minor}.{VersionNumber.Patch}";
            var publicInfo = new StudioAppPublicInfo()
            {
                ImageURIs = GetImages(),
            };
            publicInfo.CoverImageURI = CoverImageUrl;

            publicInfo.DeviceLinks.Clear();
            foreach (var pair in Devices)
            {
                publicInfo.DeviceLinks.Add(pair.Value.ToModel());
            }

            publicInfo.WarmStartValues.Clear();
            foreach (var pair in WarmStartVals)
            {
                publicInfo.WarmStartValues.Add(pair.Value.ToModel());
            }

            // Splits the comma-joined keyword text, drops blank entries and trims the rest: " a,
            // ,b " becomes ["a", "b"].
            var keywordsList = new List<string>(Keywords.Split(','));
            List<string> keywordsTrimmedList = new List<string>();
            foreach (string key in keywordsList)
            {
                if (!String.IsNullOrWhiteSpace(key))
                {
                    keywordsTrimmedList.Add(key.Trim());
                }
            }

            publicInfo.Keywords = keywordsTrimmedList;
            publicInfo.Description = Desc;
            publicInfo.Summary = ShortDescription;
            publicInfo.Category = SelectedCategory;
            publicInfo.Version = version;
            publicInfo.WhatsNew = ChangeLog;

            publicInfo.VideoUrl = VideoUrl;
            publicInfo.HlsVideoUrl = HlsVideoUrl;
            publicInfo.CmafVideoUrl = CmafVideoUrl;
            publicInfo.VideoThumbUrl = VideoThumbUrl;

            return publicInfo;
        }

        public override string ToString()
        {
            return ToModel().ToString();
        }

        TaskCompletionSource<bool> renameTCS;

        /// <summary>
        /// Saving stays true for the whole call, and UpdateEventTimestampAsync passes it to the
        /// hash helper when list events arrive mid-save.
        /// </summary>
        async Task<bool> SaveInternalAsync(bool forPublish, CancellationToken ctoken)
        {
            try
            {
                Saving = true;
                var publicInfo = ToModel();

                // Saves under OriginalName, the name the server currently knows, before any
                // rename.
                var promiseResult = await DataBroker.SaveAppPublicInfoAsync(OriginalName, publicInfo, DefaultErrorHandler, ctoken);
                if (!promiseResult.Succeeded)
                {
                    return false;
                }

                var newName = Name.Trim();
                var newHashCode = promiseResult.Data.PublicInfoHashCode;

                // After a rename, the hash update is left to the ItemReplaced event that follows.
                // With an unchanged name, the hash is updated here from the save response.
                if (OriginalName != newName)
                {
                    if (forPublish)
                    {
                        //after rename app, there might be a HomeAppList event go here
                        //we need to make sure event have been handled and hash have been update
                        renameTCS = new TaskCompletionSource<bool>();
                        // Cancelling the token cancels the wait in SaveAsync. The callback reads
                        // the field only when it fires, so once SaveAsync has cleared the field in
                        // its finally block, a late cancellation does nothing.
                        ctoken.Register(() => renameTCS?.TrySetCanceled());
                    }

                    var renameResult = await DataBroker.RenameAppAsync(OriginalName, newName, DefaultErrorHandler, ctoken);

                    if (!renameResult.Succeeded)
                    {
                        return false;
                    }
                    // Only a successful rename moves OriginalName, which also writes the new name
                    // into the shared NameHolder.
                    this.OriginalName = newName;
                }
                else
                {
                    // Item2 becomes the stored hash, and when Item1 is true the listing is
                    // reloaded from the server.
                    var hashResult = StudioUtil.UpdateHash(PublicInfoHash, newHashCode, false, true);
                    PublicInfoHash = hashResult.Item2;

                    if (hashResult.Item1)
                    {
                        await PopulateFromDetailsAsync(ctoken);
                    }
                }

                // Records the text of the saved listing as the new OriginalInfo baseline, in the
                // same ToString form that PopulateFrom records.
                OriginalInfo = publicInfo.ToString();
                return true;
            }
            finally
            {
                Saving = false;
            }
        }

        /// <summary>
        /// Rebuilds every field from the model. Device links and warm start values are keyed by
        /// name, so a duplicate name makes Dictionary.Add throw, and the category list is cleared
        /// and refilled.
        /// </summary>
        void PopulateFrom(StudioAppPublicInfo info)
        {
            Desc = info.Description;
            ShortDescription = info.Summary;

            Devices = new Dictionary<string, AppDeviceBindingViewModel>();
            foreach (var dev in info.DeviceLinks)
            {
                var link = new AppDeviceBindingViewModel(dev);
                Devices.Add(dev.Name, link);
            }

            WarmStartVals = new Dictionary<string, AppIOMappingViewModel>();
            foreach (var cv in info.WarmStartValues)
            {
                var value = new AppIOMappingViewModel(cv);
                WarmStartVals.Add(cv.Name, value);
            }

            Categories.Clear();
            foreach (var cat in info.Categories)
            {
                Categories.Add(cat);
            }

            SelectedCategory = info.Category;

            // Joins keywords with commas for the editor: ["a", "b"] becomes "a,b", and an empty
            // list gives an empty string. ToModel splits them back.
            Keywords = info.Keywords.Count() > 0 ? info.Keywords.Aggregate((agg, item) => agg + "," + item) : "";
            CoverImageUrl = info.CoverImageURI;
            PopulateImages(info.ImageURIs);
            SetVersion(info.Version, LatestVersion);
            ChangeLog = info.WhatsNew;

            VideoUrl = info.VideoUrl;
            HlsVideoUrl = info.HlsVideoUrl;
            CmafVideoUrl = info.CmafVideoUrl;
            VideoThumbUrl = info.VideoThumbUrl;
            OriginalInfo = info.ToString();

            // A single notification for all properties lets bindings refresh after the many
            // individual setters above.
            OnAllPropertiesChanged();
        }


        void ValidateVersion(SemVersion value)
        {
            if (value == null)
            {
                DebugAlert.Fail("version should never be null");
            }
            // Any version is valid before the app is published; after that it must differ from the
            // published version. With 1.4.0 published, entering 1.4.0 is invalid and 1.4.1 is
            // valid.
            VersionNumberValid = !HasPublicVersion || !PublishedVersionNumber.Equals(value);
        }

        /// <summary>
        /// The argument only decides whether the check runs; the rules are applied to the current
        /// Name, compared with OriginalName.
        /// </summary>
        void DoValidateName(string value)
        {
            if (value != null)
            {
                var nameError = Validation.ValidateAppName(Name, OriginalName);
                if (nameError != null)
                {
                    NameError = nameError;
                    NameValid = false;
                }
                else
                {
                    NameValid = true;
                }
            }
        }

        /// <summary>
        /// Returns how many characters normalization removed: 10 characters normalized to 8 returns
        /// 2, and empty input returns 0 without touching Name. Otherwise Name is overwritten with
        /// the normalized text, and this method only ever sets HasBeenNormalized to true.
        /// </summary>
        int Normalize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            var normalized = Validation.NormalizeWhitespace(text);
            if (normalized != text)
            {
                HasBeenNormalized = true;
            }
            Name = normalized;
            return text.Length - normalized.Length;
        }

        /// <summary>
        /// Fetches the server's copy of the listing for OriginalName and copies it into the
        /// existing PublicInfo object through a JSON round trip. It then repopulates the fields; on
        /// failure the fields are left as they were.
        /// </summary>
        async Task<bool> PopulateFromDetailsAsync(CancellationToken ctoken)
        {
            var promiseResult = await DataBroker.GetStudioAppDetailAsync(OriginalName,
                DefaultErrorHandler, ctoken, false);
            if (promiseResult.Succeeded)
            {
                PublicInfo.FromJson(promiseResult.Data.PublicInfo.ToJson());
                PopulateFrom(promiseResult.Data.PublicInfo);
            }
            return promiseResult.Succeeded;
        }

        /// <summary>
        /// On success, Item1 says whether the name is acceptable and Item2 whether the change may
        /// be forced; a failed call returns an unsuccessful result with no data. Name is trimmed
        /// first, so the trimmed text is both checked and kept.
        /// </summary>
        public async Task<AsyncResult<Tuple<bool, bool>>> CheckStudioAppNameAsync(bool forPublish, CancellationToken ctoken)
        {
            //We may trim the name but not normalize it.
            Name = Name.Trim();

            var checkResult = await DataBroker.CheckStudioAppNameAsync(OriginalName, Name, forPublish,
                DefaultErrorHandler, ctoken, false);
            if (!checkResult.Succeeded)
            {
                return new AsyncResult<Tuple<bool, bool>>(null, false);
            }

            if (!checkResult.Data.NameOk)
            {
                // Turns the server's error list into alert content: its first item says whether a
                // forced change is possible, and its second becomes NameError.
                var alert = NameChangeUtil.GetAlertContent(checkResult.Data.GetErrorList(), Name, OriginalName, false);
                NameError = alert.Item2;
                NameValid = false;
                return new AsyncResult<Tuple<bool, bool>>(new Tuple<bool, bool>(false, alert.Item1), true);
            }
            NameError = string.Empty;
            NameValid = true;
            return new AsyncResult<Tuple<bool, bool>>(new Tuple<bool, bool>(true, false), true);
        }

        /// <summary>
        /// Serializes the async void event handlers so that replace, removal and full-list events
        /// are handled one at a time.
        /// </summary>
        readonly AsyncLock eventLock = new AsyncLock();

        //Event handling
        public void ItemAdded(HomeApp item, int index)
        {
        }

        /// <summary>
        /// Raises Removed only for the removal of the studio app whose name matches OriginalName.
        /// </summary>
        public async void ItemRemoved(HomeApp item, int index)
        {
            using (await eventLock.LockAsync())
            {
                if (item.Name == OriginalName && item.IsStudio)
                {
                    Removed?.Invoke(StudioRemovalReason.Removed);
                }
            }
        }

        public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            if (StudioUtil.IsStudioAppMatch(OriginalName, newItem, oldItem))
            {
                using (await eventLock.LockAsync())
                {
                    // Releases a pending rename wait in SaveAsync, if one exists.
                    renameTCS?.TrySetResult(true);

                    OriginalName = newItem.Name; //new item name might different from OriginalName

                    // An edit in progress keeps the user's text; otherwise the shown name follows
                    // the server.
                    if (!IsEditing)
                    {
                        Name = newItem.Name;
                    }

                    await UpdateEventTimestampAsync(newItem, EventToken);
                }
            }
        }

        public async void CollectionSet(List<HomeApp> items)
        {
            using (await eventLock.LockAsync())
            {
                // SingleOrDefault throws if more than one studio app carries this name. No match
                // raises RemovedOrRenamed, because the list alone cannot tell a removal from a
                // rename.
                var match = items.SingleOrDefault(s => s.Name == OriginalName && s.IsStudio);  //OriginalName = the page name not still update yet

                if (match == null)
                {
                    Removed?.Invoke(StudioRemovalReason.RemovedOrRenamed);
                    return;
                }

                await UpdateEventTimestampAsync(match, EventToken);
            }
        }

        /// <summary>
        /// Only studio apps are handled. The hash helper receives true for an event plus the Saving
        /// flag, and a true Item1 triggers a reload of the listing.
        /// </summary>
        async Task UpdateEventTimestampAsync(HomeApp app, CancellationToken ctoken)
        {
            if (app.IsStudio)
            {
                var hashResult = StudioUtil.UpdateHash(PublicInfoHash, app.PublicInfoHashCode, true, Saving);
                PublicInfoHash = hashResult.Item2;

                if (hashResult.Item1)
                {
                    await PopulateFromDetailsAsync(ctoken);
                }
            }
        }
    }
}

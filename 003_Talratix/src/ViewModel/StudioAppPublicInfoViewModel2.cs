/*
 * Loads, edits, validates and saves an app's public listing: text fields, keywords, category,
 * images, video links, device links, warm start values and attachments. RefreshInternalAsync
 * fetches the app detail from the client, works out the latest version from the history, records
 * the public-info and source hashes, and then calls PopulateFrom to copy the model into bindable
 * properties. SaveAsync turns those properties back into a model with ToModel and saves it through
 * SaveInternalAsync. If the stored hashes show a change, it reloads the details, and it may then
 * start a pending video upload in the shared upload pool. ValidatePublicInfo is a separate call
 * that sets ErrorSummary; saving does not invoke it.
 */
using Talratix.Cloud;
using Talratix.Model;
using static Talratix.Util;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    internal class StudioAppPublicInfoViewModel2 : StudioPublicInfoViewModel
    {
        /// <summary>
        /// Filled by AddTextFileAsync, which stops adding once MAX_TEXT_FILE_COUNT entries are
        /// present.
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<Attachment> SelectedTextFiles { get; } = new System.Collections.ObjectModel.ObservableCollection<Attachment>();


        private string name;
        /// <summary>
        /// The setter also raises DisplayTitle, because the title is formatted from Name.
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(DisplayTitle));
            }
        }
        public string DisplayTitle => I18N.Format(I18N.AcrpbPublishTitle, Name);

        public override bool HasPublicVersion { get; protected set; }

        private string videoThumbUrl;
        public string VideoThumbUrl
        {
            get => videoThumbUrl;
            set
            {
                videoThumbUrl = value;
                OnPropertyChanged(nameof(VideoThumbUrl));
            }
        }

        private string videoUrl;
        /// <summary>
        /// HasVideo, HasCloudOrLocalVideo and LinkVideoButtonText are all derived from this value,
        /// so the setter raises each of them.
        /// </summary>
        public string VideoUrl
        {
            get => videoUrl;
            set
            {
                videoUrl = value;
                OnPropertyChanged(nameof(VideoUrl));
                OnPropertyChanged(nameof(HasVideo));
                OnPropertyChanged(nameof(HasCloudOrLocalVideo));
                OnPropertyChanged(nameof(LinkVideoButtonText));
            }
        }

        private string hlsVideoUrl;
        public string HlsVideoUrl
        {
            get => hlsVideoUrl;
            set
            {
                hlsVideoUrl = value;
                OnPropertyChanged(nameof(HlsVideoUrl));
            }
        }

        private string cmafVideoUrl;
        public string CmafVideoUrl
        {
            get => cmafVideoUrl;
            set
            {
                cmafVideoUrl = value;
                OnPropertyChanged(nameof(CmafVideoUrl));
            }
        }

        public bool HasVideo => !string.IsNullOrEmpty(VideoUrl);

        /// <summary>
        /// True when either a cloud video URL exists or a local upload is pending. The button text
        /// switches between "change" and "add" on this value.
        /// </summary>
        public bool HasCloudOrLocalVideo => HasVideo || HasUpload;
        public string LinkVideoButtonText => I18N.String(HasCloudOrLocalVideo ? I18N.AcrpVideoChangeActionLabel : I18N.AcrpVideoAddLabel);

        public Dictionary<string, AppDeviceBindingViewModel> Devices { get; private set; }
        /// <summary>
        /// Devices is set by PopulateFrom, and an empty dictionary makes this false.
        /// </summary>
        public bool HasDevices => Devices?.Count != 0;
        /// <summary>
        /// True when there are no devices or when every binding reports IsValid. The loop returns
        /// false at the first invalid binding.
        /// </summary>
        public bool DeviceLinksValid
        {
            get
            {
                if (!HasDevices)
                {
                    return true;
                }

                foreach (var keyValuePair in Devices)
                {
                    if (!keyValuePair.Value.IsValid)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Dictionary<string, AppIOMappingViewModel> WarmStartVals { get; private set; }
        public bool HasWarmStartVals => WarmStartVals?.Count != 0;
        /// <summary>
        /// Uses the same rule as DeviceLinksValid: empty counts as valid, and the first invalid
        /// mapping returns false.
        /// </summary>
        public bool WarmStartValsValid
        {
            get
            {
                if (!HasWarmStartVals)
                {
                    return true;
                }

                foreach (var keyValuePair in WarmStartVals)
                {
                    if (!keyValuePair.Value.IsValid)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// The model from the last refresh. PopulateFromDetailsAsync overwrites its contents in
        /// place rather than replacing the reference.
        /// </summary>
        public StudioAppPublicInfo PublicInfo { get; private set; }

        /// <summary>
        /// Set in RefreshInternalAsync before PopulateFrom runs, because PopulateFrom passes it to
        /// SetVersion.
        /// </summary>
        public string LatestVersion { get; private set; }

        private VideoUpload upload;
        /// <summary>
        /// Set from the pool in InitInternalAsync or by CreateUploadAsync, and cleared by
        /// DeleteVideo. The setter raises the properties that depend on a pending upload.
        /// </summary>
        public VideoUpload Upload
        {
            get => upload;
            private set
            {
                upload = value;
                OnPropertyChanged(nameof(HasUpload));
                OnPropertyChanged(nameof(HasCloudOrLocalVideo));
                OnPropertyChanged(nameof(LinkVideoButtonText));
            }
        }
        public bool HasUpload => Upload != null;
        /// <summary>
        /// Holds the loaded model's attachments. ToModel hands this same list to the model it
        /// builds, so SaveInternalAsync copies it before editing.
        /// </summary>
        List<Attachment> Attachments = new List<Attachment>();

        public StudioAppPublicInfoViewModel2(string name, IAppPublicInfoClient client)
        {
            Name = name;
            this.client = client;
        }


        /// <summary>
        /// Initialises the client only if needed and returns false if initialisation or the detail
        /// fetch fails. On success it fills the properties and then defers to the base refresh.
        /// </summary>
        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            if (!client.Initialized && !await client.InitAsync(cancellationToken))
            {
                return false;
            }
            DataResult<StudioAppDetail> result = await client.GetStudioAppDetailAsync(Name, cancellationToken);
            if (!result.Succeeded)
            {
                return false;
            }

            StudioAppDetail appDetails = result.Data;

            PublicInfo = appDetails.PublicInfo;
            HasPublicVersion = appDetails.HasPublicVersion;
            if (HasPublicVersion)
            {
                NameEditBlockedReason = I18N.String(I18N.AcrpCannotEditPublishedName);
            }

            // Only the first item, in the order VersionHistory returns them, is built with first
            // set to true.
            bool first = true;
            List<StudioAppHistoryViewModel> history = new List<StudioAppHistoryViewModel>();

            foreach (StudioAppHistoryItem item in appDetails.VersionHistory)
            {
                history.Add(new StudioAppHistoryViewModel(item, Name, first));
                first = false;
            }

            // currentVersion is built from the preview image and the detail and joins the history
            // before sorting. This lets DetermineLatestVersion weigh it together with the
            // published entries.
            StudioAppHistoryViewModel currentVersion = new StudioAppHistoryViewModel(StudioAppHistoryItem.GetPrivateHistoryItem(appDetails.PreviewImageURI), appDetails);
            history.Add(currentVersion);
            // Sorts on RawVersion using StudioVersionSortOrderComparer, so the list is ordered by
            // version rather than by string.
            history.Sort(new Func<StudioAppHistoryViewModel, string>(model => model.RawVersion), new Util.StudioVersionSortOrderComparer());
            LatestVersion = StudioAppDetailViewModel.DetermineLatestVersion(history);

            HomeApp app = await client.GetHomeAppAsync(name, AppContext.CurrentUserUsername);
            PublicInfoHash = app.PublicInfoHashCode;
            SourceHash = app.SourceHashCode;
            // Must run after LatestVersion is assigned above, since PopulateFrom reads it.
            PopulateFrom(PublicInfo);
            return await base.RefreshInternalAsync(cancellationToken, force);
        }

        /// <summary>
        /// Refreshes first and then adopts an upload the pool already holds for this name, but only
        /// when none is set here. The &amp;&amp; skips the base initialisation when the refresh
        /// failed.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            bool succeeded = await RefreshInternalAsync(cancellationToken, false);
            VideoUpload foundUpload = AppContext.UploadPool.GetUpload(Name);
            if (foundUpload != null || Upload != null)
            {
                if (Upload == null)
                {
                    // There was an existing upload, and none was set here
                    Log.Debug("Found an existing upload for " + Name);
                    Upload = foundUpload;
                }
            }

            return succeeded && await base.InitInternalAsync(cancellationToken);
        }

        private string SourceHash;
        private IAppPublicInfoClient client;
        /// <summary>
        /// Uploads the image and on success points CoverImageUrl at the returned blob URL. On
        /// failure it returns false and leaves the URL unchanged.
        /// </summary>
        public override async Task<bool> SaveCoverImageAsync(Stream coverImage, CancellationToken ctoken)
        {
            DataResult<Blob> result = await client.UploadImageAsync(coverImage, ctoken);
            if (result.Succeeded)
            {
                Blob blob = result.Data;
                CoverImageUrl = blob.Url;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when the upload fails or when MAX_TEXT_FILE_COUNT files are already
        /// listed. The count is checked after the upload.
        /// </summary>
        public override async Task<bool> AddTextFileAsync(string fileName, Stream fileTextstream, CancellationToken ctoken)
        {
            DataResult<Blob> result = await client.UploadBlobAsync(fileTextstream, ctoken);
            if (result.Succeeded)
            {
                Blob blob = result.Data;
                if (SelectedTextFiles.Count < MAX_TEXT_FILE_COUNT)
                {
                    SelectedTextFiles.Add(new Attachment(fileName, "text", blob.Url));
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Does not add to SelectedImages itself, so the caller adds the returned view model. It
        /// returns null when the upload fails, when the URL is already selected, or when
        /// MAX_IMAGE_COUNT images are present.
        /// </summary>
        public override async Task<ImageViewModel> GetImageAsync(Stream imageStream, CancellationToken ctoken)
        {
            DataResult<Blob> result = await client.UploadImageAsync(imageStream, ctoken);
            if (result.Succeeded)
            {
                Blob blob = result.Data;
                if (SelectedImages.Where(i => i.URL == blob.Url).Count() == 0 && SelectedImages.Count < MAX_IMAGE_COUNT)
                {
                    return new ImageViewModel()
                    {
                        URL = blob.Url
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, leaving its message in
        /// ErrorSummary. ErrorSummary is cleared first so that a passing run leaves it null. For
        /// example, an invalid version reports only the version error even if the description is
        /// also invalid.
        /// </summary>
        public bool ValidatePublicInfo(CancellationToken ctoken)
        {
            ErrorSummary = null;

            ValidateVersion(VersionNumber);
            if (!VersionNumberValid)
            {
                ErrorSummary = I18N.String(I18N.AcrVersionInvalid);
                return false;
            }

            if (string.IsNullOrWhiteSpace(Name))
            {
                ErrorSummary = I18N.String(I18N.AcrNameRequired);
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

            // The change log is only required to be valid once a public version exists.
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
        /// A failed cloud save returns a result with CloudError set. After a successful save, a
        /// pending video upload may also be started.
        /// </summary>
        public async Task<PublicInfoSaveResult> SaveAsync(CancellationToken ctoken, string sourceHash = null, Dictionary<string, Stream> controlPanelPreviews = null)
        {
            try
            {
                if (!await SaveInternalAsync(ctoken, sourceHash, controlPanelPreviews))
                {
                    return new PublicInfoSaveResult()
                    {
                        CloudError = true
                    };
                }
                if (HasUpload)
                {

                    // Nothing more is done when the upload has already finished or is running.
                    if (Upload.Status == VideoUploadStatus.Completed || Upload.Status == VideoUploadStatus.InProgress)
                    {
                        return new PublicInfoSaveResult();
                    }

                    VideoUploadPool pool = AppContext.UploadPool;
                    // The upload is started only when the pool does not already hold this exact
                    // instance for the name, so an unchanged upload is not sent again. Properties
                    // are refreshed whether or not the start succeeds.
                    if (pool.GetUpload(Name) != Upload)
                    {

                        if (await pool.StartUploadAsync(Upload))
                        {
                            OnAllPropertiesChanged();
                            return new PublicInfoSaveResult()
                            {
                                VideoUploadWasStarted = true
                            };
                        }
                        OnAllPropertiesChanged();
                        return new PublicInfoSaveResult();
                    }
                    else
                    {
                        Log.Debug("Won't upload " + Name + " video because it didn't change");
                    }
                }

                return new PublicInfoSaveResult();
            }
            catch (TaskCanceledException)
            {
                // Cancellation is reported as a normal result with both name flags explicitly
                // false, not as a cloud error.
                return new PublicInfoSaveResult()
                {
                    NameInvalid = false,
                    CanForceChangeName = false,
                };
            }
        }

        /// <summary>
        /// Expects PopulateFrom to have filled Devices and WarmStartVals before it is called.
        /// </summary>
        private StudioAppPublicInfo ToModel()
        {
            // Only the three numeric parts are written; a version 1.4.2 becomes "1.4.2".
            string formattedVersionNumber = $"{VersionNumber.Major}.{VersionNumber.Minor}.{VersionNumber.Patch}";

            StudioAppPublicInfo model = new StudioAppPublicInfo
            {
                ImageURIs = GetImages()
            };


            model.CoverImageURI = CoverImageUrl;
            // Empties whatever the new model starts with, so the links come only from Devices.
            model.DeviceLinks.Clear();
            foreach (var keyValuePair in Devices)
            {
                model.DeviceLinks.Add(keyValuePair.Value.ToModel());
            }

            model.WarmStartValues.Clear();
            foreach (var keyValuePair in WarmStartVals)
            {
                model.WarmStartValues.Add(keyValuePair.Value.ToModel());
            }

            // Splits the comma-separated text, drops blank parts and trims the rest. For example,
            // " a, ,b " yields ["a","b"].
            var keylist = new List<String>(Keywords.Split(','));
            var newlist = new List<String>();
            foreach (string key in keylist)
            {
                if (!string.IsNullOrWhiteSpace(key))
                {
                    newlist.Add(key.Trim());
                }
            }
            model.Keywords = newlist;

            model.Description = Desc;
            model.Summary = ShortDescription;
            model.Category = SelectedCategory;
            model.Version = formattedVersionNumber;
            model.WhatsNew = ChangeLog;

            model.VideoUrl = VideoUrl;
            model.HlsVideoUrl = HlsVideoUrl;
            model.CmafVideoUrl = CmafVideoUrl;
            model.VideoThumbUrl = VideoThumbUrl;


            // Assigns the shared list instance, not a copy.
            model.Attachments = Attachments;

            return model;
        }

        /// <summary>
        /// PopulateFrom and SaveInternalAsync store a model's ToString as OriginalInfo, so this
        /// gives the same representation of the current edits.
        /// </summary>
        public override string ToString()
        {
            return ToModel().ToString();
        }
        /// <summary>
        /// Saving stays true for the whole call and is reset in the finally block, even when an
        /// upload or the save fails or throws.
        /// </summary>
        private async Task<bool> SaveInternalAsync(CancellationToken ctoken, string newSourceHash, Dictionary<string, Stream> controlPanelPreviews)
        {
            try
            {
                Saving = true;
                StudioAppPublicInfo info = ToModel();
                if (controlPanelPreviews != null)
                {
                    // Copies the list first, because ToModel shares the Attachments field and the
                    // edits below must not touch it until the save succeeds.
                    info.Attachments = new List<Attachment>(info.Attachments);
                    // Old previews are collected first and removed afterwards, because the list
                    // cannot be modified while it is being enumerated.
                    List<Attachment> exstingControlPreview = new List<Attachment>();
                    foreach (Attachment attch in info.Attachments)
                    {
                        if (attch.Type == "controlPanelPreview")
                        {
                            exstingControlPreview.Add(attch);
                        }
                    }
                    foreach (Attachment attch in exstingControlPreview)
                    {
                        info.Attachments.Remove(attch);
                    }

                    foreach (KeyValuePair<string, Stream> stream in controlPanelPreviews)
                    {
                        // Any failed preview upload aborts the whole save before anything is sent,
                        // returning false.
                        DataResult<Blob> result = await client.UploadBlobAsync(stream.Value, ctoken);
                        if (!result.Succeeded)
                        {
                            return false;
                        }

                        info.Attachments.Add(new Attachment(stream.Key, "controlPanelPreview", result.Data.Url));
                    }
                }

                DataResult<StudioResponse> saveResult = await client.SaveAppPublicInfoAsync(Name, info, ctoken);
                if (!saveResult.Succeeded)
                {
                    return false;
                }

                // Only after a successful save does the local list take on the new attachments, so
                // later saves keep the uploaded previews.
                if (controlPanelPreviews != null)
                {
                    Attachments.Clear();
                    Attachments.AddRange(info.Attachments);
                }

                Name.Trim();

                bool reload = false;
                string newPublicInfoHash = saveResult.Data.PublicInfoHashCode;
                // UpdateHash yields a reload flag and the hash to keep, and the stored hash is
                // replaced with the latter.
                Tuple<bool, string> hashResult = StudioUtil.UpdateHash(PublicInfoHash, newPublicInfoHash);
                PublicInfoHash = hashResult.Item2;
                reload = hashResult.Item1;
                // When the caller supplies no source hash, the current one is read from the home
                // app so it can be compared with SourceHash.
                if (newSourceHash == null)
                {
                    newSourceHash = (await client.GetHomeAppAsync(name, AppContext.CurrentUserUsername)).SourceHashCode;
                }

                // Reloads details from the cloud when the public-info hash calls for it or the
                // source hash changed, and remembers the new source hash.
                if (reload || newSourceHash != SourceHash)
                {
                    SourceHash = newSourceHash;
                    await PopulateFromDetailsAsync(ctoken);
                }

                // Takes the snapshot from the model that was sent, not the reloaded one.
                OriginalInfo = info.ToString();
                return true;
            }
            finally
            {
                Saving = false;
            }
        }

        /// <summary>
        /// Upload is replaced only when the pool reports no error; otherwise any previous upload
        /// stays. Either way the reason is returned.
        /// </summary>
        public async Task<VideoUploadErrorReason> CreateUploadAsync(object input, CancellationToken ctoken)
        {
            VideoUploadCreateResult createResult = await AppContext.UploadPool.CreateUploadAsync(Name, input, AppContext.LogoutToken);
            if (createResult.ErrorReason == VideoUploadErrorReason.None)
            {
                Upload = createResult.Upload;
            }

            return createResult.ErrorReason;
        }


        /// <summary>
        /// A pending upload is cancelled and cleared, and the cloud video URLs stay untouched in
        /// that case. Only when no upload exists are the four URLs blanked.
        /// </summary>
        public void DeleteVideo()
        {
            if (HasUpload)
            {
                AppContext.UploadPool.CancelUpload(Upload);
                Upload = null;
                return;
            }
            VideoUrl = string.Empty;
            HlsVideoUrl = string.Empty;
            CmafVideoUrl = string.Empty;
            VideoThumbUrl = string.Empty;
            OnPropertyChanged(nameof(VideoUrl));
            OnPropertyChanged(nameof(VideoThumbUrl));
            OnPropertyChanged(nameof(HasVideo));
        }

        /// <summary>
        /// Rebuilds every editable property from the model and finishes by taking the OriginalInfo
        /// snapshot and raising all properties.
        /// </summary>
        private void PopulateFrom(StudioAppPublicInfo info)
        {
            Desc = info.Description;
            ShortDescription = info.Summary;


            // Devices and warm start values are keyed by Name, and Dictionary.Add throws
            // ArgumentException if two entries share a name.
            Devices = new Dictionary<string, AppDeviceBindingViewModel>();
            foreach (StudioDeviceLink device in info.DeviceLinks)
            {
                AppDeviceBindingViewModel model = new AppDeviceBindingViewModel(device);
                Devices.Add(device.Name, model);
            }

            WarmStartVals = new Dictionary<string, AppIOMappingViewModel>();
            foreach (StudioWarmStartValue value in info.WarmStartValues)
            {
                AppIOMappingViewModel model = new AppIOMappingViewModel(value);
                WarmStartVals.Add(value.Name, model);
            }

            Categories.Clear();
            foreach (String category in info.Categories)
            {
                Categories.Add(category);
            }


            SelectedCategory = info.Category;
            // Joins keywords with commas, the reverse of ToModel. For example, ["a","b"] becomes
            // "a,b", and an empty list becomes "".
            Keywords = info.Keywords.Count() > 0 ? info.Keywords.Aggregate((agg, item) => agg + "," + item) : "";
            CoverImageUrl = info.CoverImageURI;
            PopulateImages(info.ImageURIs);

            SetVersion(info.Version, LatestVersion);
            ChangeLog = info.WhatsNew;

            VideoUrl = info.VideoUrl;
            HlsVideoUrl = info.HlsVideoUrl;
            CmafVideoUrl = info.CmafVideoUrl;
            VideoThumbUrl = info.VideoThumbUrl;

            Attachments.Clear();
            foreach (Attachment attachment in info.Attachments)
            {
                Attachments.Add(attachment);
            }


            OriginalInfo = info.ToString();
            OnAllPropertiesChanged();
        }

        private void ValidateVersion(SemVersion value)
        {
            if (value == null)
            {
                DebugAlert.Fail("version should never be null");
            }
            // A version is valid when nothing is published yet or when it differs from
            // PublishedVersionNumber. Re-using the published number is rejected.
            VersionNumberValid = !HasPublicVersion || !PublishedVersionNumber.Equals(value);
        }

        /// <summary>
        /// Fetches the detail again and copies it into the existing PublicInfo through a JSON round
        /// trip, then repopulates the properties. It returns whether the fetch succeeded.
        /// </summary>
        private async Task<bool> PopulateFromDetailsAsync(CancellationToken ctoken)
        {
            DataResult<StudioAppDetail> result = await client.GetStudioAppDetailAsync(Name, ctoken);
            if (result.Succeeded)
            {
                PublicInfo.FromJson(result.Data.PublicInfo.ToJson());
                PopulateFrom(result.Data.PublicInfo);
            }
            return result.Succeeded;
        }
    }
}

/*
 * Abstract editor state for a studio item's public listing: change log, keywords, category,
 * description, short summary, cover image, gallery images and version numbers. Each text field has
 * a value, an error text, a valid text and a flag, plus a validator exposed as Action<string> that
 * sets those from a candidate value. Versions are derived from PublishedVersionNumber, set by
 * SetVersion, and bumped by ChangeVersion past any entry in UsedVersionNumbers. HasChanges
 * compares the current ToString() output with OriginalInfo, a protected field that starts empty.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Xamarin.Essentials;

namespace Talratix.ViewModel
{
	internal abstract class StudioPublicInfoViewModel : FileReceiver
	{
        public abstract bool HasPublicVersion { get; protected set; }

		public bool Saving { get; protected set; }

		#region Properties
		protected string OriginalInfo = string.Empty;

        public bool HasChanges
        {
            get
            {
                // Until OriginalInfo is assigned it holds the empty string, so any non-empty
                // ToString() text counts as a change.
                return ToString() != OriginalInfo;
            }
        }

        private bool isEditing = false;
        public bool IsEditing {
            get {
                return isEditing;
            }
            // Also raises a notification for ManualCompatibilityCheck, a name not declared in this
            // class, so bindings to it re-read when editing mode changes.
            set {
                isEditing = value;
                OnPropertyChanged(nameof(IsEditing));
                OnPropertyChanged("ManualCompatibilityCheck");

            }
        }

        private string nameEditBlockedReason = "";
        public string NameEditBlockedReason { get => nameEditBlockedReason; protected set
            {
                nameEditBlockedReason = value;
                OnPropertyChanged(nameof(NameEditBlockedReason));
            } }

		/// <summary>
		/// Mutated in place by ChangeVersion and ScanForValidVersion, which need it non-null;
		/// SetVersion creates it.
		/// </summary>
		public SemVersion VersionNumber { get; set; }
        public bool VersionNumberValid { get; set; }
        public SemVersion PublishedVersionNumber { get; set; }

		public bool ShowVersionSelector
		{
			get
			{
				// True when UsedVersionNumbers holds any entry or a public version exists.
				return UsedVersionNumbers?.Count != 0 || HasPublicVersion;
			}
		}

        public bool ShowChangeLog
        {
            get
            {
                return HasPublicVersion;
            }
        }

        public bool ShowNameSection
        {
            get; set;
        } = true;

		/// <summary>
		/// Maximum trimmed length of the change log.
		/// </summary>
		private const int CHANGELOG_LIMIT = 1000;

		private string changeLog;
		public string ChangeLog
		{
			get
			{
				return changeLog;
			}
			set
			{
				changeLog = value;
				OnPropertyChanged(nameof(ChangeLog));
			}
		}

		private string changeLogError;
		public string ChangeLogError
		{
			get
			{
				return changeLogError;
			}
			set
			{
				changeLogError = value;
				OnPropertyChanged(nameof(ChangeLogError));
			}
		}

		private string changeLogValidText;
		public string ChangeLogValidText
		{
			get
			{
				return changeLogValidText;
			}
			set
			{
				changeLogValidText = value;
				OnPropertyChanged(nameof(ChangeLogValidText));
			}
		}

		private bool changeLogValid;
		public bool ChangeLogValid
		{
			get
			{
				return changeLogValid;
			}
			set
			{
				changeLogValid = value;
				OnPropertyChanged(nameof(ChangeLogValid));
			}
		}

		/// <summary>
		/// Exposes the private validator as a delegate so a view can call it with candidate text;
		/// it sets ChangeLogError, ChangeLogValid and ChangeLogValidText but never ChangeLog
		/// itself.
		/// </summary>
		public Action<string> ValidateChangeLog
		{
			get
			{
				return DoValidateChangeLog;
			}
		}

		/// <summary>
		/// Keywords are comma-separated: at most 8 entries, and at most 200 characters across all
		/// trimmed entries.
		/// </summary>
		private const int KEYWORD_LIMIT = 8;
		private const int KEYWORD_MAX_CHARS = 200;

		private string keywords;
		public string Keywords
		{
			get
			{
				return keywords;
			}
			set
			{
				keywords = value;
				OnPropertyChanged(nameof(Keywords));
			}
		}

		private string keywordsError;
		public string KeywordsError
		{
			get
			{
				return keywordsError;
			}
			set
			{
				keywordsError = value;
				OnPropertyChanged(nameof(KeywordsError));
			}
		}

		private string keywordsValidText;
		public string KeywordsValidText
		{
			get
			{
				return keywordsValidText;
			}
			set
			{
				keywordsValidText = value;
				OnPropertyChanged(nameof(KeywordsValidText));
			}
		}

		private bool keywordsValid;
		public bool KeywordsValid
		{
			get
			{
				return keywordsValid;
			}
			set
			{
				keywordsValid = value;
				OnPropertyChanged(nameof(KeywordsValid));
			}
		}

		public Action<string> ValidateKeywords
		{
			get
			{
				return DoValidateKeywords;
			}
		}

		public ObservableCollection<string> Categories { get; } = new ObservableCollection<string>();

		private string selectedCategory;
		public string SelectedCategory
		{
			get
			{
				return selectedCategory;
			}
			set
			{
				// Null and repeated values are ignored, so the selection cannot be cleared through
				// this setter and no redundant notification fires.
				if (value == null || selectedCategory == value) {
					return;
				}
				selectedCategory = value;
				OnPropertyChanged(nameof(SelectedCategory));
			}
		}

		private const int DESC_MAX_LEN = 16000;

		private string desc;
		public string Desc
		{
			get
			{
				return desc;
			}
			set
			{
				desc = value;
				OnPropertyChanged(nameof(Desc));
			}
		}

		private string descError;
		public string DescError
		{
			get
			{
				return descError;
			}
			set
			{
				descError = value;
				OnPropertyChanged(nameof(DescError));
			}
		}

		private string descValidText;
		public string DescValidText
		{
			get
			{
				return descValidText;
			}
			set
			{
				descValidText = value;
				OnPropertyChanged(nameof(DescValidText));
			}
		}

		private bool descValid;
		public bool DescValid
		{
			get
			{
				return descValid;
			}
			set
			{
				descValid = value;
				OnPropertyChanged(nameof(DescValid));
			}
		}

		public Action<string> ValidateDesc
		{
			get
			{
				return DoValidateDesc;
			}
		}

		/// <summary>
		/// ShortDescription is limited on its raw length, spaces included, unlike the trimmed
		/// limits above.
		/// </summary>
		private const int SUMMARY_MAX_LEN = 64;

		private string shortDescription;
		public string ShortDescription
		{
			get
			{
				return shortDescription;
			}
			set
			{
				shortDescription = value;
				OnPropertyChanged(nameof(ShortDescription));
			}
		}

		private string shortDescriptionError;
		public string ShortDescriptionError
		{
			get
			{
				return shortDescriptionError;
			}
			set
			{
				shortDescriptionError = value;
				OnPropertyChanged(nameof(ShortDescriptionError));
			}
		}

		private string shortDescriptionValidText;
		public string ShortDescriptionValidText
		{
			get
			{
				return shortDescriptionValidText;
			}
			set
			{
				shortDescriptionValidText = value;
				OnPropertyChanged(nameof(ShortDescriptionValidText));
			}
		}

		private bool shortDescriptionValid;
		public bool ShortDescriptionValid
		{
			get
			{
				return shortDescriptionValid;
			}
			set
			{
				shortDescriptionValid = value;
				OnPropertyChanged(nameof(ShortDescriptionValid));
			}
		}

		public Action<string> ValidateShortDescription
		{
			get
			{
				return DoValidateShortDescription;
			}
		}

		private string coverImageUrl;
		public string CoverImageUrl
		{
			get
			{
				return coverImageUrl;
			}
			set
			{
				coverImageUrl = value;
				OnPropertyChanged(nameof(CoverImageUrl));
			}
		}

		/// <summary>
		/// True once SaveCoverImageAsync or a direct set stores any non-empty URL.
		/// </summary>
		public bool CoverImageUrlValid
		{
			get
			{
				return !string.IsNullOrEmpty(CoverImageUrl);
			}
		}

		/// <summary>
		/// PopulateImages fills this with a trailing placeholder ImageViewModel; AddImageAsync
		/// inserts new images just before it.
		/// </summary>
		public override ObservableCollection<ImageViewModel> SelectedImages { get; } = new ObservableCollection<ImageViewModel>();

		/// <summary>
		/// Exact type check, so a subclass of StudioDevicePublicInfoViewModel counts as false; when
		/// true, validation messages use key-features wording.
		/// </summary>
		public bool IsDevicePublicInfo { get { return GetType() == typeof(StudioDevicePublicInfoViewModel); } }

        public string PublicInfoHash { get; protected set; }
		#endregion

		/// <summary>
		/// Uploads the stream through DataBroker with DefaultErrorHandler; on success the blob URL
		/// becomes CoverImageUrl, and on failure the URL is unchanged and false is returned.
		/// </summary>
		public virtual async Task<bool> SaveCoverImageAsync(Stream coverImage, CancellationToken ctoken)
		{
            DataResult<Blob> blobUploadResult = await DataBroker.UploadImageAsync(coverImage, DefaultErrorHandler, ctoken);
			if (blobUploadResult.Succeeded)
			{
				CoverImageUrl = blobUploadResult.Data.Url;
				return true;
			}
            return false;
		}

		public enum ChangeSize
		{
			Large,
			Small,
			Bugfix,
			None,
		}

		/// <summary>
		/// Version numbers that may not be reused; ScanForValidVersion steps past any of them.
		/// </summary>
		public HashSet<SemVersion> UsedVersionNumbers = new HashSet<SemVersion>();

		/// <summary>
		/// Compares components one at a time from major down. Example: against published 1.3.5,
		/// version 2.0.0 gives Large, 1.4.0 gives Small, 1.3.6 gives Bugfix and 1.3.5 gives None.
		/// </summary>
		public ChangeSize GetChangeSize()
		{
			if (VersionNumber.Major > PublishedVersionNumber.Major)
			{
				return ChangeSize.Large;
			}
			if (VersionNumber.Minor > PublishedVersionNumber.Minor)
			{
				return ChangeSize.Small;
			}
			if (VersionNumber.Patch > PublishedVersionNumber.Patch)
			{
				return ChangeSize.Bugfix;
			}
			return ChangeSize.None;
		}

		/// <summary>
		/// Rebuilds VersionNumber from PublishedVersionNumber by raising the chosen component and
		/// zeroing those below, then skips used numbers. Example: published 1.3.5 with Small gives
		/// 1.4.0, or 1.4.1 if 1.4.0 is in UsedVersionNumbers. None leaves the version as it is but
		/// still notifies.
		/// </summary>
		public void ChangeVersion(ChangeSize changeSize)
		{
			switch (changeSize)
			{
				case ChangeSize.Large:
					VersionNumber.Major = PublishedVersionNumber.Major + 1;
					VersionNumber.Minor = 0;
					VersionNumber.Patch = 0;
					ScanForValidVersion();
					break;
				case ChangeSize.Small:
					VersionNumber.Major = PublishedVersionNumber.Major;
					VersionNumber.Minor = PublishedVersionNumber.Minor + 1;
					VersionNumber.Patch = 0;
					ScanForValidVersion();
					break;
				case ChangeSize.Bugfix:
					VersionNumber.Major = PublishedVersionNumber.Major;
					VersionNumber.Minor = PublishedVersionNumber.Minor;
					VersionNumber.Patch = PublishedVersionNumber.Patch + 1;
					ScanForValidVersion();
					break;
				case ChangeSize.None:
					break;
				default:
					DebugAlert.Fail("Unknown ChangeSize enum. Did you forget to add a value to the switch statement?");
					break;
			}

			OnPropertyChanged(nameof(VersionNumber));
		}

		private bool isMediaExpanded = true;

		public bool IsMediaExpanded
		{
			get {
				return isMediaExpanded;
			}
			set
			{
				isMediaExpanded = value;
				OnPropertyChanged(nameof(IsMediaExpanded));
			}
		}

		public override async Task<bool> AddImageAsync(Stream imageStream, CancellationToken ctoken)
		{
			var image = await GetImageAsync(imageStream, ctoken);
			if (image != null)
			{
				// Inserting at Count - 1 keeps the placeholder added by PopulateImages last, so
				// this needs that placeholder to be present.
				SelectedImages.Insert(SelectedImages.Count - 1, image);
				return true;
			}
			return false;
		}

		protected StudioPublicInfoViewModel() { }

		protected void SetVersion(string version, string publicVersion)
		{
            // Without a public version, or with a blank one, the published baseline is 1.0.0, so a
            // later Bugfix change gives 1.0.1.
            if (HasPublicVersion && !string.IsNullOrWhiteSpace(publicVersion))
            {
				PublishedVersionNumber = new SemVersion(publicVersion);
			}
			else
			{
				PublishedVersionNumber = new SemVersion("1.0.0");
			}
			// A new instance each time, so earlier in-place edits by ChangeVersion are discarded.
			VersionNumber = new SemVersion(version);
        }

		protected override void PopulateImages(List<string> urls)
		{
			base.PopulateImages(urls);
			// Placeholder entry at the end of the gallery.
			SelectedImages.Add(new ImageViewModel());
		}

		/// <summary>
		/// Raises only the patch number until UsedVersionNumbers no longer contains the current
		/// value. Example: 1.4.0 with 1.4.0 and 1.4.1 used ends at 1.4.2.
		/// </summary>
		protected void ScanForValidVersion()
		{
			while (UsedVersionNumbers.Contains(VersionNumber))
			{
				VersionNumber.Patch += 1;
			}
		}

		/// <summary>
		/// A null value changes nothing. Length is measured after trimming, so whitespace-only text
		/// counts as 0 and is reported as required. On success only the valid flag and valid text
		/// are set.
		/// </summary>
		private void DoValidateChangeLog(string value)
		{
			if (value != null) {
				var length = value.Trim().Length;
				if (length > CHANGELOG_LIMIT) {
					ChangeLogError = I18N.Format(I18N.CreWhatsNewTooLong,
												 CHANGELOG_LIMIT);
					ChangeLogValid = false;
				} else if (length <= 0) {
					ChangeLogError = I18N.String(I18N.CreWhatsNewRequired);
					ChangeLogValid = false;
				} else {
					ChangeLogValid = true;
					ChangeLogValidText = I18N.Format(I18N.CreWhatsNewValid,
												length,
												CHANGELOG_LIMIT);
				}
			}
		}

		/// <summary>
		/// Splits on commas and trims each entry, then checks in order: entry count, total trimmed
		/// length, forbidden words, and exact duplicates. Example: "a, b, a" becomes a, b, a and
		/// fails as not unique; an empty string gives one empty entry and passes the count, length
		/// and duplicate checks.
		/// </summary>
		private void DoValidateKeywords(string value)
		{
			if (value != null) {
				var keywords = value.Split(',');
				for (int i = 0; i < keywords.Length; ++i) {
					keywords[i] = keywords[i].Trim();
				}
				if (keywords.Length > KEYWORD_LIMIT) {
					KeywordsError = I18N.Format(I18N.CreKeywordsTooMany,
												KEYWORD_LIMIT);
					KeywordsValid = false;
				} else {
					int wordsLen = 0;
					foreach (var keyword in keywords) {
						wordsLen += keyword.Trim().Length;
					}
					if (wordsLen > KEYWORD_MAX_CHARS) {
						KeywordsError = I18N.Format(I18N.CreKeywordsTooLong,
													KEYWORD_MAX_CHARS);
						KeywordsValid = false;
					} else {
						// Checks the whole original string, not the split entries.
						var error = Validation.ValidateContainsNoForbiddenWords(value, false);
						if (error != null) {
							KeywordsError = I18N.Format(I18N.CreKeywordsInvalidWord, error);
							KeywordsValid = false;
						} else if (keywords.GroupBy(k => k).Any(c => c.Count() > 1)) {
							KeywordsValid = false;
							KeywordsError = I18N.String(I18N.CreKeywordsMustBeUnique);
						} else {
							KeywordsValid = true;
							KeywordsValidText = I18N.Format(I18N.CreKeywordsValid,
															keywords.Length,
															KEYWORD_LIMIT);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same null and trimming rules as the change log, with the 16000 limit; IsDevicePublicInfo
		/// picks key-features wording for the error texts.
		/// </summary>
		private void DoValidateDesc(string value)
		{
			if (value != null) {
				var length = value.Trim().Length;
				if (length > DESC_MAX_LEN) {
					DescError = IsDevicePublicInfo
								? I18N.Format(I18N.CreKeyFeaturesTooLong,
											  DESC_MAX_LEN)
								: I18N.Format(I18N.CreDescriptionTooLong,
											  DESC_MAX_LEN);
					DescValid = false;
				} else if (length == 0)
				{
					DescError = IsDevicePublicInfo
								? I18N.String(I18N.CreKeyFeaturesRequired)
								: I18N.String(I18N.CreDescriptionRequired);
					DescValid = false;
				} else {
					DescValid = true;
					DescValidText = IsDevicePublicInfo
									? I18N.Format(I18N.CreKeyFeaturesValid,
												  length,
												  DESC_MAX_LEN)
									: I18N.Format(I18N.CreKeyFeaturesValid,
												  length,
												  DESC_MAX_LEN);
				}
			}
		}

		/// <summary>
		/// Uses the untrimmed length, so leading or trailing spaces count toward 64 and a single
		/// space is not empty; forbidden words are checked only when the length is in range.
		/// </summary>
		private void DoValidateShortDescription(string value)
		{
			if (value != null) {
				var length = value.Length;
				if (length > SUMMARY_MAX_LEN) {
					ShortDescriptionError =
						I18N.Format(I18N.AcrSummaryTooLong,
									SUMMARY_MAX_LEN);
					ShortDescriptionValid = false;
				} else if (length == 0) {
					ShortDescriptionError =
						I18N.String(I18N.AcrSummaryTooShort);
					ShortDescriptionValid = false;
				} else {
					var error = Validation.ValidateContainsNoForbiddenWords(
						value, true);
					if (error != null) {
						ShortDescriptionError =
							I18N.Format(I18N.AcrSummaryInvalidContent, error);
						ShortDescriptionValid = false;
					} else {
						ShortDescriptionValid = true;
						ShortDescriptionValidText =
							I18N.Format(I18N.AcrSummaryValid,
										length,
										SUMMARY_MAX_LEN);

					}
				}
			}
		}
	}
}

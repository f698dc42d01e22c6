/*
 * Edits the public catalog information of a studio soft device named at construction.
 * RefreshInternalAsync loads the details and version history from the client, records the newest
 * production version and the public-info hash, then PopulateFrom copies the model into bindable
 * properties. ValidatePublicInfo checks fields in a fixed order and stops at the first failure,
 * putting its message in ErrorSummary. SaveAsync uploads any pending icon, builds a model with
 * ToModel, saves it, and reloads the details when StudioUtil.UpdateHash reports a change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using System.IO;
using Talratix.ViewModel;
using System.Collections.ObjectModel;

namespace Talratix.ViewModel
{
	class StudioDevicePublicInfoViewModel2 : StudioPublicInfoViewModel
	{
		private bool showShowroomLink;
		public bool ShowShowroomLink
		{
			get { return showShowroomLink; }
			set
			{
				showShowroomLink = value;
				OnPropertyChanged();
			}
		}

		private string driverAppId;
		public string DriverAppId
		{
			get { return driverAppId; }
			set
			{
				driverAppId = value;
				OnPropertyChanged();
			}
		}

		private string driverAppIdError;
		public string DriverAppIdError
		{
			get { return driverAppIdError; }
			set
			{
				driverAppIdError = value;
				OnPropertyChanged();
			}
		}

		private string driverAppIdValidText;
		public string DriverAppIdValidText
		{
			get { return driverAppIdValidText; }
			set
			{
				driverAppIdValidText = value;
				OnPropertyChanged();
			}
		}

		private bool driverAppIdValid = true;
		public bool DriverAppIdValid
		{
			get { return driverAppIdValid; }
			set
			{
				driverAppIdValid = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Exposes the validator as a delegate. ValidatePublicInfo calls it through this property
		/// too.
		/// </summary>
		public Action<string> ValidateDriverAppId
		{
			get { return DoValidateDriverAppId; }
		}

		public string Protocol
		{
			// Depends on ProtocolId, which is only set by RefreshInternalAsync.
			get { return ProtocolConfig.For(ProtocolId).DisplayName; }
		}

		public string Name { get; set; }

		/// <summary>
		/// ValidatePublicInfo reads the IsValid of Manufacturer and Model as it stands and does not
		/// re-validate them.
		/// </summary>
		public BaseStringVM Manufacturer { get; } = new NormalizedStringVM();
		public BaseStringVM Model { get; } = new NormalizedStringVM();
		private string modelNumber;
		public string ModelNumber
		{
			get { return modelNumber; }
			set
			{
				modelNumber = value;
				OnPropertyChanged();
			}
		}

		#region Connection Instructions
		/// <summary>
		/// Counted on trimmed text. For example, 2,010 characters that include 10 surrounding
		/// spaces trim to 2,000 and pass.
		/// </summary>
		private const int CONNECT_INST_LIMIT = 2000;

		private string connectionInstructions;
		public string ConnectionInstructions
		{
			get { return connectionInstructions; }
			set
			{
				connectionInstructions = value;
				OnPropertyChanged();
			}
		}

		private string connectionInstructionsError;
		public string ConnectionInstructionsError
		{
			get { return connectionInstructionsError; }
			set
			{
				connectionInstructionsError = value;
				OnPropertyChanged();
			}
		}

		private string connectionInstructionsValidText;
		public string ConnectionInstructionsValidText
		{
			get { return connectionInstructionsValidText; }
			set
			{
				connectionInstructionsValidText = value;
				OnPropertyChanged();
			}
		}

		bool connectionInstructionsValid = true;
		public bool ConnectionInstructionsValid
		{
			get { return connectionInstructionsValid; }
			set
			{
				connectionInstructionsValid = value;
				OnPropertyChanged();
			}
		}

		public Action<string> ValidateConnectionInstructions
		{
			get { return DoValidateConnectionInstructions; }
		}
		#endregion

		#region Disconnection Instructions
		private const int DISCONNECT_INST_LIMIT = 2000;

		private string disconnectionInstructions;
		public string DisconnectionInstructions
		{
			get { return disconnectionInstructions; }
			set
			{
				disconnectionInstructions = value;
				OnPropertyChanged();
			}
		}

		private string disconnectionInstructionsError;
		public string DisconnectionInstructionsError
		{
			get { return disconnectionInstructionsError; }
			set
			{
				disconnectionInstructionsError = value;
				OnPropertyChanged();
			}
		}

		private string disconnectionInstructionsValidText;
		public string DisconnectionInstructionsValidText
		{
			get { return disconnectionInstructionsValidText; }
			set
			{
				disconnectionInstructionsValidText = value;
				OnPropertyChanged();
			}
		}

		bool disconnectionInstructionsValid = true;
		public bool DisconnectionInstructionsValid
		{
			get { return disconnectionInstructionsValid; }
			set
			{
				disconnectionInstructionsValid = value;
				OnPropertyChanged();
			}
		}

		public Action<string> ValidateDisconnectionInstructions
		{
			get { return DoValidateDisconnectionInstructions; }
		}
		#endregion

		private string iconurl;
		public string IconUrl
		{
			get { return iconurl; }

			set
			{
				iconurl = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Checks only that a URL is present, not its form.
		/// </summary>
		public bool IconUrlValid
		{
			get { return !String.IsNullOrEmpty(IconUrl); }
		}

		public string IconSourceUrl { get; set; }

		private double iconScale;
		public double IconScale
		{
			get { return iconScale; }
			set
			{
				iconScale = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Pending icon upload. SaveIconAsync disposes and clears it only after a successful
		/// upload, so after a failure the stream stays for the next save.
		/// </summary>
		private Stream iconSource;
		public Stream IconSource
		{
			get { return iconSource; }
			set
			{
				iconSource = value;
				OnPropertyChanged();
			}
		}

		private bool breaksCompatibility;
		public bool BreaksCompatibility
		{
			get { return breaksCompatibility; }
			set
			{
				breaksCompatibility = value;
				OnPropertyChanged();
			}
		}

		public override bool HasPublicVersion { get; protected set; }
		public override ObservableCollection<Attachment> SelectedTextFiles { get; } = new ObservableCollection<Attachment>();
		public string ProtocolId { get; private set; }
		public StudioSoftDevicePublicInfo PublicInfo { get; private set; }
		/// <summary>
		/// Set in RefreshInternalAsync before PopulateFrom passes it to SetVersion; that order is
		/// required.
		/// </summary>
		private string LatestPublicVersion { get; set; }

		private ISoftDevicePublicInfoClient Client;

		private ObservableCollection<DdeHostnameHolder> hostnames = new ObservableCollection<DdeHostnameHolder>();
		public ObservableCollection<DdeHostnameHolder> Hostnames
		{
			get { return hostnames; }
			private set
			{
				hostnames = value;
				OnPropertyChanged();
			}
		}

		private bool showHostnames;
		public bool ShowHostnames
		{
			get { return showHostnames; }
			private set
			{
				showHostnames = value;
				OnPropertyChanged();
			}
		}

		private AsyncLock eventLock = new AsyncLock();

		public StudioDevicePublicInfoViewModel2(string name, ISoftDevicePublicInfoClient client)
		{
			this.Client = client;
			Name = name;
		}

		protected async override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
		{
			// The base initialization runs only if this refresh succeeded.
			if (!await RefreshInternalAsync(cancellationToken, false))
			{
				return false;
			}

			return await base.InitInternalAsync(cancellationToken);
		}

		protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
		{
			// On failure it returns false before any property is changed.
			var result = await Client.GetSoftDeviceDetailsAsync(Name, cancellationToken);
			if (!result.Succeeded)
			{
				return false;
			}
			var detail = result.Data;

			HasPublicVersion = detail.HasPublicVersion;
			PublicInfo = detail.PublicInfo;
			ProtocolId = detail.ProtocolId;

			// Every history entry is recorded, including abandoned or empty versions, so
			// ValidateVersion rejects reusing any of them.
			UsedVersionNumbers.Clear();
			var latestVersion = new SemVersion();
			foreach (var v in detail.VersionHistory)
			{
				var sv = new SemVersion(v.Version);
				UsedVersionNumbers.Add(sv);
				// Only non-empty versions with status "production" are candidates, and the highest
				// by CompareTo wins. For example, 1.0.0 production, 1.2.0 beta and 1.1.0
				// production give 1.1.0.
				if (!String.IsNullOrEmpty(v.Version) && v.ReleaseStatus != "abandoned"
				   && (v.ReleaseStatus == "production") && latestVersion.CompareTo(sv) < 0)
				{
					latestVersion = sv;
				}
			}
			// With no production version this is the default SemVersion's string.
			LatestPublicVersion = latestVersion.ToString();

			var studioDeviceResult = await Client.GetStudioSoftDeviceAsync(Name);
			PublicInfoHash = studioDeviceResult.PublicInfoHashCode;

			// PopulateFrom needs ProtocolId and LatestPublicVersion, which are both set above.
			PopulateFrom(PublicInfo);

			return await base.RefreshInternalAsync(cancellationToken, force);
		}

		/// <summary>
		/// No live observation; it reports success at once.
		/// </summary>
		protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
		{
			return Task.FromResult(true);
		}

		protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
		{
			return Task.FromResult(true);
		}

		public override async Task<bool> SaveCoverImageAsync(Stream coverImage, CancellationToken ctoken)
		{
			var res = await Client.UploadImageAsync(coverImage, ctoken);
			if (res.Succeeded)
			{
				CoverImageUrl = res.Data.Url;
				return true;
			}

			return false;
		}

		public override async Task<bool> AddTextFileAsync(string fileName, Stream fileTextstream, CancellationToken ctoken)
		{
			var res = await Client.UploadBlobAsync(fileTextstream, ctoken);
			if (res.Succeeded)
			{
				var blob = res.Data;
				// The upload happens before the count check. At MAX_TEXT_FILE_COUNT the blob is
				// uploaded but not attached, and false is returned.
				if (SelectedTextFiles.Count < MAX_TEXT_FILE_COUNT)
				{
					SelectedTextFiles.Add(new Attachment(fileName, "text", blob.Url));
					return true;
				}
			}

			return false;
		}


		public override async Task<ImageViewModel> GetImageAsync(Stream imageStream, CancellationToken ctoken)
		{
			var res = await Client.UploadImageAsync(imageStream, ctoken);
			if (res.Succeeded)
			{
				var blob = res.Data;

				// Returns null on upload failure, on a URL already in SelectedImages, or at
				// MAX_IMAGE_COUNT. The returned view model is not added to SelectedImages here.
				if (SelectedImages.Count(i => i.URL == blob.Url) == 0 && SelectedImages.Count < MAX_IMAGE_COUNT)
				{
					return new ImageViewModel() { URL = blob.Url };
				}
			}

			return null;
		}

		private async Task<bool> SaveIconAsync(CancellationToken ctoken)
		{
			var success = true;

			// With no pending stream the icon step counts as successful.
			if (IconSource != null)
			{
				var res = await Client.UploadImageAsync(IconSource, ctoken);
				success = res.Succeeded;
				if (success)
				{
					IconSourceUrl = res.Data.Url;
					IconSource.Dispose();
					IconSource = null;
				}
			}

			return success;
		}

		public bool ValidatePublicInfo()
		{
			// Cleared first so that a full pass leaves it null.
			ErrorSummary = null;

			ValidateVersion(VersionNumber);
			if (!VersionNumberValid)
			{
				ErrorSummary = I18N.String(I18N.DcrVersionInvalid);
				return false;
			}

			// The change log is required only once a public version exists, which matches ToModel
			// writing WhatsNew only in that case.
			if (HasPublicVersion)
			{
				ValidateChangeLog(ChangeLog);
				if (!ChangeLogValid)
				{
					ErrorSummary = I18N.String(I18N.DcrWhatsNewInvalid);
					return false;
				}
			}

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

			ValidateShortDescription(ShortDescription);
			if (!ShortDescriptionValid)
			{
				ErrorSummary = I18N.Format(I18N.DcrShortDescInvalid, ShortDescriptionError);
				return false;
			}

			ValidateDesc(Desc);
			if (!DescValid)
			{
				ErrorSummary = I18N.String(I18N.DcrDescInvalid);
				return false;
			}

			ValidateKeywords(Keywords);
			if (!KeywordsValid)
			{
				ErrorSummary = I18N.String(I18N.DcrKeywordsInvalid);
				return false;
			}

			if (String.IsNullOrWhiteSpace(CoverImageUrl))
			{
				ErrorSummary = I18N.String(I18N.DcrCoverImageRequired);
				return false;
			}

			// The driver app id is required only when the protocol's showroom shows the link.
			if (ProtocolConfig.For(ProtocolId).Showroom.ShowShowroomLink)
			{
				ValidateDriverAppId(DriverAppId);
				if (!DriverAppIdValid)
				{
					ErrorSummary = ProtocolConfig.For(ProtocolId).Showroom.ShowroomLinkInvalidSummary;
					return false;
				}
			}

			ValidateConnectionInstructions(ConnectionInstructions);
			if (!ConnectionInstructionsValid)
			{
				ErrorSummary = I18N.String(I18N.DcrConnectionInstrInvalid);
				return false;
			}

			ValidateDisconnectionInstructions(DisconnectionInstructions);
			if (!DisconnectionInstructionsValid)
			{
				ErrorSummary = I18N.String(I18N.DcrDisconnectionInstrInvalid);
				return false;
			}

			return true;
		}

		public void AddHostname()
		{
			// Adds a blank holder, which ToModel skips until a hostname is entered.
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
		/// forPublish is not read. A failed save reports CloudError true, and a success returns
		/// all flags at their defaults.
		/// </summary>
		public async Task<PublicInfoSaveResult> SaveAsync(bool forPublish, CancellationToken ctoken)
		{
			// Does not call ValidatePublicInfo itself.
			if (!await SaveInternalAsync(ctoken))
			{
				return new PublicInfoSaveResult() { CloudError = true };
			}

			return new PublicInfoSaveResult();
		}

		private StudioSoftDevicePublicInfo ToModel()
		{
			// Uses only Major, Minor and Patch, for example "1.4.2".
			var pi = new StudioSoftDevicePublicInfo()
			{
				Version = String.Format("{0}.{1}.{2}", VersionNumber.Major, VersionNumber.Minor, VersionNumber.Patch),
				ImageURIs = GetImages(),
			};

			pi.Manufacturer = Manufacturer.Value;
			pi.Model = Model.Value;
			pi.IconURI = IconUrl;
			pi.IconSourceURI = IconSourceUrl;
			pi.IconScale = IconScale;
			pi.CoverImageURI = CoverImageUrl;
			if (ProtocolConfig.For(ProtocolId).Showroom.ShowShowroomLink)
			{
				pi.DriverAppId = DriverAppId?.Trim();
			}
			pi.Description = Desc.Trim();
			pi.Summary = ShortDescription;
			pi.Category = SelectedCategory;

			// Splits on commas, drops blank pieces and trims the rest; for example " a, ,b " gives
			// ["a", "b"].
			var ks = new List<string>(Keywords.Split(','));
			var keywords = new List<string>();
			foreach(var k in ks)
			{
				if(!String.IsNullOrWhiteSpace(k))
				{
					keywords.Add(k.Trim());
				}
			}

			pi.Keywords = keywords;

			// Blank hostnames are dropped; the others are kept without trimming.
			var hostnames = new List<string>();
			foreach (var hostname in Hostnames)
			{
				if (!String.IsNullOrWhiteSpace(hostname.Hostname))
				{
					hostnames.Add(hostname.Hostname);
				}
			}

			pi.HostNames = hostnames;
			pi.Attachments = SelectedTextFiles.ToList();

			if (HasPublicVersion)
			{
				pi.WhatsNew = ChangeLog.Trim();
				pi.Version = String.Format("{0}.{1}.{2}", VersionNumber.Major, VersionNumber.Minor, VersionNumber.Patch);
			}

			pi.ConnectionInstructions = ConnectionInstructions?.Trim();
			pi.DisconnectionInstructions = DisconnectionInstructions?.Trim();
			pi.BreaksCompat = BreaksCompatibility;

			pi.ModelNumber = this.ModelNumber;

			return pi;
		}

		public override string ToString()
		{
			var pi = ToModel();
			return pi.ToString();
		}

		private async Task<bool> SaveInternalAsync(CancellationToken ctoken)
		{
			try
			{
				// Saving stays true for the whole save; the finally block resets it on failure or
				// exception as well.
				Saving = true;
				// The icon is uploaded first so that IconSourceUrl is set before ToModel reads it.
				if (!await SaveIconAsync(ctoken))
				{
					return false;
				}

				var pi = ToModel();

				var res = await Client.SaveSoftDevicePublicInfoAsync(Name, pi, ctoken);
				if (!res.Succeeded)
				{
					return false;
				}

				// Item2 becomes the stored hash. When Item1 is true the details are fetched again
				// and repopulated.
				var result = StudioUtil.UpdateHash(PublicInfoHash, res.Data.PublicInfoHashCode, false, true);
				PublicInfoHash = result.Item2;
				if (result.Item1)
				{
					await PopulateFromDetailsAsync(ctoken);
				}

				// Stores the saved model's string form, the same form PopulateFrom stores and
				// ToString returns.
				OriginalInfo = pi.ToString();

				return true;
			}
			finally
			{
				Saving = false;
			}
		}

		public async Task<ShowroomDeviceDetailViewModel> GetCatalogItemAsync(string releaseStatus, CancellationToken ctoken)
		{
			var item = new ShowroomDeviceDetailViewModel(Name, releaseStatus, null);

			// Returns null when the catalog item fails to initialize.
			if (!await item.InitAsync(ctoken))
			{
				return null;
			}

			return item;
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
					return;
				}
				else
				{
					DriverAppIdValid = true;
					return;
				}
			}
			DriverAppIdValid = false;
			DriverAppIdError = I18N.String(I18N.DcrAndroidPackageNameRequired);
		}

		private void ValidateVersion(SemVersion value)
		{
			if (value == null)
			{
				DebugAlert.Fail("version should never be null");
			}
			// Only rejects version numbers already in the history; it does not compare against
			// LatestPublicVersion.
			VersionNumberValid = !UsedVersionNumbers.Contains(value);
		}

		private void DoValidateConnectionInstructions(string value)
		{
			// A null value leaves validity and texts as they were, which is true until a check
			// fails. A later valid result does not clear ConnectionInstructionsError.
			if (value != null)
			{
				var len = value.Trim().Length;
				// 2,001 trimmed characters fail and 2,000 pass, since the test is strictly greater
				// than.
				if (len > CONNECT_INST_LIMIT)
				{
					ConnectionInstructionsError = I18N.Format(I18N.DcrConnectionInstrTooLong, CONNECT_INST_LIMIT);
					ConnectionInstructionsValid = false;
					return;
				}
				else
				{
					ConnectionInstructionsValid = true;
					ConnectionInstructionsValidText = I18N.Format(I18N.DcrConnectionInstrValid, len, CONNECT_INST_LIMIT);
				}
			}
		}

		/// <summary>
		/// Same rules as the connection instructions, using DISCONNECT_INST_LIMIT.
		/// </summary>
		private void DoValidateDisconnectionInstructions(string value)
		{
			if (value != null)
			{
				var len = value.Trim().Length;
				if (len > DISCONNECT_INST_LIMIT)
				{
					DisconnectionInstructionsError = I18N.Format(I18N.DcrDisconnectionInstrTooLong, DISCONNECT_INST_LIMIT);
					DisconnectionInstructionsValid = false;
					return;
				}
				else
				{
					DisconnectionInstructionsValid = true;
					DisconnectionInstructionsValidText = I18N.Format(I18N.DcrDisconnectionInstrValid, len, DISCONNECT_INST_LIMIT);
				}
			}
		}

		private void PopulateFrom(StudioSoftDevicePublicInfo info)
		{
			VersionNumber = new SemVersion(info.Version);

			Desc = info.Description;
			ShortDescription = info.Summary;
			// Joins with commas, for example ["a", "b"] gives "a,b". The empty case is handled
			// apart because Aggregate without a seed throws on an empty sequence.
			Keywords = info.Keywords.Count > 0 ? info.Keywords.Aggregate((agg, item) => agg + "," + item) : "";
			ShowShowroomLink = ProtocolConfig.For(ProtocolId).Showroom.ShowShowroomLink;
			if (ShowShowroomLink)
			{
				DriverAppId = info.DriverAppId;
			}
			else
			{
				// Cleared when the protocol hides the link. ToModel writes DriverAppId only when
				// the link is shown.
				DriverAppId = string.Empty;
			}

			var protocolConfig = ProtocolConfig.For(ProtocolId);
			var showroom = protocolConfig.Showroom;

			ShowHostnames = showroom.HasHostnames;
			// The collections are cleared and refilled in place, so the same instances stay bound.
			Hostnames.Clear();
			foreach (var source in info.HostNames)
			{
				Hostnames.Add(new DdeHostnameHolder(source));
			}

			SelectedTextFiles.Clear();
			foreach (var attachment in info.Attachments)
			{
				SelectedTextFiles.Add(attachment);
			}

			Categories.Clear();
			foreach (var cat in info.Categories)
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

			// Given the stored version and the newest production version from the last refresh.
			SetVersion(info.Version, LatestPublicVersion);
			ChangeLog = info.WhatsNew;

			Manufacturer.Value = info.Manufacturer;
			Model.Value = info.Model;
			ModelNumber = info.ModelNumber;
			ConnectionInstructions = info.ConnectionInstructions;
			DisconnectionInstructions = info.DisconnectionInstructions;

			// The snapshot is taken after every field is filled; then one notification covers all
			// properties.
			OriginalInfo = info.ToString();
			OnAllPropertiesChanged();
		}

		private async Task<bool> PopulateFromDetailsAsync(CancellationToken ctoken)
		{
			var result = await Client.GetSoftDeviceDetailsAsync(Name, ctoken);
			if (result.Succeeded)
			{
				// Overwrites the existing PublicInfo object through a JSON round trip, so the same
				// instance carries the new data before the fields are repopulated.
				PublicInfo.FromJson(result.Data.PublicInfo.ToJson());
				PopulateFrom(result.Data.PublicInfo);
			}
			return result.Succeeded;
		}

		private async Task UpdateEventTimestampAsync(StudioSoftDevice softDevice, CancellationToken ctoken, bool forceReload = false)
		{
			// update hash, don't validate new hash because
			// saving could change the hash
			var res = StudioUtil.UpdateHash(PublicInfoHash, softDevice.PublicInfoHashCode, true, Saving);
			PublicInfoHash = res.Item2;
			// forceReload fetches the details even when UpdateHash reports no change.
			if (res.Item1 || forceReload)
			{
				await PopulateFromDetailsAsync(ctoken);
			}
		}
	}

}

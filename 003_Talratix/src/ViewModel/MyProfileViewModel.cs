/*
 * Loads the signed-in user's public profile into editable name and bio holders and icon URLs, then
 * writes edits back through DataBroker. InitInternalAsync must succeed first, because both save
 * methods copy from publicInfo, which is only set there. SaveProfileAsync sends the name, bio and
 * icon source on a copy of publicInfo. On success it adopts that copy and the icon URL the server
 * returns. SaveEditIconAsync uploads an image, then saves only the new icon source.
 */
using Talratix.Cloud;
using Talratix.Model;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
	class MyProfileViewModel : ConnectedViewModel
	{
		UserPublicInfo publicInfo;

		public string Name
		{
			get
			{
				return Util.GetPublicUserDisplayName(FullNameHolder.Value);
			}
		}
		public bool UpdateButtonEnabled
		{
			get
			{
				// This is only as current as the holders' last validation, so call ValidateFields
				// before reading it.
				return FullNameHolder.IsValid && BioHolder.IsValid;
			}
		}
		public UserBioViewModel BioHolder { get; set; } = new UserBioViewModel();
		public FullNameViewModel FullNameHolder { get; set; } = new FullNameViewModel();
		private string iconUrl;
		public string IconUrl
		{
			get
			{
				return iconUrl;
			}
			set
			 {
				iconUrl = value;
				OnPropertyChanged(nameof(IconUrl));
			}
		}
		public string IconSourceUrl { get; private set; }
		public string Email { get { return AppContext.CurrentUserEmail; } }
		private string locationError;

		public string LocationError
		{
			get { return locationError; }
			set { locationError = value;
				OnPropertyChanged(nameof(LocationError));
				// HasLocationError is derived from LocationError and has no setter of its own, so
				// it is notified here to keep bindings on it in step.
				OnPropertyChanged(nameof(HasLocationError));
			}
		}
		public bool HasLocationError
		{
			get
			{
				return !string.IsNullOrEmpty(LocationError);
			}
		}

		private bool savingIcon;
		public bool SavingIcon
		{
			get { return savingIcon; }
			set { savingIcon = value;
				OnPropertyChanged(nameof(SavingIcon));
			}
		}
		public string PhoneVerificationCode { get; set; }

		internal void DisplayError(string v)
		{
			SetError(new Exception(v));
		}

		private bool isEditing;
		public bool IsEditing
		{
			get {  return isEditing; }
			set { isEditing = value;
				OnPropertyChanged(nameof(IsEditing));
			}
		}

		/// <summary>
		/// Either DefaultErrorHandler or the handler passed to the constructor; every DataBroker
		/// call in this class receives it.
		/// </summary>
		DataBroker.OnErrorHandler ErrorHandler;

		public MyProfileViewModel() : base()
		{
			ErrorHandler = DefaultErrorHandler;
		}

		public MyProfileViewModel(DataBroker.OnErrorHandler errorHandler) : base()
		{
			ErrorHandler = errorHandler;
		}

        protected async override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
		{
			// On failure, no field is touched and the previous values remain.
			DataResult<UserPublicInfo> result = await DataBroker.UsersGetUserPublicInfoAsync(AppContext.CurrentUserUsername, count: null, onError: ErrorHandler, ctoken: cancellationToken);
            if (result.Succeeded)
			{
				publicInfo = result.Data;
				FullNameHolder.Value = publicInfo.FullName;
				BioHolder.Value = publicInfo.Bio;
				IconUrl = publicInfo.IconURI;
				IconSourceUrl = publicInfo.IconSourceURI;
			}
			return result.Succeeded;
		}

		public void BeginEdit()
		{
			IsEditing = true;
		}

		public async Task<bool> SaveProfileAsync(CancellationToken ctoken)
		{
			var copyForEdit = publicInfo.GetCopyForEdit();
			copyForEdit.FullName = FullNameHolder.Value;
			copyForEdit.Bio = BioHolder.Value;
			// IconSourceUrl may already hold a new upload from SaveEditIconAsync, so it is saved
			// along with the text edits.
			copyForEdit.IconSourceURI = IconSourceUrl;

			var result = await DataBroker.UpdateUserPublicInfoAsync(AppContext.CurrentUserUsername, copyForEdit, ErrorHandler, ctoken);
			if (result.Succeeded)
			{
				IconUrl = result.Data;
				// Later edits and cancels start from the saved values rather than the ones first
				// loaded.
				publicInfo = copyForEdit;
			}

			return result.Succeeded;
		}

		public async Task<bool> CancelEditAsync(CancellationToken ctoken)
		{
			IsEditing = false;
			// The return value is whatever the base InitAsync reports.
			return await InitAsync(ctoken);
		}

		public async Task<bool> SaveEditIconAsync(Stream icon, CancellationToken ctoken)
		{
			try
			{
				SavingIcon = true;
				DataResult<Blob> result = await DataBroker.UploadImageAsync(icon, ErrorHandler, ctoken);
				if (!result.Succeeded)
				{
					return false;
				}

				// This is set before the profile save, so it keeps the new upload URL even if that
				// save fails.
				IconSourceUrl = result.Data.Url;

				var copyForEdit = publicInfo.GetCopyForEdit();
				copyForEdit.IconSourceURI = IconSourceUrl;

				var saveResult = await DataBroker.UpdateUserPublicInfoAsync(AppContext.CurrentUserUsername, copyForEdit, ErrorHandler, ctoken);
				if (saveResult.Succeeded)
				{
					IconUrl = saveResult.Data;
				}

				return saveResult.Succeeded;
			}
			finally
			{
				// Runs on the early return and on exceptions too, so the busy flag never stays
				// set.
				SavingIcon = false;
			}
		}

		public void ValidateFields()
		{
			// Each holder validates its own current value, which refreshes the IsValid flags
			// behind UpdateButtonEnabled.
			FullNameHolder.Validate(FullNameHolder.Value);
			BioHolder.Validate(BioHolder.Value);
		}
	}
}

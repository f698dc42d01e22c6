/*
 * Backs the dialog for creating or editing a maker wanted request for a device. Every constructor
 * chains to the parameterless one, which builds the manufacturer, model and cover image sub-models
 * and subscribes to their changes. The discovered-device and argument constructors prefill fields.
 * The editing constructor only switches state and locks the device boxes, and InitInternalAsync
 * copies in the edited values later. PostRequestAsync checks the note pair, then either checks the
 * name and creates the request or edits it by its stored name, posting the note separately when
 * editing.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel
{
	class MakerWantedViewModel : ConnectedViewModel
	{
		public enum DialogState
		{
			CreateNewRequest,
			EditExistingRequest
		}

		DialogState state = DialogState.CreateNewRequest;
		/// <summary>
		/// Also re-raises PrimaryButtonEnabled, because the state decides whether
		/// ValidateTextFields runs its checks.
		/// </summary>
		public DialogState State { get { return state; } set { state = value; OnPropertyChanged("State"); OnPropertyChanged("PrimaryButtonEnabled"); } }

		public bool ProductUrlBoxEnabled { get { return productUrlBoxEnabled; } set { productUrlBoxEnabled = value; OnPropertyChanged("ProductUrlBoxEnabled"); } }
		public bool ModelBoxEnabled { get { return modelBoxEnabled; } set { modelBoxEnabled = value; OnPropertyChanged("ModelBoxEnabled"); } }
		public bool ManufacturerBoxEnabled { get { return manufacturerBoxEnabled; } set { manufacturerBoxEnabled = value; OnPropertyChanged("ManufacturerBoxEnabled"); } }

		bool productUrlBoxEnabled = true;
		bool modelBoxEnabled = true;
		bool manufacturerBoxEnabled = true;

		/// <summary>
		/// Reading this runs ValidateTextFields, so each read re-validates every field and updates
		/// their error texts as a side effect.
		/// </summary>
		public bool PrimaryButtonEnabled { get { return ValidateTextFields() && CoverImageValid; } }

		public bool CanSumbitRequest { get { return NameValid && DescValid && NoteTitle.IsValid && NoteMessage.IsValid && CoverImageValid; } }

		public string Name
		{
			// Derived on each read from the manufacturer and model values, so it is never stored
			// and changes whenever either sub-model changes.
			get { return SoftDevice.ComposeName(DeviceManufacturer.Value, DeviceModel.Value); }
		}

		string nameError;
		public string NameError {
			get {
				return nameError;
			}
			set {
				nameError = value;
				OnPropertyChanged("NameError");
			}
		}

		bool nameValid = true;
		public bool NameValid {
			get {
				return nameValid;
			}
			set {
				nameValid = value;
				OnPropertyChanged("NameValid");
			}
		}
		/// <summary>
		/// DoValidateName ignores its argument and validates the current manufacturer and model
		/// pair instead.
		/// </summary>
		public Action<string> ValidateName => DoValidateName;

		string description;
		public string Description {
			get {
				return description;
			}
			set {
				description = value;
				OnPropertyChanged("Description");
				OnPropertyChanged("PrimaryButtonEnabled");
			}
		}
		
		string descError;
		public string DescError { get => descError; set { descError = value; OnPropertyChanged("DescError"); } }

		bool descValid = true;
		public bool DescValid { get => descValid; set { descValid = value; OnPropertyChanged("DescValid"); } }
		public Action<string> ValidateDesc => DoValidateDesc;

		public FeatureRequestTitleViewModel NoteTitle { get; } = new FeatureRequestTitleViewModel();
		public FeatureRequestMessageViewModel NoteMessage { get; } = new FeatureRequestMessageViewModel();

		public string CoverImageUrl {
			get {
				return CoverImage.Value;
			}
			set {
				CoverImage.Value = value;
				OnPropertyChanged("CoverImageUrl");
				OnPropertyChanged("PrimaryButtonEnabled");
				OnPropertyChanged("CoverImageValid");
			}
		}
		public bool CoverImageValid => !string.IsNullOrEmpty(CoverImageUrl);

		public BaseStringVM CoverImage { get; }

		public BaseStringVM DeviceManufacturer { get; private set; }
		public BaseStringVM DeviceModel { get; private set; }
		/// <summary>
		/// Carried from the constructor or the edited request into the posted request unchanged,
		/// since no input here edits it.
		/// </summary>
		string DeviceModelNumber = null;
		/// <summary>
		/// Hardware id sent only with a new request; it stays null for the parameterless and
		/// editing constructors.
		/// </summary>
		readonly JObject hwId;

		public MakerWantedViewModel(DdiDevice discoveredDevice) : this()
		{
			DeviceManufacturer.Value = discoveredDevice.Manufacturer;
			DeviceModel.Value = discoveredDevice.Model;
			DeviceModelNumber = discoveredDevice.ModelNumber;
			hwId = discoveredDevice.HwId;
		}

		public MakerWantedViewModel(MakerWantedArgs args) : this()
		{
			DeviceManufacturer.Value = args.Manufacturer;
			DeviceModel.Value = args.Model;
			DeviceModelNumber = args.ModelNumber;
			Description = args.Desc;
			hwId = args.HwId;
		}

		/// <summary>
		/// String sub-model for manufacturer and model that reports a name input type and runs the
		/// validator it is given.
		/// </summary>
		public class NameBasedNormalizedStringVm : NormalizedStringVM
		{
			public override InputTypeEnum InputType {
				get {
					return InputTypeEnum.TextName;
				}
			}

			public NameBasedNormalizedStringVm(Action<string> nameValidator)
			{
				Validate = nameValidator;
			}
		}

		public MakerWantedViewModel()
		{
			// Both fields share ValidateName because the name is judged on the combined pair, so
			// editing either one re-checks both.
			DeviceManufacturer = new NameBasedNormalizedStringVm(ValidateName);
			DeviceModel = new NameBasedNormalizedStringVm(ValidateName);

			CoverImage = new BaseStringVM
			{
				Validate = DoValidateCoverImage
			};

			// Must run after the sub-models exist, since it attaches to their PropertyChanged
			// events.
			ListenToValidators();
		}

		readonly bool editingInShowroom = false;
		ShowroomMakerWantedDetailViewModel editedRequest;

		/// <summary>
		/// Only flags the edit; the edited request's values are loaded in InitInternalAsync, which
		/// overwrites whatever the chained constructor left.
		/// </summary>
		public MakerWantedViewModel(ShowroomMakerWantedDetailViewModel editedRequest) : this()
		{
			editingInShowroom = true;

			State = DialogState.EditExistingRequest;
			this.editedRequest = editedRequest;

			ProductUrlBoxEnabled = false;
			ModelBoxEnabled = false;
			ManufacturerBoxEnabled = false;
		}

		protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
		{
			// In edit mode, copies the request's current values into the fields; creation needs no
			// loading because the other constructors already prefilled them.
			if (editingInShowroom)
			{
				Description = editedRequest.Description;
				CoverImageUrl = editedRequest.CoverImageURI;

				DeviceManufacturer.Value = editedRequest.Manufacturer;
				DeviceModel.Value = editedRequest.Model;
				DeviceModelNumber = editedRequest.ModelNumber;

				return Task.FromResult(true);
			}
			else
			{
				return Task.FromResult(true);
			}
		}

		public async Task<bool> AddCoverImageAsync(Stream originalStream, CancellationToken ctoken)
		{
			// The URL is stored only after a successful upload, which re-raises CoverImageValid
			// and the button state; a failed upload keeps the previous image.
			var result = await DataBroker.UploadImageAsync(originalStream, DefaultErrorHandler, ctoken);
			if (result.Succeeded)
			{
				CoverImageUrl = result.Data.Url;
				return true;
			}
			return false;
		}

		public void RemoveCoverImage()
		{
			CoverImageUrl = null;
		}

		public bool ValidateTextFields()
		{
			// Null fields are validated as empty strings so that each validator sets its error
			// state rather than skipping.
			if (State == DialogState.CreateNewRequest || State == DialogState.EditExistingRequest)
			{
				ValidateName.Invoke(Name ?? "");
				ValidateDesc.Invoke(Description ?? "");
				NoteTitle.Validate.Invoke(NoteTitle.Value ?? "");
				NoteMessage.Validate.Invoke(NoteMessage.Value ?? "");
				CoverImage.Validate.Invoke(CoverImageUrl ?? "");
				return NameValid && DescValid && NoteTitle.IsValid && NoteMessage.IsValid && CoverImage.IsValid;
			}
			else
			{
				return false;
			}
		}

		public bool ValidateCoverImage()
		{
			if (!CoverImageValid)
				SetError(I18N.String(I18N.MwCoverImageRequiredError), null);
			return CoverImageValid;
		}

		public async Task<bool> PostRequestAsync(CancellationToken ctoken)
		{
			// The note title and message must be both blank or both filled; for example a title
			// with an empty message fails here before any request is sent.
			if ((string.IsNullOrWhiteSpace(NoteTitle.Value) && !string.IsNullOrWhiteSpace(NoteMessage.Value)) || (!string.IsNullOrWhiteSpace(NoteTitle.Value) && string.IsNullOrWhiteSpace(NoteMessage.Value)))
			{
				SetError(I18N.String(I18N.MwNoteNoTitleOrMessageError), null);
				return false;
			}

			var request = new MakerWantedRequest
			{
				Name = Name,
				Desc = Description,
				CoverImageURI = CoverImageUrl,

				Manufacturer = DeviceManufacturer.Value,
				Model = DeviceModel.Value,
				ModelNumber = DeviceModelNumber,
			};

			string requestName = "";

			switch (State) {
			case DialogState.CreateNewRequest:
				// A failed lookup is treated like a taken name, so both report the name-in-use
				// error.
				var result = await DataBroker.CheckMakerWantedNameAsync(Name, DefaultErrorHandler, ctoken);
				if (!result.Succeeded || result.Data.Count > 0)
				{
					SetError(I18N.Format(I18N.MwNameErrorNameInUse, Name), null);
					return false;
				}

				if (!CoverImageValid)
				{
					SetError(I18N.String(I18N.MwCoverImageRequiredError), null);
					return false;
				}

				requestName = request.Name;
				// On creation the note title and message go with the create call itself, which is
				// why the step below skips the separate post for this state.
				var postRequest = await DataBroker.CreateMakerWantedAsync(request, NoteTitle.Value, NoteMessage.Value, hwId, DefaultErrorHandler, ctoken);

				if (!postRequest.Succeeded)
					return false;
				break;

			case DialogState.EditExistingRequest:
				// Edits are addressed by the stored request name, since the name boxes are locked
				// and the composed Name is not used as the key.
				requestName = editedRequest.Name;

				var editRequest = await DataBroker.EditMakerWantedAsync(requestName, request, DefaultErrorHandler, ctoken);

				if (!editRequest.Succeeded)
					return false;

				// Updates the showroom detail in place so it shows the new description and cover
				// without a reload.
				editedRequest.UpdateWithEdits(Description, CoverImageUrl);
				break;
			}

			// A separate feature request post is made only when editing and both note fields have
			// text.
			if (State == DialogState.CreateNewRequest || string.IsNullOrWhiteSpace(NoteTitle.Value) || string.IsNullOrWhiteSpace(NoteMessage.Value))
			{
				return true;
			}

			return await SubmitFeatureRequestAsync(NoteTitle.Value, NoteMessage.Value, requestName, ctoken);
		}

		void ListenToValidators()
		{
			DeviceManufacturer.PropertyChanged += OnChildPropertyChanged;
			DeviceModel.PropertyChanged += OnChildPropertyChanged;
			NoteTitle.PropertyChanged += OnChildPropertyChanged;
			NoteMessage.PropertyChanged += OnChildPropertyChanged;
			CoverImage.PropertyChanged += OnChildPropertyChanged;
		}

		void OnChildPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Any child change can alter the composed name and field validity, so both are
			// re-raised whichever property changed.
			OnPropertyChanged("Name");
			OnPropertyChanged("PrimaryButtonEnabled");
		}


		private async Task<bool> SubmitFeatureRequestAsync(string title, string message, string name, CancellationToken ctoken)
		{
			// Builds a feature request post aimed at the soft device that the request names.
			Post post = new Post()
			{
				Title = title,
				Message = message,
				Type = "featureRequest",
				TargetName = name,
				TargetType = "softDevice"
			};

			var r = await DataBroker.CreatePostAsync(DefaultErrorHandler, post, ctoken, false);
			return r.Succeeded;
		}

		void DoValidateName(string value)
		{
			// Validity comes from the current manufacturer and model, and the results are pushed
			// onto both sub-models as well as the combined name.
			var result = Validation.ValidateSoftDeviceName(DeviceManufacturer.Value, DeviceModel.Value, null, false);
			NameValid = result.IsNameValid;
			NameError = result.NameError;

			DeviceManufacturer.IsValid = result.IsManufacturerValid;
			DeviceManufacturer.ErrorText = result.ManufacturerError;

			DeviceModel.IsValid = result.IsModelValid;
			DeviceModel.ErrorText = result.ModelError;

			OnPropertyChanged("PrimaryButtonEnabled");
		}

		void DoValidateDesc(string value)
		{
			// A null value leaves DescValid as it was, and only the button state is re-raised.
			if (value != null)
			{
				// Forbidden words are checked before length, so text that fails both reports only
				// the forbidden word.
				var matchingForbidden = Validation.ValidateContainsNoForbiddenWords(value, false);
				if (matchingForbidden != null)
				{
					DescValid = false;
					DescError = I18N.Format(I18N.MwDescForbidden, matchingForbidden);
				}
				else if (!Regex.IsMatch(value, Util.MatchAnyCharRegex(0, 1000)))
				{
					DescValid = false;
					DescError = I18N.Format(I18N.MwDescLengthError, 1000);
				}
				else
				{
					DescValid = true;
				}
			}
			OnPropertyChanged("PrimaryButtonEnabled");
		}

		void DoValidateCoverImage(string url)
		{
			// An image is required. No way around this.
			if (string.IsNullOrWhiteSpace(url))
			{
				CoverImage.IsValid = false;
				CoverImage.ErrorText = I18N.String(I18N.MwCoverImageRequiredError);
			}
			else
			{
				CoverImage.IsValid = true;
				CoverImage.ErrorText = string.Empty;
			}
		}
	}
}

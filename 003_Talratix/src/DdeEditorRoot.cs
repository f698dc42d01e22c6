/*
 * Holds the editable identity of a soft device: manufacturer and model strings that combine into
 * the device name, plus the protocol and discovery flags. The constructor takes the protocol and
 * flags from the given content. InitInternalAsync then loads the published manufacturer and model
 * from the server and runs Configure, which validates the name and decides whether the name may be
 * edited. Edits are tracked by taking a snapshot of the JSON text in StartInfoEditing, which
 * InfoHasChanges compares against and DiscardInfoChanges restores. SaveAsync validates, checks a
 * changed name with the server, then passes trimmed values to the SaveHandler delegate, which must
 * be set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

using Newtonsoft.Json.Linq;

using Talratix.Model;
using Talratix.Cloud;
using Talratix.ViewModel;

namespace Talratix
{
    class DdeEditorRoot : ConnectedViewModel
    {
        /// <summary>
        /// Keys of the JSON form that ToJson writes and FromJsonInternal reads. The discovery-flag
        /// keys sit inside the nested attrs object, not at the top level.
        /// </summary>
        public const string ProtocolIdKey = "protocolId";
        const string ReleaseStatusKey = "releaseStatus";
        public const string AttrsKey = "attrs";
        public const string IsUpnpKey = "isUpnp";
        public const string IsDnssdKey = "isDnssd";
        const string AutoDiscoverableKey = "autoDiscoverable";
        const string ConfigServiceKey = "configService";
        const string ManufacturerKey = "manufacturer";
        const string ModelKey = "model";

        /// <summary>
        /// Overall validity comes down to the name check, so the IsNameValid setter also raises the
        /// change for this property.
        /// </summary>
        public bool IsValid
        {
            get { return IsNameValid; }
        }

        public string ProtocolId { get; private set; }

        public bool IsBuiltIn
        {
            get { return ProtocolId == "com.dalvadex.builtin"; }
        }

        /// <summary>
        /// Display text comes from ProtocolConfig for the current ProtocolId, so it follows any
        /// ProtocolId loaded by FromJson.
        /// </summary>
        public string DisplayProtocol
        {
            get { return ProtocolConfig.For(ProtocolId).DisplayName; }
        }

        /// <summary>
        /// Name as last loaded or saved. Configure, StartInfoEditing and a successful SaveAsync
        /// reset it, and StopInfoEditing sets it to null. InitInternalAsync uses it to look the
        /// device up, and CheckNameAsync and SaveAsync trim it.
        /// </summary>
        public string OriginalName { get; private set; }

        public bool NameChanged
        {
            get { return Name != OriginalName; }
        }

        /// <summary>
        /// Manufacturer and Model are the editable parts of the name; the constructor forwards
        /// their change events as a change of Name.
        /// </summary>
        public BaseStringVM Manufacturer { get; } = new NormalizedStringVM();

        public BaseStringVM Model { get; } = new NormalizedStringVM();

        /// <summary>
        /// Worked out on each read from the current manufacturer and model, so it has no backing
        /// field and no setter.
        /// </summary>
        public string Name
        {
            get
            {
                return SoftDevice.ComposeName(Manufacturer.Value, Model.Value);
            }
        }

        bool isNameValid;
        public bool IsNameValid
        {
            get { return isNameValid; }
            set
            {
                isNameValid = value;
                OnPropertyChanged("IsNameValid");
                OnPropertyChanged("IsValid");
            }
        }

        /// <summary>
        /// Starts as a generic error text until ValidateName or CheckNameAsync replaces it.
        /// </summary>
        string nameErrorText = I18N.String(I18N.DdeGenericError);
        public string NameErrorText
        {
            get { return nameErrorText; }
            set
            {
                nameErrorText = value;
                OnPropertyChanged("NameErrorText");
            }
        }

        /// <summary>
        /// Returns a new delegate to ValidateName on every read. ValidateName checks the current
        /// Manufacturer and Model values and updates the error state on both fields and on the
        /// name.
        /// </summary>
        public Action<string> NameValidator
        {
            get
            {
                return new Action<string>(ValidateName);
            }
        }

        /// <summary>
        /// Serialized snapshot taken by StartInfoEditing and after a successful save; it is null
        /// while no editing session is open.
        /// </summary>
        string originalInfo = null;
        StudioSoftDevicePublicInfo publicInfo;

        /// <summary>
        /// SaveAsync calls SaveHandler with the trimmed content, the force flag, this object's
        /// error handler and the token, so the handler must be assigned before saving.
        /// </summary>
        public delegate Task<StudioResponseStatus> SaveInfoAsync(SdeInfoContent data, Boolean force, DataBroker.OnErrorHandler onError, CancellationToken ctoken);
        public SaveInfoAsync SaveHandler;

        bool allowNameEdit = true;
        public bool AllowNameEdit
        {
            get { return allowNameEdit; }
            private set
            {
                allowNameEdit = value;
                OnPropertyChanged("AllowNameEdit");
            }
        }

        public bool IsUpnp { get; private set; } = false;
        public bool IsDnssd { get; private set; } = false;
        public bool AutoDiscoverable { get; private set; } = false;
        public bool CanChangeName { get; private set; } = false;

        string nameEditBlockedReason = "";
        public string NameEditBlockedReason
        {
            get { return nameEditBlockedReason; }
            private set
            {
                nameEditBlockedReason = value;
                OnPropertyChanged("NameEditBlockedReason");
            }
        }

        /// <summary>
        /// The value is read from and written to DdeToggleStore instead of being stored in this
        /// object.
        /// </summary>
        public bool ShowAdvanced
        {
            get
            {
                return DdeToggleStore.ShowPreviewAdvanced;
            }
            private set
            {
                DdeToggleStore.ShowPreviewAdvanced = value;
                OnPropertyChanged("ShowAdvanced");
            }
        }

        HashSet<string> existingNames = new HashSet<string>();
        AsyncLock eventLock = new AsyncLock();

        /// <summary>
        /// Records the incoming name first, so later lookups and comparisons have a baseline;
        /// Manufacturer and Model are filled later by InitInternalAsync.
        /// </summary>
        public DdeEditorRoot(SdeInfoContent data)
        {
            OriginalName = data.Name;

            // Name is computed, so bindings learn that it changed only through these forwarded
            // events.
            Manufacturer.PropertyChanged += (sender, e) =>
            {
                OnPropertyChanged("Name");
            };

            Model.PropertyChanged += (sender, e) =>
            {
                OnPropertyChanged("Name");
            };

            FromData(data);
        }

        /// <summary>
        /// Fetches the device detail by OriginalName. On success it copies the published
        /// manufacturer and model and the CanChangeName permission, then Configure validates the
        /// name and sets edit permissions. On failure name editing is switched off. The success
        /// flag is returned so the caller can tell whether loading worked.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var result = await DataBroker.GetStudioSoftDeviceDetailAsync(OriginalName, DefaultErrorHandler, cancellationToken);

            if (result.Succeeded)
            {
                publicInfo = result.Data.PublicInfo;

                Manufacturer.Value = publicInfo.Manufacturer;
                Model.Value = publicInfo.Model;

                CanChangeName = result.Data.CanChangeName;

                Configure();
            }
            else
            {
                AllowNameEdit = false;
            }

            return result.Succeeded;
        }

        /// <summary>
        /// Takes a snapshot of the serialized state and makes the current name the original, so
        /// later comparisons and the server name check start from this point.
        /// </summary>
        public void StartInfoEditing()
        {
            originalInfo = ToString();
            OriginalName = Name;
        }

        public void StopInfoEditing()
        {
            originalInfo = null;
            OriginalName = null;
        }

        /// <summary>
        /// Compares serialized JSON text, so a change to manufacturer, model, protocol or any
        /// discovery flag counts. With a null snapshot, any non-null string compares unequal, so
        /// changes are reported.
        /// </summary>
        public bool InfoHasChanges()
        {
            return String.Compare(ToString(), originalInfo) != 0;
        }

        /// <summary>
        /// Steps run in order: clear errors, reject a blank name locally, run the server check only
        /// for a changed name, then call SaveHandler. On Success the saved name and snapshot become
        /// the new baseline, so InfoHasChanges returns false.
        /// </summary>
        public async Task<StudioResponseStatus> SaveAsync(CancellationToken ctoken, bool force = false)
        {
            ClearError();

            if (String.IsNullOrWhiteSpace(Name))
            {
                SetError(I18N.String(I18N.DdeSoftDeviceNeedsValidName));
                return StudioResponseStatus.Error;
            }

            // NameChanged compares untrimmed strings. CheckNameAsync then compares trimmed ones
            // and skips the server call when only whitespace differs.
            if (NameChanged)
            {
                if (!await CheckNameAsync(ctoken))
                    return StudioResponseStatus.Error;
            }

            var data = new SdeInfoContent
            {
                Name = Name.Trim(),
                OriginalName = OriginalName.Trim(),
                Manufacturer = Manufacturer.Value.Trim(),
                Model = Model.Value.Trim()
            };

            var status = await SaveHandler(data, force, DefaultErrorHandler, ctoken);

            if (status == StudioResponseStatus.Success)
            {
                OriginalName = Name;
                originalInfo = ToString();
            }

            return status;
        }

        /// <summary>
        /// Restores the snapshot by parsing it back into JSON and reloading it through FromJson,
        /// which also runs Configure again.
        /// </summary>
        public void DiscardInfoChanges()
        {
            var dev = Util.DeserializeObject<JObject>(originalInfo);
            FromJson(dev);
        }

        public void FromJson(JObject dev)
        {
            FromJsonInternal(dev);
            Configure();
        }

        /// <summary>
        /// Called by InitInternalAsync and FromJson. The current name becomes the original, then
        /// validation runs. Name editing is blocked when the server did not grant CanChangeName;
        /// otherwise it is blocked only if a home device with this name is shared by the user.
        /// </summary>
        void Configure()
        {
            OriginalName = Name;
            ValidateName(Name);

            if (!CanChangeName)
            {
                AllowNameEdit = false;
                NameEditBlockedReason = I18N.String(I18N.DdeRootCannotEditPublishedName);
            }
            else
            {
                DetermineSharingStatus();
            }
        }

        /// <summary>
        /// Only the protocol and discovery flags come from the constructor's content; manufacturer
        /// and model are loaded later from the server.
        /// </summary>
        void FromData(SdeInfoContent data)
        {
            ProtocolId = data.ProtocolId;
            AutoDiscoverable = data.AutoDiscoverable;
            IsUpnp = data.IsUpnp;
            IsDnssd = data.IsDnssd;
        }

        /// <summary>
        /// When attrs is absent, the discovery flags keep their current values. Inside attrs, each
        /// flag is read with false passed as its default.
        /// </summary>
        void FromJsonInternal(JObject dev)
        {
            Manufacturer.Value  = dev.StringOrEmpty(ManufacturerKey);
            Model.Value         = dev.StringOrEmpty(ModelKey);
            ProtocolId          = dev.StringOrEmpty(ProtocolIdKey);

            JObject attrs = (JObject)dev[AttrsKey];

            if (attrs != null)
            {
                AutoDiscoverable    = attrs.BoolOrDefault(AutoDiscoverableKey, false);
                IsUpnp              = attrs.BoolOrDefault(IsUpnpKey, false);
                IsDnssd             = attrs.BoolOrDefault(IsDnssdKey, false);
            }
        }

        /// <summary>
        /// Builds the form that ToString serializes for snapshots. The key layout must match
        /// FromJsonInternal, or DiscardInfoChanges cannot restore a snapshot.
        /// </summary>
        public JObject ToJson()
        {
            JObject dev = new JObject
            {
                [ManufacturerKey] = Manufacturer.Value,
                [ModelKey]        = Model.Value,
                [ProtocolIdKey]   = new JValue(ProtocolId)
            };

            // Attrs carries the discovery flags, so FromJsonInternal reads them back from the
            // serialized form.
            JObject attrs = new JObject
            {
                [AutoDiscoverableKey] = AutoDiscoverable,
                [IsUpnpKey]           = IsUpnp,
                [IsDnssdKey]          = IsDnssd
            };
            dev[AttrsKey] = attrs;

            return dev;
        }

        /// <summary>
        /// InfoHasChanges compares these strings, so unchanged data must serialize to the same text
        /// each time.
        /// </summary>
        public override string ToString()
        {
            return Util.SerializeObject(ToJson(), false);
        }

        /// <summary>
        /// Returns true without a server call when the trimmed names match, e.g. original "Foo Bar"
        /// and current "Foo Bar ". Otherwise the server checks the trimmed new name against the
        /// original. NameChangeUtil turns the returned errors into an allow flag and a message; a
        /// refusal marks the name invalid and shows that message. A failed request returns false.
        /// </summary>
        public async Task<bool> CheckNameAsync(CancellationToken ctoken)
        {
            string originalTrimmed = OriginalName.Trim();
            string nameTrimmed = Name.Trim();

            if (originalTrimmed == nameTrimmed)
                return true;

            var result = await DataBroker.CheckSoftDeviceNameAsync(OriginalName, nameTrimmed, false, DefaultErrorHandler, ctoken);

            if (result.Succeeded)
            {
                var tuple = NameChangeUtil.GetAlertContent(result.Data.GetErrorList(), nameTrimmed, originalTrimmed);

                if (tuple.Item1)
                {
                    return true;
                }
                else
                {
                    IsNameValid = false;
                    NameErrorText = tuple.Item2;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the current manufacturer and model together with OriginalName, then writes the
        /// result to three places: the name's validity and error, and each field's own validity and
        /// error text.
        /// </summary>
        void ValidateName(string name)
        {
            SoftDeviceNameResult result = Validation.ValidateSoftDeviceName(Manufacturer.Value, Model.Value, OriginalName);

            IsNameValid = result.IsNameValid;
            NameErrorText = result.NameError;

            Manufacturer.IsValid = result.IsManufacturerValid;
            Manufacturer.ErrorText = result.ManufacturerError;

            Model.IsValid = result.IsModelValid;
            Model.ErrorText = result.ModelError;
        }

        /// <summary>
        /// Scans the home device list for entries whose soft device name equals OriginalName; the
        /// first one shared by the user blocks name editing. If there is no list, or no such entry,
        /// the permission is left unchanged.
        /// </summary>
        void DetermineSharingStatus()
        {
            var devs = AppContext.DataModel.GetHomeDeviceList();

            if (devs == null) return;

            foreach (var dev in devs)
            {
                if (dev.SoftDeviceName == OriginalName)
                {
                    if (dev.SharedByMe)
                    {
                        AllowNameEdit = false;
                        NameEditBlockedReason = I18N.String(I18N.DdeRootCannotEditSharedName);
                        return;
                    }
                }
            }
        }
    }
}

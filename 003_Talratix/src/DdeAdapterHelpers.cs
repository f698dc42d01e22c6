/*
 * Backs an on-device editor for device adapters and the previews of their interface definitions.
 * DdeAdapter turns adapter JSON into a file list and back, remembering a text baseline so edits
 * can be detected and entry-point names kept in step with renames. Small view models support
 * choosing entry points, validating a new file name and importing from existing soft device
 * templates fetched through the client. The preview classes form a tree: a panel holds services,
 * services hold pVar and command leaves, and leaves hold elements, parameters or a result. The
 * panel's "show advanced" toggle filters both the service and leaf levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.ViewModel;
using Newtonsoft.Json.Linq;

namespace Talratix
{
    /// <summary>
    /// Pairs one adapter file's name with its source text. Both are set only in the constructor, so
    /// instances are read-only for callers.
    /// </summary>
    class DdeAdapterFile
    {
        public string Name { get; private set; }
        public string Source { get; private set; }

        public DdeAdapterFile(string name, string source)
        {
            Name = name;
            Source = source;
        }
    }

    // adapter view model
    class DdeAdapter : DispatchedViewModel
    {
        /// <summary>
        /// Holds the already localized editor title, not the raw soft device name.
        /// </summary>
        private string title;
        /// <summary>
        /// Baseline text of the adapter as last loaded or saved. HasChanges compares against it, so
        /// it must be set by Populate before HasChanges is meaningful.
        /// </summary>
        private string originalContent;

        public string ProtocolId { get; }
        public string DeviceEntrypoint { get; set; }
        public string DiscoveryEntrypoint { get; set; }
        /// <summary>
        /// True when the device is not auto-discoverable. Only then do IsEntryPoint and
        /// RenameEntryPoints take the discovery entry point into account.
        /// </summary>
        public bool HasDiscoveryEntrypoint { get; }
        public string Title
        {
            get => title;
            // The setter wraps the incoming name in the localized title format, so reading Title
            // back returns the formatted text rather than the value assigned.
            set
            {
                title = I18N.Format(I18N.DdeAdapterEditorTitle, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// The soft device name passes through the Title setter, so it is formatted and a change
        /// notification is raised during construction.
        /// </summary>
        public DdeAdapter(IDispatchedClient client, string protocolId, string softDeviceName, bool autoDiscoverable) : base(client)
        {
            ProtocolId = protocolId;
            Title = softDeviceName;
            HasDiscoveryEntrypoint = !autoDiscoverable;
        }

        public void Rename(string softDeviceName)
        {
            Title = softDeviceName;
        }

        /// <summary>
        /// Nothing needs fetching for this view model, so initialization reports success at once.
        /// </summary>
        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Loads the adapter JSON into a StudioAdapter, copies both entry points into properties
        /// the editor can change, records the baseline text, and hands back the files as
        /// DdeAdapterFile items in the model's order. The caller keeps the file contents, and the
        /// entry points stay here.
        /// </summary>
        public List<DdeAdapterFile> Populate(JObject json)
        {
            // populate model
            var model = new StudioAdapter(json);

            // populate variables
            DeviceEntrypoint = model.DeviceEntrypoint;
            // The discovery entry point is copied even when HasDiscoveryEntrypoint is false. It is
            // then written back unchanged by ToModel.
            DiscoveryEntrypoint = model.DiscoveryEntrypoint;

            // save the original content for detecting changes
            originalContent = model.ToString();

            // populate files
            var retList = new List<DdeAdapterFile>();
            foreach (var file in model.Files)
            {
                retList.Add(new DdeAdapterFile(file.Name, file.Source));
            }

            return retList;
        }

        /// <summary>
        /// Rebuilds a model from the editor's current files plus the current entry-point properties
        /// and compares its string form with the baseline. Any textual difference counts as a
        /// change, including a renamed entry point with untouched files.
        /// </summary>
        public bool HasChanges(JArray files)
        {
            var model = ToModel(files);
            var content = model.ToString();
            // string.Compare returns 0 only for equal text, so a non-zero result means the adapter
            // was edited.
            return string.Compare(originalContent, content) != 0;
        }

        /// <summary>
        /// Produces the JSON to save from the current files and entry points. Unlike Populate, it
        /// leaves the baseline untouched, so HandleSaveSuccessful must follow a successful save.
        /// </summary>
        public JObject ToJson(JArray files)
        {
            var model = ToModel(files);
            return model.ToJson();
        }

        /// <summary>
        /// Shared by HasChanges and ToJson, so both see the same model. Each element of files is
        /// cast to JObject, and an element of any other JSON kind makes the cast throw
        /// InvalidCastException.
        /// </summary>
        private StudioAdapter ToModel(JArray files)
        {
            // create a model
            var model = new StudioAdapter();

            // set variables in the model
            model.DeviceEntrypoint = DeviceEntrypoint;
            model.DiscoveryEntrypoint = DiscoveryEntrypoint;

            // set files in the model
            foreach (JObject file in files)
            {
                // Files are added in the array's order, one StudioAdapterFile per element, without
                // checking for duplicate names.
                model.Files.Add(new StudioAdapterFile(file));
            }

            return model;
        }

        /// <summary>
        /// Wraps the JSON from ToJson in the content object used for saving. Building it does not
        /// count as saving, so the baseline stays as it was.
        /// </summary>
        public SdeAdapterContent GetContentForSave(JArray files)
        {
            var json = ToJson(files);
            return new SdeAdapterContent(json);
        }

        /// <summary>
        /// Resets the baseline to the saved JSON written as compact text. After this call,
        /// HasChanges reports false only if the model's string form produces the same text.
        /// </summary>
        public void HandleSaveSuccessful(JObject json)
        {
            originalContent = Newtonsoft.Json.JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// With a discovery entry point, a name matching either entry point counts. Without one,
        /// only the device entry point counts. For example, with no discovery entry point, a name
        /// equal to DiscoveryEntrypoint returns false.
        /// </summary>
        public bool IsEntryPoint(string name)
        {
            if (HasDiscoveryEntrypoint)
            {
                return name == DeviceEntrypoint || name == DiscoveryEntrypoint;
            }
            return name == DeviceEntrypoint;
        }

        /// <summary>
        /// Keeps entry-point names in step when a file is renamed. Both checks are separate, so a
        /// file serving as device and discovery entry point gets both updated. Non-matching names
        /// leave the properties untouched.
        /// </summary>
        public void RenameEntryPoints(string oldName, string newName)
        {
            if (DeviceEntrypoint == oldName)
            {
                DeviceEntrypoint = newName;
            }
            if (HasDiscoveryEntrypoint)
            {
                if (DiscoveryEntrypoint == oldName)
                {
                    DiscoveryEntrypoint = newName;
                }
            }
        }
    }

    // entry point selector view model
    class DdeAdapterEntryPointsVM : BaseObservable
    {
        /// <summary>
        /// Both lists are filled from the same file names, so each picker offers every file.
        /// </summary>
        public List<Entry> DeviceEntries { get; } = new List<Entry>();
        public List<Entry> DiscoveryEntries { get; } = new List<Entry>();

        private Entry selectedDeviceEntry;
        private Entry selectedDiscoveryEntry;

        public Entry SelectedDeviceEntry
        {
            get => selectedDeviceEntry;
            set
            {
                selectedDeviceEntry = value;
                OnPropertyChanged(nameof(SelectedDeviceEntry));
            }
        }

        public Entry SelectedDiscoveryEntry
        {
            get => selectedDiscoveryEntry;
            set
            {
                selectedDiscoveryEntry = value;
                OnPropertyChanged(nameof(SelectedDiscoveryEntry));
            }
        }

        public string DeviceEntryFilename
        {
            get
            {
                if (SelectedDeviceEntry == null)
                {
                    return string.Empty;
                }
                return SelectedDeviceEntry.Filename;
            }
        }

        public string DiscoveryEntryFilename
        {
            get
            {
                if (SelectedDiscoveryEntry == null)
                {
                    return string.Empty;
                }
                return SelectedDiscoveryEntry.Filename;
            }
        }

        public bool HasDiscoveryEntrypoint { get; }

        /// <summary>
        /// Every name becomes an entry. The current entry point is preselected when found,
        /// otherwise the first file. The list must hold at least one name, because indexing the
        /// first entry of an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public DdeAdapterEntryPointsVM(List<string> list, string deviceEntry, string discoveryEntry, bool hasDiscoveryEntrypoint)
        {
            Entry found;

            // add device entries
            foreach (var name in list)
            {
                DeviceEntries.Add(new Entry(name));
            }

            // select the entry that matches the current device entry, otherwise select the first entry
            found = DeviceEntries.SingleOrDefault(s => s.Filename == deviceEntry);
            SelectedDeviceEntry = found != null ? found : DeviceEntries[0];

            HasDiscoveryEntrypoint = hasDiscoveryEntrypoint;
            // Without a discovery entry point, DiscoveryEntries stays empty and
            // SelectedDiscoveryEntry stays null, so DiscoveryEntryFilename returns an empty
            // string.
            if (hasDiscoveryEntrypoint)
            {
                // add discovery entries
                foreach (var name in list)
                {
                    DiscoveryEntries.Add(new Entry(name));
                }

                // select the entry that matches the current discovery entry, otherwise select the first entry
                found = DiscoveryEntries.SingleOrDefault(s => s.Filename == discoveryEntry);
                SelectedDiscoveryEntry = found != null ? found : DiscoveryEntries[0];
            }
        }

        internal class Entry
        {
            public string Filename { get; }

            public Entry(string name)
            {
                Filename = name;
            }

            /// <summary>
            /// Returning the file name lets any control that displays items through ToString show
            /// the name directly.
            /// </summary>
            public override string ToString()
            {
                return Filename;
            }
        }
    }

    // 'save as' dialog view model
    class DdeAdapterFilenameVM : BaseObservable
    {
        /// <summary>
        /// Set only by ValidateName. It stays at its default false until validation has run once.
        /// </summary>
        private bool isNameValid;
        private string nameErrorText;

        private string name = string.Empty;
        /// <summary>
        /// The file names already in use. Contains uses whatever comparer the caller built the set
        /// with, so case sensitivity depends on that.
        /// </summary>
        private readonly HashSet<string> nameSet;
        /// <summary>
        /// When true, the name must end in ".js".
        /// </summary>
        private readonly bool isEntryPoint;

        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public bool IsNameValid
        {
            get => isNameValid;
            set
            {
                isNameValid = value;
                OnPropertyChanged(nameof(IsNameValid));
            }
        }
        public string NameErrorText
        {
            get => nameErrorText;
            set
            {
                nameErrorText = value;
                OnPropertyChanged(nameof(NameErrorText));
            }
        }

        /// <summary>
        /// Exposes ValidateName as a delegate for a dialog to call with the text being typed. Each
        /// read creates a new delegate instance.
        /// </summary>
        public Action<string> NameValidator => new Action<string>(ValidateName);

        /// <summary>
        /// The name the dialog should use once the input is accepted. It matches the trimmed value
        /// that ValidateName checked.
        /// </summary>
        public string TrimmedName => Name.Trim();

        public DdeAdapterFilenameVM(HashSet<string> set, string existingName, bool isEntryPoint)
        {
            this.nameSet = set;
            this.Name = existingName;
            this.isEntryPoint = isEntryPoint;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one error text shows
        /// at a time. Blank input is reported before the JavaScript rule, and that rule before
        /// uniqueness. For example, "  util.js " is trimmed to "util.js" and is rejected as
        /// unavailable if that name is already in the set.
        /// </summary>
        public void ValidateName(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                NameErrorText = I18N.String(I18N.DdeAdapterErrorEmptyFilename);
                IsNameValid = false;
                return;
            }

            var trimmed = value.Trim();

            // EndsWith here is case-sensitive, so "Main.JS" fails the entry-point rule while
            // "main.js" passes.
            if (isEntryPoint && !trimmed.EndsWith(".js"))
            {
                NameErrorText = I18N.String(I18N.DdeAdapterErrorEntryPointMustBeJavaScript);
                IsNameValid = false;
                return;
            }

            // check for unique filename
            if (nameSet.Contains(trimmed))
            {
                NameErrorText = I18N.String(I18N.DdeAdapterErrorUnavailableFilename);
                IsNameValid = false;
                return;
            }

            // all validations pass
            NameErrorText = string.Empty;
            IsNameValid = true;
            return;
        }
    }

    // soft device entry in the adapter import list
    class DdeAdapterSoftDevice
    {
        public string Name { get; set; }
        public string IconUrl { get; set; }
        public string Source { get; set; }
        public string Status { get; set; }
        public string Version { get; set; }
        public string ProtocolId { get; set; }
    }

    // adapter import view model
    class DdeAdapterImportVM : DispatchedViewModel
    {
        private DdeAdapterSoftDevice selectedSoftDevice;
        private bool hasSelectedFiles;

        /// <summary>
        /// Reflects the collection at the moment of reading. No change notification is raised for
        /// it when SoftDevices changes.
        /// </summary>
        public bool IsEmpty => SoftDevices.Count == 0;
        public DdeAdapterSoftDevice SelectedSoftDevice
        {
            get => selectedSoftDevice;
            set
            {
                selectedSoftDevice = value;
                OnPropertyChanged(nameof(SelectedSoftDevice));
            }
        }
        public bool HasSelectedFiles
        {
            get => hasSelectedFiles;
            set
            {
                hasSelectedFiles = value;
                OnPropertyChanged(nameof(HasSelectedFiles));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<DdeAdapterSoftDevice> SoftDevices { get; private set; } = new System.Collections.ObjectModel.ObservableCollection<DdeAdapterSoftDevice>();

        public DdeAdapterImportVM(IDispatchedClient client) : base(client) { }

        /// <summary>
        /// Collects templates into a separate list first and only then replaces SoftDevices. A
        /// failed fetch returns false before Clear, so previously shown items stay in place.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var defsToAdd = new List<DdeAdapterSoftDevice>();
            if (!await AddExistingAsync(defsToAdd, cancellationToken))
            {
                return false;
            }

            // populate the soft device
            SoftDevices.Clear();
            SortedAdd(defsToAdd);

            return true;
        }

        /// <summary>
        /// Sorts the incoming list in place by name with culture-aware comparison, then appends in
        /// that order. An empty list leaves SoftDevices unchanged.
        /// </summary>
        private void SortedAdd(List<DdeAdapterSoftDevice> list)
        {
            if (list.Count > 0)
            {
                list.Sort(delegate (DdeAdapterSoftDevice a, DdeAdapterSoftDevice b)
                {
                    return string.Compare(a.Name, b.Name);
                });

                foreach (var def in list)
                {
                    SoftDevices.Add(def);
                }
            }
        }

        /// <summary>
        /// Fetches existing templates and converts them to list items, keeping only the first
        /// template for each name. Later templates with the same name, even with a different
        /// version, are dropped. On failure it records the error, if the result carries one, and
        /// returns false.
        /// </summary>
        private async Task<bool> AddExistingAsync(List<DdeAdapterSoftDevice> defsToAdd, CancellationToken cancellationToken)
        {
            var hashset = new HashSet<string>();

            var result = await Client.GetExistingSoftDeviceTemplatesAsync(cancellationToken);
            if (!result.Succeeded)
            {
                if (result.HasError)
                {
                    SetError(result.Ex);
                }
                return false;
            }

            foreach (var template in result.Data)
            {
                if (!hashset.Contains(template.Name))
                {
                    hashset.Add(template.Name);

                    var def = new DdeAdapterSoftDevice
                    {
                        Name = template.Name,
                        IconUrl = template.CoverImageURI,
                        Source = DetermineSource(template),
                        Status = DetermineStatus(template),
                        Version = template.Version,
                        ProtocolId = template.ProtocolId
                    };
                    defsToAdd.Add(def);
                }
            }

            return true;
        }

        /// <summary>
        /// Checks studio first, then favorites, then home, so a template flagged as several sources
        /// is labeled by the first match. A template with none of the flags gets an empty string.
        /// </summary>
        private string DetermineSource(StudioExistingDeviceTemplate template)
        {
            if (template.SourceIsStudio)
            {
                return I18N.String(I18N.DdeAdapterImportSourceFromStudio);
            }
            if (template.SourceIsBookmark)
            {
                return I18N.String(I18N.DdeAdapterImportSourceFromFavorites);
            }
            if (template.SourceIsHome)
            {
                return I18N.String(I18N.DdeAdapterImportSourceFromHome);
            }

            // none of the known sources apply
            return string.Empty;
        }

        /// <summary>
        /// Production takes precedence over experimental. Both show the version, and anything else
        /// is labeled as a maker template without one.
        /// </summary>
        private string DetermineStatus(StudioExistingDeviceTemplate template)
        {
            if (template.IsProduction)
            {
                return I18N.Format(I18N.DdeAdapterImportStatusProduction, template.Version);
            }
            if (template.IsExperimental)
            {
                return I18N.Format(I18N.DdeAdapterImportStatusEarlyAccess, template.Version);
            }
            return I18N.String(I18N.DdeAdapterImportStatusMaker);
        }

        /// <summary>
        /// Requests the content for the selected template by name and version. SelectedSoftDevice
        /// must be set before the call, since its properties are read at once. On failure it
        /// records any error and returns null, so callers must check for null.
        /// </summary>
        public async Task<StudioSoftDeviceContent> GetSelectedContentAsync(CancellationToken ctoken)
        {
            var name = SelectedSoftDevice.Name;
            var version = SelectedSoftDevice.Version;
            var result = await Client.GetSoftDeviceContentAsync(name, version, ctoken);
            if (result.Succeeded)
            {
                return new StudioSoftDeviceContent(result.Data);
            }
            if (result.HasError)
            {
                SetError(result.Ex);
            }
            return null;
        }
    }

    // data model for the Adapters Editor Preview Dialog
    class DdeAdapterPreviewVM
    {
        public string ProtocolId { get; }
        public List<DdeAdapterFile> Files { get; } = new List<DdeAdapterFile>();

        public DdeAdapterPreviewVM(string protocolId, JObject json)
        {
            ProtocolId = protocolId;

            var model = new StudioAdapter(json);

            foreach (var file in model.Files)
            {
                Files.Add(new DdeAdapterFile(file.Name, file.Source));
            }
        }
    }

    // data model for the soft panel preview and detail preview in DDE
    class DdeServicePreviewVM : ISortable
    {
        public string Name { get; }
        /// <summary>
        /// True only when the service has leaves and every one of them is advanced.
        /// DdePanelPreviewVM uses it to hide whole services.
        /// </summary>
        public bool Advanced { get; private set; }
        public FilteredList<DdeNodePreviewVM> Leafs { get; }
        public long SortOrder { get; }

        public DdeServicePreviewVM(DdePreviewTarget iface, string name, JObject json)
        {
            // Leaves are gathered in a temporary list, sorted and then added, so Leafs receives
            // them once and already in sort order.
            Leafs = new FilteredList<DdeNodePreviewVM>();

            // service properties
            Name = name;
            SortOrder = json.LongOrZero("sortOrder");

            // create a leaf for each pVar and command
            var temp = new List<DdeNodePreviewVM>();

            // get the pVars for this service
            JObject pVars = (JObject)json["pVars"];
            if (pVars != null)
            {
                foreach (var pVarPair in pVars)
                {
                    // pVars are read before commands. Both end up in one list, so sorting
                    // interleaves them by sort order alone.
                    var leafVM = new DdeNodePreviewVM(iface, NodeLeafTarget.PVar, pVarPair.Key, (JObject)pVarPair.Value);
                    temp.Add(leafVM);
                }
            }

            // get the commands for this service
            JObject cmds = (JObject)json["cmds"];
            if (cmds != null)
            {
                foreach (var cmdPair in cmds)
                {
                    var leafVM = new DdeNodePreviewVM(iface, NodeLeafTarget.Command, cmdPair.Key, (JObject)cmdPair.Value);
                    temp.Add(leafVM);
                }
            }

            // sort by sort order
            temp.Sort(new AscendingSorter());

            // add completed list to the filtered list for binding
            foreach (var leaf in temp)
            {
                Leafs.Add(leaf);
            }

            DetermineAdvanced();
        }

        /// <summary>
        /// Showing clears the filter so every leaf is visible. Hiding installs a filter that keeps
        /// only non-advanced leaves.
        /// </summary>
        public void ShowHideAdvanced(bool visible)
        {
            if (visible)
            {
                Leafs.Filter = null;
            }
            else
            {
                Leafs.Filter = (DdeNodePreviewVM leaf) =>
                {
                    return !leaf.Advanced;
                };
            }
        }

        /// <summary>
        /// Counts advanced leaves and compares with the total. With 4 leaves of which 3 are
        /// advanced, 3 != 4 and Advanced is false, while 4 of 4 makes it true. No leaves gives
        /// false, so an empty service is never hidden as advanced.
        /// </summary>
        public void DetermineAdvanced()
        {
            if (Leafs.Count == 0)
            {
                Advanced = false;
                return;
            }

            int advancedCount = 0;
            foreach (var leaf in Leafs)
            {
                if (leaf.Advanced)
                {
                    ++advancedCount;
                }
            }
            Advanced = (advancedCount == Leafs.Count) ? true : false;
        }
    }

    // data model for the detail in DDE -- uses a flattened tree model
    class DdeNodePreviewVM : ISortable
    {
        // VM properties
        public List<string> Enum { get; } = new List<string>();
        public List<DdeNodePreviewVM> Elements { get; } = new List<DdeNodePreviewVM>();
        public List<DdeNodePreviewVM> Params { get; } = new List<DdeNodePreviewVM>();

        public string Name { get; }
        public NodeLeafTarget Target { get; }  // leaf of etiher a pVar, a command, or a command param
        public string Desc { get; private set; }
        public bool Advanced { get; private set; }
        public string DisplayType { get; private set; }
        public bool IsPvar => Target == NodeLeafTarget.PVar;
        public bool IsCommand => Target == NodeLeafTarget.Command;
        public bool IsCommandParam => Target == NodeLeafTarget.CommandParam;
        public bool IsCommandResult => Target == NodeLeafTarget.CommandResult;
        /// <summary>
        /// DisplayType carries a " enum" suffix for enumerations, so an object type with an enum
        /// list does not match here.
        /// </summary>
        public bool IsObjectCommandResult => IsCommandResult && DisplayType == "object";
        public bool IsObjectPvar => IsPvar && DisplayType == "object";
        public bool IsObjectElement => Target == NodeLeafTarget.ObjectElement;

        /// <summary>
        /// Commands get a fixed label. Elements and parameters name their type. Every other target,
        /// command results included, uses the pVar wording with DisplayType.
        /// </summary>
        public string TypeSummary
        {
            get
            {
                if (IsCommand)
                {
                    return I18N.String(I18N.DdeTypeSummaryCommand);
                }
                if (IsObjectElement)
                {
                    return I18N.Format(I18N.DdeTypeSummaryElementOfType, DisplayType);
                }
                if (IsCommandParam)
                {
                    return I18N.Format(I18N.DdeTypeSummaryParameterOfType, DisplayType);
                }
                return I18N.Format(I18N.DdeTypeSummaryPvarOfType, DisplayType);
            }
        }

        // local variables
        public string Minimum { get; private set; }
        /// <summary>
        /// Each Use flag records whether the JSON had the key. The text values are empty strings
        /// when it did not, so views can bind to both without null checks.
        /// </summary>
        public bool UseMinimum { get; private set; }
        public string Maximum { get; private set; }
        public bool UseMaximum { get; private set; }
        public string MaxLength { get; private set; }
        public bool UseMaxLength { get; private set; }
        public string MinLength { get; private set; }
        public bool UseMinLength { get; private set; }
        public bool IsEnum { get; private set; }
        public string Unit { get; private set; }
        public string Access { get; private set; }
        public long SortOrder { get; private set; }

        // command result values
        public DdeNodePreviewVM CommandResult { get; private set; }
        public bool UseCommandResult { get; private set; }
        public bool HasCommandResult => CommandResult != null;

        // command parameter values
        public bool UseDefault { get; private set; }
        public string DefaultValue { get; private set; }
        public bool IsOptional { get; private set; }

        // show/hide properties
        public bool ShowAdvanced { get; private set; }
        public bool ShowEnum { get; private set; }
        public bool ShowMinMax { get; private set; }
        public bool ShowMinMaxLen { get; private set; }
        public bool ShowElements { get; private set; }
        public bool ShowUnit { get; private set; }
        public bool ShowAccess { get; private set; }
        public bool ShowDefault { get; private set; }  // command param only
        public bool ShowOptional { get; private set; } // command param only

        // constructor
        public DdeNodePreviewVM(DdePreviewTarget iface, NodeLeafTarget target, string name, JObject json)
        {
            Target = target;
            Name = name;
            FromJson(iface, json);
        }

        // common properties to all
        private void CommonFromJson(DdePreviewTarget iface, JObject json)
        {
            bool isPanel = (iface == DdePreviewTarget.SoftPanel);

            // base properties
            string jsonType = null;
            string displayType = null;

            if (json["type"] != null)
            {
                jsonType = (string)json["type"];
                // On a soft panel a boolean is shown as a string. For example, type "boolean"
                // becomes display type "string", or "string enum" when an enum list is present.
                if (isPanel && jsonType == "boolean")
                {
                    // boolean implemented as a string on a SoftPanel
                    displayType = "string";
                }
                else
                {
                    displayType = jsonType;
                }
            }
            else
            {
                // no type given, so treat it as a string
                displayType = "string";
            }

            // minimum property
            if (json["minimum"] != null)
            {
                // The JSON token's text form is kept, so a minimum of 0 shows as "0". A JSON null
                // value is still a present token here, so it also sets UseMinimum.
                Minimum = json["minimum"].ToString();
                UseMinimum = true;
            }
            else
            {
                Minimum = "";
                UseMinimum = false;
            }

            // maximum property
            if (json["maximum"] != null)
            {
                Maximum = json["maximum"].ToString();
                UseMaximum = true;
            }
            else
            {
                Maximum = "";
                UseMaximum = false;
            }

            // minLength property
            if (json["minLength"] != null)
            {
                MinLength = json["minLength"].ToString();
                UseMinLength = true;
            }
            else
            {
                MinLength = "";
                UseMinLength = false;
            }

            // maxLength property
            if (json["maxLength"] != null)
            {
                MaxLength = json["maxLength"].ToString();
                UseMaxLength = true;
            }
            else
            {
                MaxLength = "";
                UseMaxLength = false;
            }

            // enums
            if (json["enum"] != null)
            {
                // The value must be a JSON array, or the cast throws. Each item is cast to string,
                // so numeric enum values are turned into their text.
                var jArr = (JArray)json["enum"];
                IsEnum = true;
                foreach (var item in jArr)
                {
                    Enum.Add((string)item);
                }
            }
            else
            {
                IsEnum = false;
            }
            // The suffix is added after the enum check. For example, type "integer" with an enum
            // list gives "integer enum", and that full text is what ConfigureVisibility looks up.
            DisplayType = displayType + (IsEnum ? " enum" : "");

            // units
            Unit = json.StringOrEmpty("unit");
        }

        // properties specific to pVars
        private void VariableFromJson(DdePreviewTarget iface, JObject json)
        {
            // access
            Access = json.StringOrDefault("access", "rw");

            // advanced
            Advanced = json.BoolOrDefault("advanced", false);

            // extract object elements if they are present
            JObject elements = (JObject)json["elements"];
            if (elements != null)
            {
                // create DdeNodePreviewVM for each element
                foreach (var elementPair in elements)
                {
                    var element = new DdeNodePreviewVM(iface, NodeLeafTarget.ObjectElement, elementPair.Key, (JObject)elementPair.Value);
                    Elements.Add(element);
                }

                // sort the elements by sort order
                Elements.Sort(new AscendingSorter());
            }
        }

        // properties specific to commands
        private void CommandFromJson(DdePreviewTarget iface, JObject json)
        {
            // advanced
            Advanced = json.BoolOrDefault("advanced", false);

            // extract the command parameters if present
            if (json["params"] != null)
            {
                foreach (var param in (JObject)json["params"])
                {
                    var element = new DdeNodePreviewVM(iface, NodeLeafTarget.CommandParam, param.Key, (JObject)param.Value);
                    Params.Add(element);
                }

                // sort the params by sort order
                Params.Sort(new AscendingSorter());
            }

            // extract command result if present
            if (json["result"] != null)
            {
                CommandResult = new DdeNodePreviewVM(iface, NodeLeafTarget.CommandResult, "result", (JObject)json["result"]);
                UseCommandResult = true;
            }
            else
            {
                UseCommandResult = false;
                CommandResult = null;
            }
        }

        // properties specific to command params
        private void CommandParamFromJson(DdePreviewTarget iface, JObject json)
        {
            // suggest property
            if (json["suggest"] != null)
            {
                DefaultValue = json["suggest"].ToString();
                UseDefault = true;
            }
            else
            {
                DefaultValue = "";
                UseDefault = false;
            }

            // optional property
            IsOptional = json.BoolOrDefault("optional", false);
        }

        // load common properties from json
        private void BaseFromJson(DdePreviewTarget iface, JObject json)
        {
            Desc = json.StringOrDefault("desc", "");
            Advanced = json.BoolOrDefault("advanced", false);
            SortOrder = json.LongOrZero("sortOrder");
        }

        // read entire leaf node from json
        public void FromJson(DdePreviewTarget iface, JObject json)
        {
            // common properties
            if (IsCommand)
            {
                BaseFromJson(iface, json);
                CommandFromJson(iface, json);
            }
            else
            {
                BaseFromJson(iface, json);
                CommonFromJson(iface, json);
                if (IsCommandParam)
                {
                    CommandParamFromJson(iface, json);
                }
                else
                {
                    VariableFromJson(iface, json);
                }
                ConfigureVisibility(iface);
            }
        }

        /// <summary>
        /// Starts from the per-type config looked up by display text and then overrides by target.
        /// Units appear only on soft panels, defaults and optional flags only for command
        /// parameters, and the advanced marker only on soft panels for pVars and elements.
        /// ShowAccess is set only in the element and pVar branches and otherwise keeps its previous
        /// value.
        /// </summary>
        private void ConfigureVisibility(DdePreviewTarget iface)
        {
            var displayType = DisplayType;

            // The key is the full DisplayType text, so both "string" and "string enum" style keys
            // are expected in VariableConfig.TypeConfig.
            VariableTypeConfig node = VariableConfig.TypeConfig[displayType];
            bool isPanel = iface == DdePreviewTarget.SoftPanel;

            ShowEnum = node.showEnum;
            ShowMinMax = node.showMinMax;
            ShowMinMaxLen = node.showMinMaxLen;
            ShowUnit = isPanel ? node.showUnit : false;

            // command params only
            ShowDefault = false;
            ShowOptional = false;

            if (IsCommand)
            {
                ShowElements = false;
                ShowAdvanced = isPanel;
            }
            else if (IsCommandParam)
            {
                ShowElements = false;
                ShowAdvanced = false;
                ShowDefault = true;
                ShowOptional = true;
            }
            else if (IsCommandResult)
            {
                ShowElements = node.showElements;
                ShowAdvanced = false;
            }
            else if (IsObjectElement)
            {
                ShowElements = false;
                ShowAdvanced = isPanel;
                ShowAccess = false;
            }
            else
            {
                ShowElements = node.showElements;
                ShowAdvanced = isPanel;
                ShowAccess = node.showAccess;
            }
        }
    }

    // data model for the panel preview in DDE
    class DdePanelPreviewVM : BaseObservable
    {
        public FilteredList<DdeServicePreviewVM> Services { get; }
        /// <summary>
        /// Reads and writes DdeToggleStore rather than a field, so the choice is shared with
        /// anything else using that store and outlives this instance.
        /// </summary>
        public bool ShowAdvanced
        {
            get => DdeToggleStore.ShowPreviewAdvanced;
            private set
            {
                DdeToggleStore.ShowPreviewAdvanced = value;
                OnPropertyChanged(nameof(ShowAdvanced));
            }
        }
        public DdePreviewTarget Target { get; }

        public DdePanelPreviewVM(JObject json, DdePreviewTarget iface)
        {
            Services = new FilteredList<DdeServicePreviewVM>();

            this.Target = iface;

            // iterate to create each service and add to the list
            List<DdeServicePreviewVM> temp = new List<DdeServicePreviewVM>();
            // Each property value is cast to JObject, and a service entry of any other JSON kind
            // throws.
            foreach (var service in json)
            {
                temp.Add(new DdeServicePreviewVM(iface, service.Key, (JObject)service.Value));
            }

            // sort services by sort order
            temp.Sort(new AscendingSorter());

            // add completed list to the filtered list for binding
            foreach (var service in temp)
            {
                Services.Add(service);
            }

            // Applies the stored toggle right away, so a new preview opens in the same advanced or
            // basic state the user last chose.
            ShowHideAdvanced();
        }

        /// <summary>
        /// Returns early when the value is unchanged, which skips both the store write and the
        /// refiltering. Otherwise it stores the new value and refilters services and leaves.
        /// </summary>
        public void ShowHideAdvanced(bool visible)
        {
            if (ShowAdvanced == visible)
            {
                return;
            }
            ShowAdvanced = visible;
            ShowHideAdvanced();
        }

        /// <summary>
        /// Filters at two levels. Whole services whose leaves are all advanced are hidden, and
        /// inside the remaining services the advanced leaves are hidden too.
        /// </summary>
        private void ShowHideAdvanced()
        {
            // show or hide the advanced nodes at the service level
            if (ShowAdvanced)
            {
                Services.Filter = null;
            }
            else
            {
                Services.Filter = (DdeServicePreviewVM svc) =>
                {
                    return !svc.Advanced;
                };
            }

            // iterate over each service and show or hide the advanced nodes at the leaf level
            foreach (var service in Services)
            {
                service.ShowHideAdvanced(ShowAdvanced);
            }
        }
    }
}

/*
 * Loads the soft device templates the user can import from, leaving out the one being edited, and
 * exposes them as a list sorted by name with a selection. InitInternalAsync gathers rows through
 * AddExistingAsync, which fetches templates and builds each row with localized source and status
 * text. The list is replaced only when the fetch succeeds. GetSelectedContentAsync then fetches
 * the full content for the selected row's name and version.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using Talratix.Cloud;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix
{
    class DdeImportViewModel : DispatchedViewModel
    {
        public bool IsEmpty
        {
            get
            {
                return SoftDevices.Count == 0;
            }
        }

        DdeImportSoftDevice selectedSoftDevice;
        public DdeImportSoftDevice SelectedSoftDevice
        {
            get { return selectedSoftDevice; }
            set
            {
                selectedSoftDevice = value;
                OnPropertyChanged("SelectedSoftDevice");
            }
        }

        bool hasSelectedServices;
        public bool HasSelectedServices
        {
            get
            {
                return hasSelectedServices;
            }
            set
            {
                hasSelectedServices = value;
                OnPropertyChanged("HasSelectedServices");
            }
        }

        public ObservableCollection<DdeImportSoftDevice> SoftDevices { get; private set; }
            = new ObservableCollection<DdeImportSoftDevice>();

        /// <summary>
        /// Name of the device being edited; it is added to the excluded names so it never appears
        /// as its own import source.
        /// </summary>
        string editedSoftDeviceName;

        public DdeImportViewModel(string name, IDispatchedClient client) : base(client)
        {
            editedSoftDeviceName = name;
        }

        /// <summary>
        /// The name set is shared with AddExistingAsync, so the edited device and repeated template
        /// names are skipped. On failure the existing rows stay as they are and false is returned;
        /// on success the list is cleared and refilled in sorted order.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var names = new HashSet<string>();

            if (editedSoftDeviceName != null)
                names.Add(editedSoftDeviceName);

            var defsToAdd = new List<DdeImportSoftDevice>();

            bool ok = await AddExistingAsync(defsToAdd, names, cancellationToken);

            if (!ok)
                return false;

            SoftDevices.Clear();
            SortedAdd(defsToAdd);

            return true;
        }

        /// <summary>
        /// Sorts by Name with the culture-aware String.Compare before adding, so rows appear in
        /// alphabetical order; an empty list adds nothing.
        /// </summary>
        void SortedAdd(List<DdeImportSoftDevice> list)
        {
            if (list.Count > 0)
            {
                list.Sort((a, b) => String.Compare(a.Name, b.Name));

                foreach (var def in list)
                {
                    SoftDevices.Add(def);
                }
            }
        }

        /// <summary>
        /// A failed fetch records the exception only when the result carries one, then returns
        /// false. Otherwise each template whose name is not yet in the set is added to the set and
        /// turned into a row, so the first template with a given name wins; two templates named
        /// "Foo" give one row.
        /// </summary>
        async Task<bool> AddExistingAsync(List<DdeImportSoftDevice> defsToAdd, HashSet<string> set, CancellationToken cancellationToken)
        {
            var result = await Client.GetExistingSoftDeviceTemplatesAsync(cancellationToken);

            if (!result.Succeeded)
            {
                if (result.HasError)
                {
                    SetError(result.Ex);
                }

                return false;
            }

            foreach (var item in result.Data)
            {
                if (!set.Contains(item.Name))
                {
                    set.Add(item.Name);

                    var def = new DdeImportSoftDevice()
                    {
                        Name = item.Name,
                        IconUrl = item.CoverImageURI,
                        Source = DetermineSource(item),
                        Status = DetermineStatus(item),
                        Version = item.Version,
                        ProtocolId = item.ProtocolId
                    };

                    defsToAdd.Add(def);
                }
            }

            return true;
        }

        /// <summary>
        /// The first matching source wins, checked in the order studio, bookmark, home; a template
        /// with none of these gets an empty source.
        /// </summary>
        string DetermineSource(StudioExistingDeviceTemplate template)
        {
            if (template.SourceIsStudio)
            {
                return I18N.String(I18N.DdeSoftPanelImportSourceFromStudio);
            }
            else if (template.SourceIsBookmark)
            {
                return I18N.String(I18N.DdeSoftPanelImportSourceFromFavorites);
            }
            else if (template.SourceIsHome)
            {
                return I18N.String(I18N.DdeSoftPanelImportSourceFromHome);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Production and experimental templates show their version in the status text; any other
        /// template gets the plain maker label without a version.
        /// </summary>
        string DetermineStatus(StudioExistingDeviceTemplate template)
        {
            if (template.IsProduction)
            {
                return I18N.Format(I18N.DdeSoftPanelImportStatusProduction, template.Version);
            }
            else if (template.IsExperimental)
            {
                return I18N.Format(I18N.DdeSoftPanelImportStatusEarlyAccess, template.Version);
            }
            else
            {
                return I18N.String(I18N.DdeSoftPanelImportStatusMaker);
            }
        }

        /// <summary>
        /// Needs a selected row, whose name and version pick the content to fetch. Returns wrapped
        /// content on success, or null after recording any error.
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
            else if (result.HasError)
            {
                SetError(result.Ex);
            }

            return null;
        }
    }
}

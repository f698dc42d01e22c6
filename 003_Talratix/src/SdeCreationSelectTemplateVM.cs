/*
 * Lets the user choose a soft device template for the protocol in the shared creation state, then
 * creates a soft device from it. Initialization fetches templates from the broker for that
 * protocol and the local bridge, rebuilds the list and clears the selection. CreateAsync fetches
 * the chosen template's content and wraps its soft panel and adapter with the state's name into
 * JSON. It then asks the broker to create the soft device and records success in AlreadyCreated.
 * Broker failures and caught exceptions all go through DefaultErrorHandler.
 */
using Talratix.Cloud;
using Talratix.Model;
using Talratix.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix
{
    class SdeCreationSelectTemplateVM : ConnectedViewModel
    {
        /// <summary>
        /// Backing field for SelectedTemplate. Only the property setter raises the change
        /// notifications.
        /// </summary>
        public SdeTemplateItem selectedTemplate;
        private readonly string protocolId;
        private readonly SdeCreationState state;

        public ObservableCollection<SdeTemplateItem> Templates { get; } = new ObservableCollection<SdeTemplateItem>();

        public SdeTemplateItem SelectedTemplate
        {
            get { return selectedTemplate; }

            set {
                   // TemplateDesc is computed from the selection, so its change is raised as well.
                   selectedTemplate = value;
                   OnPropertyChanged(nameof(SelectedTemplate));
                   OnPropertyChanged(nameof(TemplateDesc));
            }
        }

        /// <summary>
        /// The first fetched template, whatever is selected. It is null when the list is empty.
        /// </summary>
        public string DefaultTemplateName
        {
            get {
                if (Templates.Count > 0)
                {
                    return Templates[0].Name;
                }
                return null;
            }
        }

        public string TemplateName
        {
            get {
                if (SelectedTemplate == null)
                {
                    return null;
                }
                return SelectedTemplate.Name;
            }
        }

        /// <summary>
        /// Returns an empty string when nothing is selected, while TemplateName returns null in
        /// that case.
        /// </summary>
        public string TemplateDesc
        {
            get {
                if (SelectedTemplate == null)
                {
                    return "";
                }
                return SelectedTemplate.Desc;
            }
        }

        public string Name => state.Name;

        public bool AlreadyCreated { get; private set; }

        public DataBroker.OnErrorHandler ErrorHandler => DefaultErrorHandler;

        public SdeCreationSelectTemplateVM(SdeCreationState state)
        {
            this.state = state;
            this.protocolId = state.ProtocolId;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken ctoken)
        {
            return await FetchTemplatesAsync(ctoken);
        }

        public async Task<bool> FetchTemplatesAsync(CancellationToken ctoken)
        {
            // A missing local bridge name is sent as an empty string, not null.
            var bridgeName = AppContext.DataModel.LocalBridgeName() ?? string.Empty;

            var list = await DataBroker.GetSoftDeviceTemplatesAsync(protocolId, bridgeName, DefaultErrorHandler, ctoken, false);
            if (list.Succeeded)
            {
                Populate(list.Data, filterForProtocolId: protocolId);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears both the list and the selection before refilling. A null filter keeps every
        /// template. Otherwise only templates whose ProtocolId equals the filter are kept, so with
        /// "com.dalvadex.hue" a template for another protocol is dropped.
        /// </summary>
        private void Populate(List<StudioSoftDeviceTemplate> templates, string filterForProtocolId)
        {
            Templates.Clear();
            SelectedTemplate = null;

            foreach (var template in templates)
            {
                var item = new SdeTemplateItem(template);

                if (filterForProtocolId == null || item.ProtocolId == filterForProtocolId)
                {
                    Templates.Add(item);
                }
            }
        }

        /// <summary>
        /// Requires SelectedTemplate to be set, because its name is read before any error handling.
        /// Returns false when either broker call fails or an exception is caught.
        /// </summary>
        public async Task<bool> CreateAsync(CancellationToken ctoken)
        {
            var bridgeName = AppContext.DataModel.LocalBridgeName() ?? string.Empty;
            var templateName = SelectedTemplate.Name;
            var result = await DataBroker.GetSoftDeviceTemplateContentAsync(templateName, protocolId, bridgeName, DefaultErrorHandler, ctoken, false);
            if (result.Succeeded)
            {
                try
                {
                    var softDevice = result.Data;
                    var name = state.Name;
                    var content = new StudioSoftDeviceContent(name, protocolId, softDevice.SoftPanel, softDevice.Adapter);
                    var adapter = content.ToJson();

                    var broker = new DataBroker();
                    var softDeviceResult = await broker.CreateSoftDeviceFromTemplateAsync(templateName, name, state.Manufacturer, state.Model, bridgeName, protocolId, adapter, DefaultErrorHandler, ctoken);
                    // Records whether creation succeeded, so the caller can tell a soft device
                    // already exists.
                    AlreadyCreated = softDeviceResult.Succeeded;
                    return softDeviceResult.Succeeded;
                }
                catch (Exception ex)
                {
                    // Exceptions from building the JSON or creating the soft device go to the same
                    // handler as broker errors.
                    DefaultErrorHandler(new DataErrorArgs(ex));
                }
            }
            return false;
        }
    }

}

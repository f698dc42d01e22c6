/*
 * Turns a soft panel JSON definition into a list of per-service view models. Initialization parses
 * the JSON together with the config service value, then wraps each service whose key does not
 * start with "$". The work is synchronous and is returned as a completed task.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    class SoftPanelSummaryViewModel : ConnectedViewModel
    {
        private ObservableCollection<SoftPanelServiceDefViewModel> softPanelServices;
        
        private string json { get; }
        private string configService { get; }
        public ObservableCollection<SoftPanelServiceDefViewModel> SoftPanelServices
        {
            get { return softPanelServices; }
            set
            {
                softPanelServices = value;
                OnPropertyChanged(nameof(SoftPanelServices));
            }
        }

        public SoftPanelSummaryViewModel(string json, string configService)
        {
            this.json = json;
            this.configService = configService;
        }

        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            Model.SoftPanelDef softPanelDef;
            // Without JSON, initialization fails and SoftPanelServices stays null.
            if (json != null)
            {
                // JObject.Parse throws on malformed JSON instead of returning false.
                softPanelDef = new Model.SoftPanelDef(JObject.Parse(json), configService);
            }
            else
            {
                return Task.FromResult(false);
            }

            SoftPanelServices = new ObservableCollection<SoftPanelServiceDefViewModel>();
            foreach (var serviceObj in softPanelDef.services)
            {
                // Keys starting with "$" are skipped: a key "$meta" is left out, while "power" is
                // added.
                if (!serviceObj.Key.StartsWith("$"))
                {
                    SoftPanelServices.Add(new SoftPanelServiceDefViewModel(serviceObj.Value as Model.SoftPanelDef.SoftPanelServiceDef));
                }
            }
            return Task.FromResult(true);
        }
    }
}

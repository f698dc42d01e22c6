/*
 * Builds the view model for a device's soft panel: services keyed by name, plus the same services
 * in display order, each wrapping a live SoftPanelData service and its definition. Two
 * constructors cover warm-start value definitions and regular panel definitions. Afterwards, Merge
 * pushes updated data into the matching services, and RefreshTimestamps asks every element to
 * refresh its time.
 */
using Talratix.Model;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Talratix.ViewModel {
    class SoftPanelViewModel : BaseObservable {

        public ObservableDictionary<string, ServiceViewModel> Services { get; } =
            new ObservableDictionary<string, ServiceViewModel>();

        public ObservableCollection<ServiceViewModel> SortedServices { get; } =
            new ObservableCollection<ServiceViewModel>();

        public bool HasServices { get; }
        public bool HasBasicServices { get; }
        /// <summary>
        /// Assignable only in the constructors; the regular-panel constructor ORs it across the
        /// services it counts.
        /// </summary>
        public readonly bool HasAdvanced = false;

        public SoftPanelData Data { get; }

        public SoftPanelViewModel(AppWarmStartValuesDef def, SoftPanelData data) {
            Data = data;

            // Every warm-start service definition is paired with the single customizable-values
            // data service. Other definition types are skipped, and with none kept both Has flags
            // stay false.
            foreach (KeyValuePair<string, BaseServiceDef> serviceDef in def.services) {
                if (serviceDef.Value is AppWarmStartValuesServiceDef) {
                    ServiceViewModel svm = new ServiceViewModel((serviceDef.Value as AppWarmStartValuesServiceDef), data.services[Constants.SERVICE_CUSTOMIZABLE_VALUES]);
                    Services.Add(serviceDef.Key, svm);
                    SortedServices.Add(svm);
                    HasServices = true;
                    HasBasicServices = true;
                }
            }
        }

        public SoftPanelViewModel(SoftPanelData data, SoftPanelDef def, string commandKeyPrefix) {

            Data = data;

            int numServices = 0;
            foreach (SoftPanelDef.SoftPanelServiceDef sd in def.SortedServices) {
                // Services without data, or whose view model is empty, are left out of both
                // collections.
                if (data.services.ContainsKey(sd.Name)) {
                    ServiceViewModel svm = new ServiceViewModel(data.services[sd.Name], sd,
                        sd.Name, out bool hasAdvanced, commandKeyPrefix);
                    if (!svm.IsEmpty) {
                        Services.Add(sd.Name, svm);
                        SortedServices.Add(svm);
                        // Services whose names start with "$" are listed but count toward neither
                        // HasServices nor HasAdvanced. For example, a panel whose only service is
                        // "$x" gives HasServices false even though SortedServices holds one entry.
                        if (!sd.Name.StartsWith("$")) {
                            HasAdvanced |= hasAdvanced;
                            numServices++;
                        }
                    }
                }
            }
            HasServices = numServices > 0;

            // Needs one service that is not a config service and has a non-advanced element. A
            // definition that is not a SoftPanelServiceDef counts as non-config, and this check
            // runs over all services, "$"-prefixed ones included.
            HasBasicServices = HasServices &&
                Services.Any(service => {
                    return
                    !((service.Value.Def as SoftPanelDef.SoftPanelServiceDef)?.IsConfig ?? false) &&
                     service.Value.Elements.Any(element => !element.Def.Advanced);
                });
        }

        public void Merge(SoftPanelData data) {
            foreach (KeyValuePair<string, SoftPanelData.Service> service in data.services) {
                // Matches by definition name with a linear search for each incoming service. A
                // data service with no view model is ignored.
                SortedServices.FirstOrDefault(s => s.Def.Name == service.Value.Def.Name)?.Merge(service.Value);
            }
        }

        public void RefreshTimestamps() {
            foreach (KeyValuePair<string, ServiceViewModel> service in Services) {
                foreach (BaseSoftPanelElementViewModel element in service.Value.Elements) {
                    element.RefreshTimestamp();
                }
            }
        }
    }
}

/*
 * Builds the configuration entries from the target's config in the DdiState parsed from JSON. It
 * also turns edited values back into a per-service JSON object and stores that object on the same
 * state. Entries follow the config's property order, and those flagged advanced are skipped.
 */
using Talratix.Model;
using Talratix.ViewModel;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Talratix
{
    internal class DdiConfigViewModel : ConnectedViewModel
    {
        public string Name { get; }
        private List<DdiConfigEntry> configurations;
        public List<DdiConfigEntry> Configurations
        {
            get => configurations;
            private set
            {
                configurations = value;
                OnPropertyChanged("Configurations");
            }
        }

        public DdiState State { get; }

        public DdiConfigViewModel(string json)
        {
            State = new DdiState(json);
            Name = State.SelectedSoftDeviceName;
            
            var target = State.Target;
            GenerateConfigSteps(target.Config, target.ConfigServiceName);
        }

        private void GenerateConfigSteps(JObject config, string configServiceName)
        {
            // An empty config leaves Configurations null rather than an empty list. Each property
            // value must be a JSON object, or the cast throws.
            if (config.Count > 0)
            {
                Configurations = new List<DdiConfigEntry>();

                foreach (var property in config)
                {
                    var config_entry = new DdiConfigEntry(configServiceName, property.Key, (JObject)property.Value);
                    if (!config_entry.Hidden)
                    {
                        Configurations.Add(config_entry);
                    }
                }
            }
        }

        public void ApplyConfig(IList<VariableHolder> holders)
        {
            var config = new JObject();
            /*
             * {
             *       "123-abc-004-xyz": {
             *          "pVars" : {
             *             "Index": { "value": 2 },
             *             "Asdf": { "value": 100000 },
             *          }
             *       }
             * }
             */

            foreach (var holder in holders)
            {
                // Variables whose type decorator is a PVar with access "r" are left out; any other
                // decorator counts as writable.
                var isReadOnly = (holder.VariableDef.TypeDecorator as PVar)?.access == "r";
                if (isReadOnly)
                    continue;

                // Each service's group is created on first use, so holders from several services
                // end up under separate keys.
                if (config[holder.VariableDef.ServiceName] == null)
                    config[holder.VariableDef.ServiceName] = new JObject { ["pVars"] = new JObject() };

                var key = holder.VariableDef.Name;
                var value = Util.TokenFromObject(holder.Value);
                // A later holder with the same service and name overwrites the earlier value.
                config[holder.VariableDef.ServiceName]["pVars"][key] = value;
            }

            // Replaces any earlier discovery config on the state rather than merging into it.
            State.DiscoveryConfig = config;
        }
    }
}

/*
 * Builds one soft panel's service definitions from a JSON object keyed by service name, flagging
 * the service whose key equals configService. Services are kept both in a name-keyed dictionary
 * and in a list sorted ascending by SortOrder.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    // Represents a single soft panel
    internal class SoftPanelDef : BaseSoftPanelDef
    {
        // A derived "version" of ServiceDef that "remembers" whether it's the config service
        internal class SoftPanelServiceDef : BaseServiceDef
        {
            public bool IsConfig { get; protected set; }

            public override bool VisibleInPanel
            {
                get
                {
                    // Hidden when the name starts with SYSTEM_SERVICE_INDICATOR or the service is
                    // the config service.
                    return !Name.StartsWith(Constants.SYSTEM_SERVICE_INDICATOR) && !IsConfig;
                }
            }

            public SoftPanelServiceDef(JObject serviceDef, string key, bool isConfig) : base(serviceDef, key)
            {
                IsConfig = isConfig;
            }
        }

        public SoftPanelDef(JObject definition, string configService)
        {
            SortedServices = new List<SoftPanelServiceDef>();
            ConfigService = configService;
            services = new Dictionary<string, BaseServiceDef>();
            // A null definition leaves empty collections and ShowConfigService false; the
            // parameterless constructor takes this path.
            if (definition == null)
            {
                return;
            }

            foreach (var serviceDef in definition)
            {
                string serviceName = serviceDef.Key;

                bool isConfigService = (serviceDef.Key == configService);
                // Each service value must be a JObject, or the cast throws.
                var newService = new SoftPanelServiceDef((JObject)serviceDef.Value, serviceDef.Key, isConfigService);
                services.Add(serviceName, newService);
                SortedServices.Add(newService);
            }

            // List.Sort is not stable, so services with equal SortOrder may end up in any relative
            // order.
            SortedServices.Sort(new AscendingSorter());
            // Throws KeyNotFoundException when configService is set but is not a key of the
            // definition.
            ShowConfigService = (ConfigService != null) && (!services[ConfigService].Advanced);
        }

        public SoftPanelDef() : this(null, null)
        {
        }

        public                                              int ServiceCount
        {
            get
            {
                // Counts only names not starting with "$", so {"$system","a","b"} gives 2; a null
                // or empty dictionary gives 0.
                if ((services != null) && (services.Count > 0))
                {
                    int result = 0;
                    foreach (string serviceName in services.Keys)
                    {
                        if (!serviceName.StartsWith("$"))
                        {
                            result++;
                        }
                    }
                    return result;
                }

                return 0;
            }
        }

        // Name of the config service. Could be null
        public string ConfigService { get; }
        public bool ShowConfigService { get; }

        public List<SoftPanelServiceDef> SortedServices { get; }
    }
}

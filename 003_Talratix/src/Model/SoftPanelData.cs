/*
 * Holds a soft panel's live variable values, keyed by service name and then by pvar name, built
 * from a BaseSoftPanelDef and optionally seeded from stored JSON. MergeVars applies incoming
 * updates, skipping older ones and overlaying object-typed values field by field. Clear resets
 * values left by older connections, and UpdateStructure reshapes services and pvars to match a
 * newer definition. The lock and the app status are read from the "$system" service.
 * UpdateStructure and MergeVars raise change notifications through BaseObservable; Clear raises
 * none.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Talratix.Model
{
    internal class SoftPanelData : BaseObservable
    {
        /// <summary>
        /// Shared sentinel built with the private constructor, so it has no services and a null
        /// softPanelDef; IsEmpty compares against this one instance and does not test whether
        /// services is empty.
        /// </summary>
        public static readonly SoftPanelData Empty = new SoftPanelData();

        private BaseSoftPanelDef softPanelDef;

        public bool IsEmpty
        {
            get { return this == Empty; }
        }

        public bool EventRateExceeded { get; set; }

        internal class Service
        {
            public BaseServiceDef Def { get; internal set; }
            /// <summary>
            /// Keyed by pvar name; filled from the definition in the constructor, then grown,
            /// trimmed or given new definitions by SoftPanelData's merge and restructure methods.
            /// </summary>
            public readonly Dictionary<string, Variable> pvars = new Dictionary<string, Variable>();

            /// <summary>
            /// With a null definition, or one without Pvars, no variables are created and pvarData
            /// is ignored, because SetPvarData runs only inside the Pvars check.
            /// </summary>
            public Service(BaseServiceDef serviceDef, Dictionary<string, object> pvarData = null)
            {
                Def = serviceDef;
                if (serviceDef?.Pvars != null)
                {
                    foreach (var pvarKey in serviceDef.Pvars.Keys)
                    {
                        var variable = new Variable(serviceDef.Pvars[pvarKey]);
                        pvars.Add(pvarKey, variable);
                    }

                    // Now iterate over any existing pvarData fields and initialize them
                    SetPvarData(pvarData);
                }
            }

            /// <summary>
            /// Applies only keys that already exist from the definition and skips unknown ones.
            /// Each entry must be a JObject, or the cast throws. Its "value" and "timestamp" fields
            /// are optional, and a missing field leaves that part of the variable unchanged.
            /// </summary>
            public void SetPvarData(Dictionary<string, object> pvarData)
            {
                if (pvarData != null)
                {
                    foreach (var pvarKey in pvarData.Keys)
                    {
                        if (pvars.ContainsKey(pvarKey))
                        {
                            var pvarInfo = (JObject)pvarData[pvarKey];
                            var variable = pvars[pvarKey];
                            if (pvarInfo != null)
                            {
                                if (pvarInfo["value"] != null)
                                {
                                    variable.Value = pvarInfo["value"].ToObject<Object>();
                                }

                                if (pvarInfo["timestamp"] != null)
                                {
                                    variable.Timestamp = pvarInfo["timestamp"].ToObject<long>();
                                }
                            }
                        }
                    }
                }
            }
        }

        internal class Lock
        {
            public enum LockStatus
            {
                UNLOCKED,
                LOCKED
            }

            public enum LockType
            {
                NONE,
                EXCLUSIVE,
                SHARED
            }

            /// <summary>
            /// Matching is exact and case-sensitive: "exclusive" and "shared" map to their types,
            /// while null, empty or any other text, such as "Exclusive", gives NONE.
            /// </summary>
            public static LockType GetLockType(string type)
            {
                if (string.IsNullOrEmpty(type))
                {
                    return LockType.NONE;
                }

                if ("exclusive".Equals(type))
                {
                    return LockType.EXCLUSIVE;
                }

                if ("shared".Equals(type))
                {
                    return LockType.SHARED;
                }

                return LockType.NONE;
            }

            internal class Subject
            {
                public Subject(JToken obj)
                {
                    Type = obj.StringOrEmpty("type");
                    Id = obj.StringOrEmpty("id");
                    UserId = obj.LongOrZero("userId");
                }

                public string Type { get; }
                public string Id { get; }
                public long UserId { get; }
            }

            public LockStatus Status { get; }
            public LockType Type { get; }
            public List<Subject> Subjects { get; }

            /// <summary>
            /// A status other than "unlocked" or "locked" leaves Status at its default, UNLOCKED,
            /// the first enum member. Subjects stays null when the "subjects" key is absent, so
            /// callers must check it before iterating.
            /// </summary>
            public Lock(JObject obj)
            {
                var status = obj.StringOrEmpty("status");
                if ("unlocked".Equals(status))
                {
                    Status = LockStatus.UNLOCKED;
                }
                else if ("locked".Equals(status))
                {
                    Status = LockStatus.LOCKED;
                }

                var type = obj["type"]?.ToString();
                Type = GetLockType(type);
                var subjects = obj["subjects"];
                if (subjects != null)
                {
                    Subjects = new List<Subject>();
                    foreach (JToken subject in subjects)
                    {
                        Subjects.Add(new Subject(subject));
                    }
                }
            }
        }

        /// <summary>
        /// May also hold services that are not in the definition; MergeVars adds these with a null
        /// Def when an update names an unknown service.
        /// </summary>
        public Dictionary<string, Service> services = new Dictionary<string, Service>();

        private SoftPanelData()
        {
        }

        /// <summary>
        /// Creates a default Variable for every pvar of each defined service; a null def throws
        /// NullReferenceException.
        /// </summary>
        public SoftPanelData(BaseSoftPanelDef def)
        {
            softPanelDef = def;

            foreach (var serviceName in def.services.Keys)
            {
                services.Add(serviceName, new Service(def.services[serviceName]));
            }
        }

        /// <summary>
        /// Works like the previous constructor, but a service whose name appears in pvarData gets
        /// those stored values applied; a null pvarData, or a missing or null entry, gives default
        /// variables.
        /// </summary>
        public SoftPanelData(BaseSoftPanelDef def, Dictionary<string, Dictionary<string, object>> pvarData)
        {
            softPanelDef = def;
            foreach (var serviceName in def.services.Keys)
            {
                Dictionary<string, object> innerDict = null;
                if (pvarData != null && pvarData.ContainsKey(serviceName))
                {
                    innerDict = pvarData[serviceName];
                }

                services.Add(serviceName, innerDict != null ? new Service(def.services[serviceName], innerDict) : new Service(def.services[serviceName]));
            }
        }

        // Update the SoftPanelData from the latest SoftPanelDef
        public void UpdateStructure(SoftPanelData source)
        {
            // First remove any services that are no longer in the source
            var removeList = new List<string>();
            // Kept services keep their existing Variable objects, so current values survive; only
            // Def and each kept pvar's VariableDef are replaced. Removals are collected and
            // applied after the loop, because a Dictionary cannot change while its keys are
            // enumerated. For example, current {A,B} with source {B,C} drops A, updates B in place
            // and adds C.
            foreach (var serviceName in services.Keys)
            {
                if (source.services.ContainsKey(serviceName))
                {
                    var service = source.services[serviceName];
                    services[serviceName].Def = service.Def;

                    // Now remove/add any pvars
                    var pvarRemoveList = new List<string>();
                    foreach (var pvarName in services[serviceName].pvars.Keys)
                    {
                        if (service.pvars.ContainsKey(pvarName))
                        {
                            services[serviceName].pvars[pvarName].VariableDef = service.pvars[pvarName].VariableDef;
                        }
                        else
                        {
                            pvarRemoveList.Add(pvarName);
                        }
                    }

                    foreach (var removePVarName in pvarRemoveList)
                    {
                        services[serviceName].pvars.Remove(removePVarName);
                    }

                    // ...and add any new ones
                    foreach (var pvarName in service.pvars.Keys)
                    {
                        if (!services[serviceName].pvars.ContainsKey(pvarName))
                        {
                            // New pvars, and new services further down, are the source's own
                            // instances, so the source and this object share them afterwards.
                            services[serviceName].pvars.Add(pvarName, service.pvars[pvarName]);
                        }
                    }
                }
                else
                {
                    removeList.Add(serviceName);
                }
            }

            foreach (var removeName in removeList)
            {
                services.Remove(removeName);
            }

            // Now add any new services from the source
            foreach (var serviceName in source.services.Keys)
            {
                if (!services.ContainsKey(serviceName))
                {
                    services.Add(serviceName, source.services[serviceName]);
                }
            }

            // Replaced last so that Clear and DefMatches work against the new definition from then
            // on.
            softPanelDef = source.softPanelDef;

            OnAllPropertiesChanged();
        }

        /// <summary>
        /// Applies every entry of vars to one service with the same timestamp and connectionId. An
        /// unknown service is created with no definition, and an unknown pvar is added directly
        /// with no VariableDef, skipping the timestamp check.
        /// </summary>
        public void MergeVars(String serviceId, JObject vars, long timestamp, long connectionId)
        {
            if (!services.ContainsKey(serviceId))
            {
                services.Add(serviceId, new Service(null));
            }

            var service = services[serviceId];

            foreach (var pvarValue in vars)
            {
                if (service.pvars.ContainsKey(pvarValue.Key))
                {
                    InternalMergeIntoService(pvarValue, timestamp, service.pvars, connectionId);
                }
                else
                {
                    service.pvars.Add(pvarValue.Key, new Variable(null) { Timestamp = timestamp, Value = pvarValue.Value.ToObject<Object>(), ConnectionId = connectionId });
                }
            }

            OnPropertyChanged("PVars");
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Each element must be a JArray of [service, pvar, value, timestamp]. For example,
        /// ["svc","speed",12,1700] sets svc.speed to 12 unless the stored timestamp is greater than
        /// 1700. A wrong element type or entry type makes the casts throw.
        /// </summary>
        public void MergeVars(JArray pVarValues, long connectionId)
        {
            foreach (JArray triplet in pVarValues)
            {
                var serviceName = (string)triplet[0];
                var pvarName = (string)triplet[1];
                var pvarValue = triplet[2];
                var timestamp = (long)triplet[3];

                if (!services.ContainsKey(serviceName))
                {
                    services.Add(serviceName, new Service(null));
                }

                var service = services[serviceName];

                if (service.pvars.ContainsKey(pvarName))
                {
                    InternalMergeIntoService(pvarName, pvarValue, timestamp, service.pvars, connectionId);
                }
                else
                {
                    service.pvars.Add(pvarName, new Variable(null) { Timestamp = timestamp, Value = pvarValue.ToObject<Object>(), ConnectionId = connectionId });
                }
            }

            OnPropertyChanged("PVars");
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Drops the update when the stored timestamp is newer; an equal timestamp still applies,
        /// so same-time updates take effect in arrival order. An object-typed pvar that already has
        /// a value gets the incoming fields laid over a copy: {"a":1,"b":2} plus {"b":5} gives
        /// {"a":1,"b":5}, and keys absent from the update are kept. Other types, and object pvars
        /// with no value yet, are replaced outright.
        /// </summary>
        private void InternalMergeIntoService(string pvarId, JToken pvarValue, long timestamp, Dictionary<string, Variable> dict, long connectionId)
        {
            var variable = dict[pvarId];
            if (variable.Timestamp > timestamp)
            {
                return;
            }

            var varDef = variable.GetVariableDef();
            if (varDef?.Type == VarType.Object)
            {
                // Object; need to do an overlay merge
                if (variable.Value != null)
                {
                    // DeepClone builds a new object, so the previous Value instance is not changed
                    // in place. Both the old value and the update must be JObjects, or the casts
                    // throw InvalidCastException.
                    var newVal = (JObject)((JObject)variable.Value).DeepClone();
                    foreach (var subKVP in (JObject)pvarValue)
                    {
                        newVal[subKVP.Key] = subKVP.Value;
                    }

                    variable.Value = newVal;
                    variable.Timestamp = timestamp;
                    variable.ConnectionId = connectionId;
                }
                else
                {
                    // Stored as the raw JToken here, whereas the non-object branch below converts
                    // it with ToObject first.
                    variable.Value = pvarValue;
                    variable.Timestamp = timestamp;
                    variable.ConnectionId = connectionId;
                }
            }
            else
            {
                var newVal = pvarValue.ToObject<object>();
                // Everything else; just overwrite
                variable.Value = newVal;
                variable.Timestamp = timestamp;
                variable.ConnectionId = connectionId;
            }
        }

        /// <summary>
        /// Adapter that lets the per-service MergeVars pass each JObject property pair straight
        /// through.
        /// </summary>
        private void InternalMergeIntoService(KeyValuePair<string, JToken> pvar, long timestamp, Dictionary<string, Variable> dict, long connectionId)
        {
            InternalMergeIntoService(pvar.Key, pvar.Value, timestamp, dict, connectionId);
        }

        /// <summary>
        /// Sets Value to null and Timestamp to 0 for every pvar last written under a lower
        /// connectionId, while values already received on the given connection stay. The zero
        /// timestamp lets the next merge pass the age check. The config service is skipped only
        /// when the definition is a SoftPanelDef with a non-null ConfigService.
        /// </summary>
        public void Clear(long connectionId)
        {
            string configServiceName = null;
            if (softPanelDef is SoftPanelDef softPanelDef1)
            {
                configServiceName = softPanelDef1.ConfigService;
            }

            foreach (var serviceName in services.Keys)
            {
                if (configServiceName != null && serviceName == configServiceName) continue;
                foreach (var pvarName in services[serviceName].pvars.Keys)
                {
                    if (services[serviceName].pvars[pvarName].ConnectionId < connectionId)
                    {
                        services[serviceName].pvars[pvarName].Value = null;
                        services[serviceName].pvars[pvarName].Timestamp = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when "$system" or the named pvar is missing; otherwise returns the raw
        /// stored value.
        /// </summary>
        private object GetSystemPvar(string name)
        {
            if (!services.ContainsKey("$system"))
            {
                return null;
            }

            if (services["$system"].pvars == null || !services["$system"].pvars.ContainsKey(name))
            {
                return null;
            }

            return services["$system"].pvars[name].Value;
        }

        /// <summary>
        /// Returns null unless the "lock" value is a JObject, so a value stored in any other form
        /// counts as no lock.
        /// </summary>
        public Lock GetLock()
        {
            var lockValue = GetSystemPvar("lock");
            if (lockValue != null && lockValue is JObject)
            {
                return new Lock((JObject)lockValue);
            }
            return null;
        }

        /// <summary>
        /// Any value other than the four known strings, including a missing or non-string value,
        /// reports Stopped. An unknown string is also logged as an error.
        /// </summary>
        public AppStatus AppStatus
        {
            get
            {
                var pvarValue = GetSystemPvar("status");
                if (pvarValue != null && pvarValue is string)
                {
                    switch ((string)pvarValue)
                    {
                        case "stopped":
                            return AppStatus.Stopped;
                        case "stopping":
                            return AppStatus.Stopping;
                        case "started":
                            return AppStatus.Started;
                        case "starting":
                            return AppStatus.Starting;
                        default:
                            Log.Error("Unknown app status: " + (string)pvarValue);
                            break;
                    }
                }

                // If we haven't read the app status yet, assume Stopped
                return AppStatus.Stopped;
            }
        }

        public static AppStatus DetermineAppStatus(SoftPanelData pvars)
        {
            return pvars != null ? pvars.AppStatus : AppStatus.Stopped;
        }

        /// <summary>
        /// Compares the service counts, then each service of the current definition against the
        /// service of the same name using its Equals. On Empty, whose softPanelDef is null, this
        /// throws.
        /// </summary>
        public bool DefMatches(BaseSoftPanelDef softPanel)
        {
            if (softPanel.services.Count != softPanelDef.services.Count)
            {
                return false;
            }

            foreach (var serviceName in softPanelDef.services.Keys)
            {
                if (!softPanel.services.ContainsKey(serviceName))
                {
                    return false;
                }

                if (!softPanelDef.services[serviceName].Equals(softPanel.services[serviceName]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}

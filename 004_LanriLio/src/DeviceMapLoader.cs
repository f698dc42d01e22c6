/*
 * Builds two lookup tables for channel access from a JSON device map and a service container. One
 * table is keyed by service UUID, service instance, characteristic UUID and characteristic
 * instance; the other is keyed by device name and channel name. The constructor parses and
 * validates in one pass: malformed entries throw LanriLioException, while services or
 * characteristics the container cannot resolve are logged as warnings and skipped. FindEntry and
 * FindBinding only read the finished tables, and for each stored channel both paths reach the same
 * AccessEntry object.
 */
using LanriLio.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;

internal class DeviceMapLoader
{
    private readonly Logger logger;
    /// <summary>
    /// Four-level index from service UUID to service instance to characteristic UUID to
    /// characteristic instance, ending in the AccessEntry. Inner levels are created on demand, so
    /// devices naming the same service share one branch, and a later channel on the same
    /// characteristic instance replaces the earlier entry.
    /// </summary>
    private Dictionary<Guid, Dictionary<int, Dictionary<Guid, Dictionary<int, AccessEntry>>>> entries;
    /// <summary>
    /// Device name to channel name to DeviceEntry; each DeviceEntry points at the same AccessEntry
    /// object stored in entries.
    /// </summary>
    private Dictionary<string, Dictionary<string, DeviceEntry>> bindings;

    /// <summary>
    /// Null-safe type test: a missing JSON property comes back as null from the JObject indexer,
    /// and this reports it as not matching, so callers treat absent and wrongly typed values alike.
    /// </summary>
    private static bool IsOfType(JToken token, JTokenType type) => token != null && token.Type == type;

    /// <summary>
    /// Rounds a bit count up to whole bytes: 0 gives 0, 1 to 8 give 1, 9 gives (8 / 8) + 1 = 2, 16
    /// gives 2, and 17 gives 3.
    /// </summary>
    private int ByteCount(int bits)
    {
        if (bits == 0)
            return 0;

        return (bits - 1) / 8 + 1;
    }

    /// <summary>
    /// Reads the bit count from the first capture group of the first pattern only, with no fallback
    /// pattern or fixed names, so a type string GetByteSize accepts can still fail here with
    /// ArgumentException rather than LanriLioException.
    /// </summary>
    private int ParseBits(string type)
    {
        Match match = Regex.Match(type, ResourceStrings.Lookup(35053));
        if (!match.Success)
            throw new ArgumentException(ResourceStrings.Lookup(34840));

        return Convert.ToInt32(match.Groups[1].Value);
    }

    /// <summary>
    /// Tries the first pattern, then the second, and converts the first capture group through
    /// ByteCount (a captured 12 gives 2). Without a match, a fixed set of type names maps to 1, 2,
    /// 4, 8 or 0, and any other string throws LanriLioException.
    /// </summary>
    private int GetByteSize(string type)
    {
        Match match = Regex.Match(type, ResourceStrings.Lookup(35053));
        if (!match.Success)
            match = Regex.Match(type, ResourceStrings.Lookup(34864));

        if (match.Success)
            return ByteCount(Convert.ToInt32(match.Groups[1].Value));

        if (type == ResourceStrings.Lookup(18284) || type == ResourceStrings.Lookup(37725))
            return 1;
        if (type == ResourceStrings.Lookup(38093))
            return 2;
        if (type == ResourceStrings.Lookup(38142) || type == ResourceStrings.Lookup(37945) || type == ResourceStrings.Lookup(38132))
            return 4;
        if (type == ResourceStrings.Lookup(37921))
            return 8;
        if (type == ResourceStrings.Lookup(37929) || type == ResourceStrings.Lookup(37971) ||
            type == ResourceStrings.Lookup(38118) || type == ResourceStrings.Lookup(34848))
            return 0;

        throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(34903) + type + ResourceStrings.Lookup(12124), false));
    }

    /// <summary>
    /// Only four-character strings are wrapped in a looked-up prefix and suffix; every other length
    /// goes to the Guid constructor unchanged, which throws on a malformed value.
    /// </summary>
    private Guid ParseUuid(string uuid)
    {
        if (uuid.Length == 4)
            uuid = ResourceStrings.Lookup(34887) + uuid + ResourceStrings.Lookup(34888);

        return new Guid(uuid);
    }

    public DeviceMapLoader(JObject map, ServiceContainer services)
    {
        logger = Logger.GetInstance(ResourceStrings.Lookup(34917), ResourceStrings.Lookup(7670));

        if (map == null || map.Type != JTokenType.Object)
            throw new LanriLioException(new ConfigurationError(ResourceStrings.Lookup(19721), false));

        entries = new Dictionary<Guid, Dictionary<int, Dictionary<Guid, Dictionary<int, AccessEntry>>>>();
        bindings = new Dictionary<string, Dictionary<string, DeviceEntry>>();

        // Each top-level property is one device, and its property name becomes the key in
        // bindings.
        foreach (KeyValuePair<string, JToken> device in map)
        {
            string deviceName = device.Key;
            JToken deviceToken = device.Value;

            // The service descriptor must be an object holding a string UUID; a failure here
            // aborts the whole load, not just this device.
            if (!IsOfType(deviceToken[ResourceStrings.Lookup(21195)], JTokenType.Object) ||
                !IsOfType(deviceToken[ResourceStrings.Lookup(21195)][ResourceStrings.Lookup(24686)], JTokenType.String))
                throw new LanriLioException(new NetworkError(string.Concat(ResourceStrings.Lookup(23250), deviceName, ResourceStrings.Lookup(19798)), false));

            JToken serviceToken = deviceToken[ResourceStrings.Lookup(21195)];
            Guid serviceUuid = ParseUuid((string)serviceToken[ResourceStrings.Lookup(24686)]);
            // A missing or non-integer instance falls back to 0.
            int serviceInstance = IsOfType(serviceToken[ResourceStrings.Lookup(21537)], JTokenType.Integer)
                ? (int)serviceToken[ResourceStrings.Lookup(21537)]
                : 0;

            GattService service = services.FindService(serviceUuid, serviceInstance);
            // A service the container does not return is logged and the device is skipped before
            // any bindings entry exists for it, so FindBinding on that device name throws.
            if (service == null)
            {
                logger.Warning(string.Format(ResourceStrings.Lookup(35216), serviceUuid, serviceInstance));
                continue;
            }

            // A device without a channel object is skipped silently, also before its bindings
            // entry is created.
            if (!IsOfType(deviceToken[ResourceStrings.Lookup(23208)], JTokenType.Object))
                continue;

            Dictionary<int, Dictionary<Guid, Dictionary<int, AccessEntry>>> serviceInstances;
            if (!entries.TryGetValue(serviceUuid, out serviceInstances))
            {
                serviceInstances = new Dictionary<int, Dictionary<Guid, Dictionary<int, AccessEntry>>>();
                entries[serviceUuid] = serviceInstances;
            }

            Dictionary<Guid, Dictionary<int, AccessEntry>> characteristics;
            if (!serviceInstances.TryGetValue(serviceInstance, out characteristics))
            {
                characteristics = new Dictionary<Guid, Dictionary<int, AccessEntry>>();
                serviceInstances[serviceInstance] = characteristics;
            }

            // Created only after the checks above pass; channels later skipped for an unresolved
            // characteristic are simply absent from it.
            bindings[deviceName] = new Dictionary<string, DeviceEntry>();

            foreach (KeyValuePair<string, JToken> channel in (JObject)deviceToken[ResourceStrings.Lookup(23208)])
            {
                string channelName = channel.Key;
                JToken channelToken = channel.Value;

                // Every channel needs two string fields plus a characteristic descriptor with a
                // string UUID; any gap aborts the load with the device and channel names in the
                // message.
                if (!IsOfType(channelToken[ResourceStrings.Lookup(6866)], JTokenType.String) ||
                    !IsOfType(channelToken[ResourceStrings.Lookup(35251)], JTokenType.String) ||
                    !IsOfType(channelToken[ResourceStrings.Lookup(21195)], JTokenType.Object) ||
                    !IsOfType(channelToken[ResourceStrings.Lookup(21195)][ResourceStrings.Lookup(24686)], JTokenType.String))
                    throw new LanriLioException(new NetworkError(string.Concat(ResourceStrings.Lookup(23250), deviceName, ResourceStrings.Lookup(19816), channelName, ResourceStrings.Lookup(19798)), false));

                string kind = (string)channelToken[ResourceStrings.Lookup(6866)];
                // Only two kinds are accepted, and only the second can carry the option fields
                // parsed below.
                if (kind != ResourceStrings.Lookup(24967) && kind != ResourceStrings.Lookup(20113))
                    throw new LanriLioException(new NetworkError(string.Concat(ResourceStrings.Lookup(23250), deviceName, ResourceStrings.Lookup(19816), channelName, ResourceStrings.Lookup(35258), kind, ResourceStrings.Lookup(35235)), false));

                string access = (string)channelToken[ResourceStrings.Lookup(35251)];
                JToken characteristicToken = channelToken[ResourceStrings.Lookup(21195)];
                Guid characteristicUuid = ParseUuid((string)characteristicToken[ResourceStrings.Lookup(24686)]);
                int characteristicInstance = IsOfType(characteristicToken[ResourceStrings.Lookup(21537)], JTokenType.Integer)
                    ? (int)characteristicToken[ResourceStrings.Lookup(21537)]
                    : 0;

                DescriptorSet characteristic = service.FormatKey(characteristicUuid, characteristicInstance);
                // A characteristic the service cannot resolve is logged and the channel skipped,
                // so neither table gets an entry for it.
                if (characteristic == null)
                {
                    logger.Warning(string.Format(ResourceStrings.Lookup(35314), characteristicUuid, characteristicInstance));
                    continue;
                }

                Dictionary<int, AccessEntry> instances;
                if (!characteristics.TryGetValue(characteristicUuid, out instances))
                {
                    instances = new Dictionary<int, AccessEntry>();
                    characteristics[characteristicUuid] = instances;
                }

                // Access flags come from whether a character appears anywhere in the access
                // string: "rw" gives both, "r" gives read only, and a string with neither yields
                // no access without raising an error.
                var entry = new AccessEntry
                {
                    DeviceName = deviceName,
                    ChannelName = channelName,
                    Kind = kind,
                    CanRead = access.Contains('r'),
                    CanWrite = access.Contains('w')
                };
                var binding = new DeviceEntry { Definition = characteristic };

                // Options are parsed only for the second kind and only when given as an object;
                // otherwise Options stays null.
                if (kind == ResourceStrings.Lookup(20113) && IsOfType(channelToken[ResourceStrings.Lookup(20120)], JTokenType.Object))
                {
                    var specs = new Dictionary<string, ChannelSpec>();

                    foreach (KeyValuePair<string, JToken> field in (JObject)channelToken[ResourceStrings.Lookup(20120)])
                    {
                        string fieldName = field.Key;
                        JToken fieldToken = field.Value;

                        if (!IsOfType(fieldToken[ResourceStrings.Lookup(21195)], JTokenType.Object) ||
                            !IsOfType(fieldToken[ResourceStrings.Lookup(21195)][ResourceStrings.Lookup(5827)], JTokenType.String))
                            throw new LanriLioException(new NetworkError(string.Concat(ResourceStrings.Lookup(23250), deviceName, ResourceStrings.Lookup(19816), channelName, ResourceStrings.Lookup(35092), fieldName, ResourceStrings.Lookup(19798)), false));

                        JToken definition = fieldToken[ResourceStrings.Lookup(21195)];

                        // Description is null when the definition omits it.
                        var spec = new ChannelSpec
                        {
                            Name = (string)definition[ResourceStrings.Lookup(5827)],
                            Description = (string)definition[ResourceStrings.Lookup(35078)]
                        };
                        // Flags holds the byte size of the field's type name, so an unrecognised
                        // type name aborts the load here.
                        spec.Flags = GetByteSize(spec.Name);

                        // The presence of the minimum key switches on range parsing, which then
                        // demands integer minimum and maximum plus string type name and unit.
                        if (definition[ResourceStrings.Lookup(35087)] != null)
                        {
                            if (!IsOfType(definition[ResourceStrings.Lookup(35087)], JTokenType.Integer) ||
                                !IsOfType(definition[ResourceStrings.Lookup(35124)], JTokenType.Integer) ||
                                !IsOfType(definition[ResourceStrings.Lookup(5827)], JTokenType.String) ||
                                !IsOfType(definition[ResourceStrings.Lookup(35135)], JTokenType.String))
                                throw new LanriLioException(new NetworkError(string.Concat(ResourceStrings.Lookup(23250), deviceName, ResourceStrings.Lookup(19816), channelName, ResourceStrings.Lookup(35092), fieldName, ResourceStrings.Lookup(19798)), false));

                            var range = new ValueRange
                            {
                                Minimum = (int)definition[ResourceStrings.Lookup(35087)],
                                Maximum = (int)definition[ResourceStrings.Lookup(35124)],
                                Bits = ParseBits((string)definition[ResourceStrings.Lookup(5827)]),
                                Unit = (string)definition[ResourceStrings.Lookup(35135)]
                            };
                            // Access is the byte size of the unit string, so the unit must itself
                            // be a name GetByteSize recognises.
                            range.Access = GetByteSize(range.Unit);

                            if (definition[ResourceStrings.Lookup(35117)] != null)
                            {
                                // Labels are optional, but if present they must be a JSON object.
                                if (definition[ResourceStrings.Lookup(35117)].Type != JTokenType.Object)
                                    throw new LanriLioException(new NetworkError(string.Concat(ResourceStrings.Lookup(23250), deviceName, ResourceStrings.Lookup(19816), channelName, ResourceStrings.Lookup(35092), fieldName, ResourceStrings.Lookup(35157)), false));

                                range.Labels = new Dictionary<int, string>();

                                foreach (KeyValuePair<string, JToken> label in (JObject)definition[ResourceStrings.Lookup(35117)])
                                {
                                    int value;
                                    // Property names must convert to Int32; format or overflow
                                    // failures become a LanriLioException naming the key. Distinct
                                    // keys such as "1" and "01" both convert to 1, and the later
                                    // one overwrites the earlier at the assignment below.
                                    try
                                    {
                                        value = Convert.ToInt32(label.Key);
                                    }
                                    catch
                                    {
                                        throw new LanriLioException(new NetworkError(string.Concat(ResourceStrings.Lookup(23250), deviceName, ResourceStrings.Lookup(19816), channelName, ResourceStrings.Lookup(35092), fieldName, ResourceStrings.Lookup(35170), label.Key, ResourceStrings.Lookup(12124)), false));
                                    }

                                    // Each label value must be a JSON string.
                                    if (label.Value.Type != JTokenType.String)
                                        throw new LanriLioException(new NetworkError(string.Concat(ResourceStrings.Lookup(23250), deviceName, ResourceStrings.Lookup(19816), channelName, ResourceStrings.Lookup(35092), fieldName, ResourceStrings.Lookup(35469), label.Key, ResourceStrings.Lookup(12124)), false));

                                    range.Labels[value] = (string)label.Value;
                                }
                            }

                            spec.Range = range;
                        }

                        specs[fieldName] = spec;
                    }

                    // Fields are copied into an OrderedDictionary in the order
                    // NaturalSort.OrderNatural returns for their names, so anything iterating
                    // Options sees that order rather than the JSON order.
                    var options = new OrderedDictionary();
                    foreach (KeyValuePair<string, ChannelSpec> pair in NaturalSort.OrderNatural(specs, item => item.Key))
                        options.Add(pair.Key, pair.Value);

                    entry.Options = options;
                }

                // Entry and binding share the characteristic, and the binding refers to this exact
                // AccessEntry, so changes made through one lookup path are visible through the
                // other.
                entry.Definition = characteristic;
                binding.Entry = entry;
                // Overwrites any entry an earlier device or channel stored for the same
                // characteristic instance.
                instances[characteristicInstance] = entry;
                bindings[deviceName][channelName] = binding;
            }
        }
    }

    /// <summary>
    /// Walks entries level by level, using the service's UUID and instance and then the
    /// characteristic's ServiceUuid and Instance, and throws KeyNotFoundException at the first
    /// missing level. The service is cast to ServiceIdentity to read its UUID, so a service of any
    /// other type throws InvalidCastException.
    /// </summary>
    public AccessEntry FindEntry(DescriptorSet characteristic)
    {
        Dictionary<int, Dictionary<Guid, Dictionary<int, AccessEntry>>> serviceInstances;
        if (!entries.TryGetValue(((ServiceIdentity)characteristic.Service).ServiceUuid, out serviceInstances))
            throw new KeyNotFoundException(ResourceStrings.Lookup(35530));

        Dictionary<Guid, Dictionary<int, AccessEntry>> characteristics;
        if (!serviceInstances.TryGetValue(characteristic.Service.Instance, out characteristics))
            throw new KeyNotFoundException(ResourceStrings.Lookup(35558));

        Dictionary<int, AccessEntry> instances;
        if (!characteristics.TryGetValue(characteristic.ServiceUuid, out instances))
            throw new KeyNotFoundException(ResourceStrings.Lookup(35334));

        AccessEntry entry;
        if (!instances.TryGetValue(characteristic.Instance, out entry))
            throw new KeyNotFoundException(ResourceStrings.Lookup(35360));

        return entry;
    }

    /// <summary>
    /// Two-level lookup by device name, then channel name, using the dictionaries' default
    /// case-sensitive string comparison; each missing level throws KeyNotFoundException instead of
    /// returning null.
    /// </summary>
    public DeviceEntry FindBinding(string deviceName, string channelName)
    {
        Dictionary<string, DeviceEntry> channels;
        if (!bindings.TryGetValue(deviceName, out channels))
            throw new KeyNotFoundException(ResourceStrings.Lookup(35403));

        DeviceEntry binding;
        if (!channels.TryGetValue(channelName, out binding))
            throw new KeyNotFoundException(ResourceStrings.Lookup(35449));

        return binding;
    }

    /// <summary>
    /// Bounds, bit width, unit, unit byte size and optional integer-to-label map for one option
    /// field; built only when the field declares a minimum.
    /// </summary>
    public class ValueRange
    {
        public int Minimum;
        public int Maximum;
        public int Bits;
        public string Unit;
        public int Access;
        public Dictionary<int, string> Labels;
    }

    /// <summary>
    /// One option field: its type name, optional description, optional range, and in Flags the byte
    /// size of the type name.
    /// </summary>
    public class ChannelSpec
    {
        public string Name;
        public string Description;
        public ValueRange Range;
        public int Flags;
    }

    /// <summary>
    /// Per-channel record stored in entries: owning device and channel names, kind, read and write
    /// flags, the ordered option fields (null unless the second kind declares them) and the
    /// resolved characteristic.
    /// </summary>
    public class AccessEntry
    {
        public string DeviceName;
        public string ChannelName;
        public string Kind;
        public bool CanRead;
        public bool CanWrite;
        public OrderedDictionary Options;
        public DescriptorSet Definition;
    }

    /// <summary>
    /// Per-channel record stored in bindings, pairing the resolved characteristic with the
    /// channel's AccessEntry.
    /// </summary>
    public class DeviceEntry
    {
        public DescriptorSet Definition;
        public AccessEntry Entry;

        /// <summary>
        /// Formats the characteristic's service and the characteristic itself; the loader always
        /// sets Definition to a resolved, non-null characteristic.
        /// </summary>
        public override string ToString()
        {
            return string.Format(ResourceStrings.Lookup(35432), Definition.Service, Definition);
        }
    }
}

/*
 * Connects a device, modelled as services holding descriptor sets, to the panel-variable commands.
 * ConfigureAsync(true) builds a map from DeviceFrameHistory and Model that binds each panel
 * variable to a descriptor set and a channel layout. Every other lookup goes through that map, so
 * _State is null until that call. Outgoing values flow through ProvisionAsync, which packs JSON
 * fields into a per-panel, per-channel byte cache and hands the bytes to WriteWithEncoding.
 * Incoming bytes flow through StoreValueAsync, which updates the same cache, decodes it with the
 * same offset layout, and emits an update event when the set is subscribed. Subscriptions are
 * tracked per set under one async lock and the cache under another; a set is registered when it
 * gains its first flag and unregistered when it loses its last.
 */
using LanriLio;
using LanriLio.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static DeviceMapLoader;

/// <summary>
/// Subclasses supply Model and the transport primitives below; this base keeps the value cache and
/// the subscription bookkeeping, and converts channel values between JSON and bytes.
/// </summary>
internal abstract class StoreBase : DeviceBase
{
    /// <summary>
    /// Backs Name; set once from the constructor argument and kept apart from base.Name, which
    /// DisplayName exposes.
    /// </summary>
    private string _DeviceId;
    /// <summary>
    /// Only reached through DereferenceCount; nothing in this class changes it.
    /// </summary>
    private int _DereferenceCount;
    /// <summary>
    /// Binding map from panel and variable names to descriptor sets and channel layouts; it is
    /// replaced on each ConfigureAsync(true).
    /// </summary>
    private DeviceMapLoader _State;
    /// <summary>
    /// Guards _DataCache. BuildPayloadAsync holds it across the whole read-modify-write of a
    /// channel buffer, so two writes to different fields of one channel merge instead of
    /// overwriting each other.
    /// </summary>
    private readonly AsyncLock _PullCacheLock = new AsyncLock();
    /// <summary>
    /// Panel name to channel name to the last known bytes. Outgoing writes start from these bytes,
    /// and incoming values equal to them are dropped before decoding.
    /// </summary>
    private Dictionary<string, Dictionary<string, byte[]>> _DataCache;
    /// <summary>
    /// Guards _SubscriptionNotification. AddFlagAsync and RemoveFlagAsync take no lock themselves,
    /// so each of their callers holds this one.
    /// </summary>
    private readonly AsyncLock _SubscriptionNotificationLock = new AsyncLock();
    /// <summary>
    /// Keyed by GetEntryKey. An entry exists only while its Flags are not None, and its presence
    /// means RegisterService(set, true) succeeded for that set.
    /// </summary>
    private readonly Dictionary<string, ServiceEntry> _SubscriptionNotification = new Dictionary<string, ServiceEntry>();

    private static readonly Logger _Log = Logger.GetInstance(ResourceStrings.Lookup(38321), ResourceStrings.Lookup(7670));

    protected abstract ServiceContainer Model { get; }

    /// <summary>
    /// Receives true when a set gains its first flag and false once RemoveFlagAsync has cleared its
    /// last one.
    /// </summary>
    protected abstract Task RegisterService(DescriptorSet set, bool enable);

    protected abstract Task WriteValue(Descriptor descriptor, byte[] value);

    protected abstract Task<byte[]> ReadValue(Descriptor descriptor);

    /// <summary>
    /// Used by ProvisionAsync, which derives the ToggleState from the set's capabilities, and by
    /// the raw write-set command, which takes the state from its parameters.
    /// </summary>
    protected abstract Task WriteWithEncoding(DescriptorSet set, ToggleState state, byte[] value);

    /// <summary>
    /// Failures are swallowed by TryReadRawAsync during status collection and per entry in
    /// LoadAsync; in ReadSetAsync they propagate to the command caller.
    /// </summary>
    protected abstract Task<byte[]> ReadRaw(DescriptorSet set);

    public string Name
    {
        get => _DeviceId;
        private set => _DeviceId = value;
    }

    public int DereferenceCount { get => _DereferenceCount; protected set => _DereferenceCount = value; }

    /// <summary>
    /// The name the device advertises. Name holds the address, so the display name is kept as the
    /// base device's name, which the discovery info reports.
    /// </summary>
    public string DisplayName
    {
        get => base.Name;
        protected set => base.Name = value;
    }

    /// <summary>
    /// The version the device reported in its status read (HwId), null until it has been read.
    /// </summary>
    public long? HwVersion => (long?)HwId?[ResourceStrings.Lookup(7080)]?[ResourceStrings.Lookup(38526)]?[ResourceStrings.Lookup(38445)];

    /// <summary>
    /// Passes true to DeviceBase. The cache starts empty, and panel dictionaries are added on
    /// demand by ProvisionAsync and StoreValueAsync.
    /// </summary>
    public StoreBase(string name, ActionProtocol protocol) : base(protocol, true)
    {
        this.Name = name;
        _DataCache = new Dictionary<string, Dictionary<string, byte[]>>();
    }

    /// <summary>
    /// Drops every subscription. Sets holding Read have their control descriptor cleared, and sets
    /// holding Write lose that flag. Each failure is logged and the loop moves on to the next
    /// entry. The loop walks a snapshot because both helpers can remove the current entry from the
    /// dictionary.
    /// </summary>
    private async Task FlushEntriesAsync()
    {
        using (await _SubscriptionNotificationLock.LockAsync())
        {
            foreach (ServiceEntry subscriptionNotification in _SubscriptionNotification.Values.ToArray())
            {
                if (subscriptionNotification.Flags.HasFlag(StoreFlags.Read))
                {
                    try
                    {
                        // ClearAccessAsync drops the Read flag even when its write fails. For an
                        // entry with Read|Write, the Write branch below then finds only Write
                        // left, and removing it unregisters the set.
                        await ClearAccessAsync(subscriptionNotification.Target);
                    }
                    catch (Exception e)
                    {
                        _Log.Warning(ResourceStrings.Lookup(38332) + e.Message);
                    }
                }
                if (subscriptionNotification.Flags.HasFlag(StoreFlags.Write))
                {
                    try
                    {
                        await RemoveFlagAsync(subscriptionNotification.Target, StoreFlags.Write);
                    }
                    catch (Exception e)
                    {
                        _Log.Warning(ResourceStrings.Lookup(38347) + e.Message);
                    }
                }
            }
            // Anything still present after failed steps is dropped here without a further
            // RegisterService call, so the dictionary is always empty on return.
            _SubscriptionNotification.Clear();
        }
    }

    /// <summary>
    /// With initialize false, this only flushes subscriptions. With true, it rebuilds the field map
    /// from DeviceFrameHistory and Model, and any load failure becomes a non-retryable configuration error.
    /// </summary>
    protected override async Task ConfigureAsync(bool initialize)
    {
        if (!initialize)
        {
            await FlushEntriesAsync();
            return;
        }
        try
        {
            // Only the binding map is rebuilt; cached bytes and current subscriptions are left as
            // they are.
            _State = new DeviceMapLoader(DeviceFrameHistory, Model);
        }
        catch (Exception innerException)
        {
            throw new LanriLioException(new ConfigurationError(ResourceStrings.Lookup(31123) + innerException, false));
        }
    }

    /// <summary>
    /// Joins the two instances' string forms with no separator; for example, instances 1 and 23
    /// give "123".
    /// </summary>
    private string GetEntryKey(DescriptorSet set)
    {
        return string.Concat(set.Service.Instance, set.Instance);
    }

    /// <summary>
    /// Returns the first descriptor whose ServiceUuid equals Descriptor.Identifier. A set without
    /// one raises NetworkError naming the set instead of returning null.
    /// </summary>
    private Descriptor FindControlDescriptor(DescriptorSet set)
    {
        return set.Descriptors.FirstOrDefault((Descriptor candidate) => candidate.ServiceUuid == Descriptor.Identifier)
            ?? throw new LanriLioException(new NetworkError(string.Format(ResourceStrings.Lookup(37868), set), true));
    }

    /// <summary>
    /// Subscribes a set for value updates. The Read flag is added first, registering the set if it
    /// is new, and is removed again if the control write fails. Bookkeeping therefore keeps Read
    /// only when the write went through. The caller must hold the subscription lock.
    /// </summary>
    private async Task WriteProtectedAsync(DescriptorSet set)
    {
        await AddFlagAsync(set, StoreFlags.Read);
        Exception failure = null;
        try
        {
            Descriptor descriptor = FindControlDescriptor(set);
            // When both capability flags are present, Flag5 wins and VersionOneBytes is written.
            if (set.Capabilities.HasFlag(Capabilities.Flag5))
            {
                // ToArray gives WriteValue a fresh array, so the static byte source is never
                // handed out directly.
                await WriteValue(descriptor, Descriptor.VersionOneBytes.ToArray());
            }
            else if (set.Capabilities.HasFlag(Capabilities.Flag6))
            {
                await WriteValue(descriptor, Descriptor.VersionTwoBytes.ToArray());
            }
            else
            {
                throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(38163), true));
            }
        }
        catch (Exception e)
        {
            failure = e;
        }
        if (failure != null)
        {
            await RemoveFlagAsync(set, StoreFlags.Read);
            // Rethrowing through ExceptionDispatchInfo keeps the original stack trace after the
            // awaited cleanup above.
            ExceptionDispatchInfo.Capture(failure).Throw();
        }
    }

    /// <summary>
    /// Unsubscribes a set by writing EmptyBytes to its control descriptor. Unlike
    /// WriteProtectedAsync, it removes the Read flag whatever the outcome, so a failed write still
    /// clears local bookkeeping before the error is rethrown. Either capability flag is enough to
    /// allow the write.
    /// </summary>
    private async Task ClearAccessAsync(DescriptorSet set)
    {
        Exception failure = null;
        try
        {
            Descriptor descriptor = FindControlDescriptor(set);
            if (!set.Capabilities.HasFlag(Capabilities.Flag5) && !set.Capabilities.HasFlag(Capabilities.Flag6))
            {
                throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(38163), true));
            }
            await WriteValue(descriptor, Descriptor.EmptyBytes.ToArray());
        }
        catch (Exception e)
        {
            failure = e;
        }
        await RemoveFlagAsync(set, StoreFlags.Read);
        if (failure != null)
        {
            ExceptionDispatchInfo.Capture(failure).Throw();
        }
    }

    /// <summary>
    /// RegisterService runs before the entry is stored, so if it throws no entry exists and a later
    /// call tries registration again. For an existing key the flags are ORed in, so Read followed
    /// by Write gives Read|Write with a single registration.
    /// </summary>
    private async Task AddFlagAsync(DescriptorSet set, StoreFlags flags)
    {
        string key = GetEntryKey(set);
        if (!_SubscriptionNotification.ContainsKey(key))
        {
            await RegisterService(set, true);
            _SubscriptionNotification[key] = new ServiceEntry(set, flags);
        }
        else
        {
            _SubscriptionNotification[key].Flags |= flags;
        }
    }

    /// <summary>
    /// Clears only the given bits. Removing Write from Read|Write keeps the entry and its
    /// registration. The set is unregistered only when the result is None. Unknown keys and entries
    /// already at None are ignored.
    /// </summary>
    private async Task RemoveFlagAsync(DescriptorSet set, StoreFlags flags)
    {
        string key = GetEntryKey(set);
        if (_SubscriptionNotification.TryGetValue(key, out var value) && value.Flags != StoreFlags.None)
        {
            value.Flags &= ~flags;
            if (value.Flags == StoreFlags.None)
            {
                // The entry is removed before RegisterService(false) runs, so it is gone even if
                // that call throws.
                _SubscriptionNotification.Remove(key);
                await RegisterService(set, false);
            }
        }
    }

    /// <summary>
    /// Takes the subscription lock here, because the two helpers it calls rely on their caller for
    /// it.
    /// </summary>
    private async Task ApplyProfileAsync(DeviceEntry entry, bool enable)
    {
        DescriptorSet set = entry.Definition;
        using (await _SubscriptionNotificationLock.LockAsync())
        {
            if (enable)
            {
                await WriteProtectedAsync(set);
            }
            else
            {
                await ClearAccessAsync(set);
            }
        }
    }

    /// <summary>
    /// Maps option keys to byte offsets in a channel buffer. Plain fields advance the offset by
    /// Flags and bit fields by Range.Access. Bit fields sharing Range.Minimum form a group that
    /// reuses the group's first offset. For example, A (Flags 2), B and C (Range Minimum 0, Access
    /// 1), then D (Flags 4) give A 0, B 2, C 2 and D 3. Keys come in the order of cache.Options.
    /// </summary>
    private Dictionary<string, int> ComputeOffsets(AccessEntry cache, HashSet<string> useOnly = null)
    {
        int offset = 0;
        Dictionary<int, int> groups = new Dictionary<int, int>();
        Dictionary<string, int> offsets = new Dictionary<string, int>();
        if (cache.Options == null)
        {
            // Callers check Options before reaching here; a channel with no layout is reported as
            // a non-retryable configuration error naming the device and channel.
            throw new LanriLioException(new ConfigurationError(ResourceStrings.Lookup(23250) + cache.DeviceName + ResourceStrings.Lookup(37685) + cache.ChannelName + ResourceStrings.Lookup(37667), false));
        }
        foreach (string item in (IEnumerable)cache.Options.Keys)
        {
            ChannelSpec spec = (ChannelSpec)cache.Options[item];
            // Group bookkeeping runs before the Description check below, so a field that is then
            // skipped can still fix or rewind its group's start offset.
            if (spec.Range != null)
            {
                int group = spec.Range.Minimum;
                if (groups.ContainsKey(group))
                {
                    offset = groups[group];
                }
                else
                {
                    groups[group] = offset;
                }
            }
            // A Description marks a conditional field. Without useOnly, the layout ends at the
            // first such field. With useOnly, only fields whose Description is in the set are
            // placed, and the others are skipped without advancing the offset.
            if (spec.Description != null)
            {
                if (useOnly == null)
                {
                    break;
                }
                if (!useOnly.Contains(spec.Description))
                {
                    continue;
                }
            }
            offsets[item] = offset;
            if (spec.Range != null)
            {
                offset += spec.Range.Access;
            }
            else
            {
                offset += spec.Flags;
            }
        }
        return offsets;
    }

    /// <summary>
    /// Compares type with each listed resource string in turn, looking every one up again on each
    /// call.
    /// </summary>
    private static bool IsType(string type, params int[] keys)
    {
        return keys.Any((int key) => type == ResourceStrings.Lookup(key));
    }

    /// <summary>
    /// BitConverter reads in host order, so on a big-endian host the bytes are reversed first. On
    /// little-endian hosts the same array comes back uncopied. Callers pass arrays of exactly the
    /// width they decode.
    /// </summary>
    private static byte[] FromLittleEndian(byte[] bytes)
    {
        if (!BitConverter.IsLittleEndian)
        {
            return bytes.Reverse().ToArray();
        }
        return bytes;
    }

    /// <summary>
    /// Writes one typed value at offset. When output is null or shorter than offset plus Flags
    /// bytes, it is grown to that length.
    /// Integer types are stored little-endian over Flags bytes, whatever the platform byte order.
    /// </summary>
    private byte[] EncodeValue(ChannelSpec pushAttributeCacheInfo, JToken input, int offset, byte[] output)
    {
        // Array.Resize allocates when output is null and keeps existing bytes when growing. For
        // example, offset 3 with Flags 2 grows a 4-byte buffer to 5 bytes.
        if (output == null || output.Length < offset + pushAttributeCacheInfo.Flags)
        {
            Array.Resize(ref output, offset + pushAttributeCacheInfo.Flags);
        }
        string type = pushAttributeCacheInfo.Name;
        if (type == null)
        {
            throw new InvalidOperationException();
        }
        // Each branch first checks the JSON token type and throws InvalidOperationException on a
        // mismatch or a null token.
        if (IsType(type, 18284))
        {
            if (input?.Type != JTokenType.Boolean)
            {
                throw new InvalidOperationException();
            }
            // Booleans always occupy one byte at offset, as 1 or 0.
            output[offset] = (byte)(!(bool)input ? 0 : 1);
        }
        else if (IsType(type, 37720))
        {
            if (input?.Type != JTokenType.Integer)
            {
                throw new InvalidOperationException();
            }
            // Keeps the low two bits; for example, 6 is stored as 2.
            output[offset] = (byte)((int)input & 3);
        }
        else if (IsType(type, 37725, 37700))
        {
            if (input?.Type != JTokenType.Integer)
            {
                throw new InvalidOperationException();
            }
            // Keeps the low four bits; for example, 18 is stored as 2.
            output[offset] = (byte)((int)input & 15);
        }
        else if (IsType(type, 37705, 37747, 37754, 37757, 37732, 37743, 38038, 38041, 38018, 38020, 38030, 38064, 38074, 38076))
        {
            if (input?.Type != JTokenType.Integer)
            {
                throw new InvalidOperationException();
            }
            // Unsigned little-endian over Flags bytes; for example, 0x1234 with Flags 2 is written
            // as 34 12, and higher bytes beyond Flags are dropped.
            for (int v = 0; v < pushAttributeCacheInfo.Flags; v++)
            {
                output[offset + v] = (byte)((ulong)input >> v * 8 & 255ul);
            }
        }
        else if (IsType(type, 38054, 38057, 38097, 38107, 38082, 38085, 38093, 38132, 38142, 38118))
        {
            if (input?.Type != JTokenType.Array)
            {
                throw new InvalidOperationException();
            }
            int count = pushAttributeCacheInfo.Flags;
            IEnumerable<byte> bytes = input.ToObject<byte[]>().Take(count);
            // Take(count) drops input bytes beyond Flags. The buffer is rebuilt as prefix, new
            // bytes, then everything from offset + Flags on, so an input of exactly count bytes
            // leaves the length unchanged.
            output = output.Take(offset).Concat(bytes).Concat(output.Skip(offset + count)).ToArray();
        }
        else if (IsType(type, 38121, 37907, 37914, 37917, 37892, 37903, 37942))
        {
            if (input?.Type != JTokenType.Integer)
            {
                throw new InvalidOperationException();
            }
            int count = pushAttributeCacheInfo.Flags;
            for (int v = 0; v < count; v++)
            {
                // Shifting a long keeps the two's-complement form; for example, -2 with Flags 2 is
                // written as FE FF.
                output[offset + v] = (byte)((long)input >> v * 8 & 255L);
            }
        }
        else if (IsType(type, 37945))
        {
            if (input?.Type != JTokenType.Float)
            {
                throw new InvalidOperationException();
            }
            int count = pushAttributeCacheInfo.Flags;
            // The float's four bytes replace the Flags bytes at offset, in little-endian order
            // whatever the host.
            byte[] bytes = BitConverter.GetBytes((float)input);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            output = output.Take(offset).Concat(bytes).Concat(output.Skip(offset + count)).ToArray();
        }
        else if (IsType(type, 37921))
        {
            if (input?.Type != JTokenType.Float)
            {
                throw new InvalidOperationException();
            }
            int count = pushAttributeCacheInfo.Flags;
            // The double's eight bytes replace the Flags bytes at offset, in little-endian order
            // whatever the host.
            byte[] bytes = BitConverter.GetBytes((double)input);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            output = output.Take(offset).Concat(bytes).Concat(output.Skip(offset + count)).ToArray();
        }
        else if (IsType(type, 37929))
        {
            if (input?.Type != JTokenType.String)
            {
                throw new InvalidOperationException();
            }
            // The whole buffer becomes the UTF-8 text. Offset and any bytes already cached for
            // other fields are discarded.
            output = Encoding.UTF8.GetBytes((string)input);
        }
        else if (IsType(type, 37971))
        {
            if (input?.Type != JTokenType.String)
            {
                throw new InvalidOperationException();
            }
            // Encoding.Unicode is UTF-16 little-endian; as with UTF-8, the text replaces the whole
            // buffer.
            output = Encoding.Unicode.GetBytes((string)input);
        }
        else
        {
            throw new InvalidOperationException();
        }
        return output;
    }

    /// <summary>
    /// Writes attributeValue into a bit field inside Access bytes at offset. The field starts at
    /// bit Range.Maximum and is Range.Bits wide. Bits outside the field keep their previous values,
    /// and value bits beyond the width are masked off.
    /// </summary>
    private byte[] EncodeBits(ChannelSpec pushAttributeCacheInfo, uint attributeValue, int offset, byte[] output)
    {
        ValueRange cacheTransform = pushAttributeCacheInfo.Range;
        if (output == null || output.Length < offset + cacheTransform.Access)
        {
            Array.Resize(ref output, offset + cacheTransform.Access);
        }
        int bits = cacheTransform.Bits;
        // Builds Bits ones without shifting 1 by 32 when Bits is 32, then moves them up to bit
        // Maximum. For example, Bits 3 and Maximum 2 give ((3 << 1) + 1) << 2 = 28, that is
        // 0b11100.
        int mask = ((1 << bits - 1) - 1 << 1) + 1 << cacheTransform.Maximum;
        // Loops once per byte the mask touches. Continuing the example, value 5 becomes 20 after
        // the shift, so byte 0 has bits 2 to 4 cleared and then ORed with 20.
        for (int i = 0; mask >> i * 8 != 0; i++)
        {
            int maskByte = mask >> i * 8 & 255;
            int valueByte = (int)((attributeValue << cacheTransform.Maximum) >> i * 8) & 255;
            output[offset + i] = (byte)(output[offset + i] & ~maskByte);
            output[offset + i] = (byte)(output[offset + i] | valueByte & maskByte);
        }
        return output;
    }

    /// <summary>
    /// Merges a JSON object into the cached channel buffer, which is null when nothing is cached
    /// yet. Only keys that have an offset and appear in the message are encoded; other cached bytes
    /// stay as they were. The buffer is written back to the cache after every field. If no field
    /// applies and nothing was cached, the result is null.
    /// </summary>
    private async Task<byte[]> BuildPayloadAsync(AccessEntry cache, JObject message)
    {
        byte[] value = null;
        using (await _PullCacheLock.LockAsync())
        {
            // Indexing by DeviceName throws when the panel dictionary is missing. ProvisionAsync
            // creates the dictionary for the command's panel before calling.
            _DataCache[cache.DeviceName].TryGetValue(cache.ChannelName, out value);
            // With useOnly null, conditional fields are never placed, so a message key for one of
            // them is skipped.
            Dictionary<string, int> offsets = ComputeOffsets(cache, null);
            foreach (object current in (IEnumerable)cache.Options.Keys)
            {
                string key = (string)current;
                ChannelSpec spec = (ChannelSpec)cache.Options[current];
                if (!offsets.TryGetValue(key, out int attributeOffset) || !message.ContainsKey(key))
                {
                    continue;
                }
                if (spec.Range != null)
                {
                    // The (uint) conversion throws when the message value is not an integer.
                    _DataCache[cache.DeviceName][cache.ChannelName] = value = EncodeBits(spec, (uint)message[key], attributeOffset, value);
                }
                else
                {
                    _DataCache[cache.DeviceName][cache.ChannelName] = value = EncodeValue(spec, message[key], attributeOffset, value);
                }
            }
        }
        return value;
    }

    /// <summary>
    /// Resolves the variable's binding, builds the payload, picks the write mode from capabilities,
    /// then writes. An object with a known layout is merged into the cache field by field. A JSON
    /// array is sent as raw bytes and bypasses the cache. Any other value, including an object for
    /// a channel without options, is rejected as non-retryable.
    /// </summary>
    protected override async Task ProvisionAsync(SetPanelPVarCommand command)
    {
        DeviceEntry entry;
        try
        {
            entry = _State.FindBinding(command.HwPanelId, command.PVarName);
        }
        catch (KeyNotFoundException)
        {
            throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(38177) + command.HwPanelId + ResourceStrings.Lookup(38259) + command.PVarName + ResourceStrings.Lookup(12124), false));
        }
        // Ensures a panel dictionary exists, so BuildPayloadAsync can index it directly.
        using (await _PullCacheLock.LockAsync())
        {
            if (!_DataCache.ContainsKey(command.HwPanelId))
            {
                _DataCache[command.HwPanelId] = new Dictionary<string, byte[]>();
            }
        }
        byte[] payload;
        if (command.PVarValue?.Type == JTokenType.Object && entry.Entry.Options != null)
        {
            payload = await BuildPayloadAsync(entry.Entry, (JObject)command.PVarValue);
        }
        else if (command.PVarValue?.Type == JTokenType.Array)
        {
            try
            {
                // ToObject<byte[]> fails for elements that are not numbers in byte range; that
                // failure is reported with the panel and variable names.
                payload = command.PVarValue.ToObject<byte[]>();
            }
            catch
            {
                throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(38271) + command.HwPanelId + ResourceStrings.Lookup(38259) + command.PVarName + ResourceStrings.Lookup(12124), false));
            }
        }
        else
        {
            throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(38531) + command.HwPanelId + ResourceStrings.Lookup(38259) + command.PVarName + ResourceStrings.Lookup(12124), false));
        }
        ToggleState state;
        // Flag4 takes precedence and maps to ToggleState.Off; Flag3 alone maps to On. A set with
        // neither cannot be written this way.
        if (entry.Definition.Capabilities.HasFlag(Capabilities.Flag4))
        {
            state = ToggleState.Off;
        }
        else if (entry.Definition.Capabilities.HasFlag(Capabilities.Flag3))
        {
            state = ToggleState.On;
        }
        else
        {
            throw new LanriLioException(new NetworkError(string.Format(ResourceStrings.Lookup(38589), entry.Definition, command.HwPanelId, command.PVarName), false));
        }
        await WriteWithEncoding(entry.Definition, state, payload);
    }

    /// <summary>
    /// With no panel given, every known panel variable is refreshed. Per-entry LanriLioException
    /// failures are dropped silently, and other exceptions are logged, so one bad read does not
    /// stop the rest.
    /// </summary>
    protected override async Task LoadAsync(RefreshPanelPVarsCommand command)
    {
        // Collects bindings first and reads afterwards. With no panel, every variable under every
        // panel object is included. With a panel, PVarNames null means all of that panel's
        // variables, and named variables must each bind or the command fails before any read.
        List<DeviceEntry> entries = new List<DeviceEntry>();
        if (command.HwPanelId == null)
        {
            foreach (KeyValuePair<string, JToken> panel in DeviceFrameHistory)
            {
                if (panel.Value[ResourceStrings.Lookup(23208)]?.Type == JTokenType.Object)
                {
                    foreach (KeyValuePair<string, JToken> item in (JObject)panel.Value[ResourceStrings.Lookup(23208)])
                    {
                        entries.Add(_State.FindBinding(panel.Key, item.Key));
                    }
                }
            }
        }
        else
        {
            // A panel that is missing or not a JSON object is a retryable NetworkError.
            if (DeviceFrameHistory[command.HwPanelId]?.Type != JTokenType.Object)
            {
                throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(12078) + command.HwPanelId + ResourceStrings.Lookup(12124), true));
            }
            JObject attributes = (JObject)DeviceFrameHistory[command.HwPanelId];
            if (command.PVarNames == null)
            {
                if (attributes[ResourceStrings.Lookup(23208)]?.Type != JTokenType.Object)
                {
                    // A panel with no variable object has nothing to refresh.
                    return;
                }
                foreach (KeyValuePair<string, JToken> item in (JObject)attributes[ResourceStrings.Lookup(23208)])
                {
                    entries.Add(_State.FindBinding(command.HwPanelId, item.Key));
                }
            }
            else
            {
                foreach (string text in command.PVarNames)
                {
                    try
                    {
                        entries.Add(_State.FindBinding(command.HwPanelId, text));
                    }
                    catch
                    {
                        throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(24657) + text + ResourceStrings.Lookup(38636) + command.HwPanelId + ResourceStrings.Lookup(12124), true));
                    }
                }
            }
        }
        foreach (DeviceEntry entry in entries)
        {
            try
            {
                byte[] data = await ReadRaw(entry.Definition);
                // StoreValueAsync updates the cache and emits an update only if the bytes changed
                // and the set is subscribed.
                await StoreValueAsync(entry.Definition, data);
            }
            catch (LanriLioException)
            {
            }
            catch (Exception e)
            {
                _Log.Warning(string.Format(ResourceStrings.Lookup(38431), e));
            }
        }
    }

    /// <summary>
    /// The base reset always runs. Subscriptions change only when Policy.Enable has a value, with
    /// true subscribing each selected set and false unsubscribing it. Unlike LoadAsync, an empty
    /// PVarNames array here also means every variable of the panel.
    /// </summary>
    protected override async Task ResetAsync(UpdatePanelPVarPolicyCommand command)
    {
        await base.ResetAsync(command);
        if (!command.Policy.Enable.HasValue)
        {
            return;
        }
        List<DeviceEntry> subscriptions = new List<DeviceEntry>();
        // Broad selections (all panels, or a whole panel) tolerate per-set failures so the rest
        // still apply. Explicitly named variables rethrow the first failure, leaving the sets
        // already handled as they are.
        bool ignoreErrors = false;
        if (command.HwPanelId == null)
        {
            ignoreErrors = true;
            foreach (KeyValuePair<string, JToken> panel in DeviceFrameHistory)
            {
                if (panel.Value[ResourceStrings.Lookup(23208)]?.Type == JTokenType.Object)
                {
                    foreach (KeyValuePair<string, JToken> item in (JObject)panel.Value[ResourceStrings.Lookup(23208)])
                    {
                        subscriptions.Add(_State.FindBinding(panel.Key, item.Key));
                    }
                }
            }
        }
        else
        {
            if (DeviceFrameHistory[command.HwPanelId]?.Type != JTokenType.Object)
            {
                throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(12078) + command.HwPanelId + ResourceStrings.Lookup(12124), true));
            }
            JObject attributes = (JObject)DeviceFrameHistory[command.HwPanelId];
            if (command.PVarNames == null || command.PVarNames.Length == 0)
            {
                ignoreErrors = true;
                if (attributes[ResourceStrings.Lookup(23208)]?.Type != JTokenType.Object)
                {
                    return;
                }
                foreach (KeyValuePair<string, JToken> item in (JObject)attributes[ResourceStrings.Lookup(23208)])
                {
                    subscriptions.Add(_State.FindBinding(command.HwPanelId, item.Key));
                }
            }
            else
            {
                foreach (string text in command.PVarNames)
                {
                    try
                    {
                        subscriptions.Add(_State.FindBinding(command.HwPanelId, text));
                    }
                    catch
                    {
                        throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(24657) + text + ResourceStrings.Lookup(38636) + command.HwPanelId + ResourceStrings.Lookup(12124), true));
                    }
                }
            }
        }
        foreach (DeviceEntry subscription in subscriptions)
        {
            try
            {
                await ApplyProfileAsync(subscription, command.Policy.Enable.Value);
            }
            catch (Exception)
            {
                if (!ignoreErrors)
                {
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Decodes one field from raw, which runs from the field's offset to the end of the value, so
    /// each branch takes only its own width. Integers are little-endian. A null type returns the
    /// bytes unchanged. A slice shorter than the field's width throws, and StoreValueAsync catches
    /// that.
    /// </summary>
    private object DecodeValue(ChannelSpec pushAttributeCacheInfo, byte[] raw)
    {
        string type = pushAttributeCacheInfo.Name;
        if (type == null)
        {
            return raw;
        }
        if (IsType(type, 18284))
        {
            // BitConverter.ToBoolean is true for any non-zero byte.
            return BitConverter.ToBoolean(raw, 0);
        }
        if (IsType(type, 37720, 37725, 37700, 37705, 38041))
        {
            return raw[0];
        }
        if (IsType(type, 37747, 38018, 37754, 38020))
        {
            raw = FromLittleEndian(raw.Take(2).ToArray());
            return BitConverter.ToUInt16(raw, 0);
        }
        if (IsType(type, 37757, 38030))
        {
            // Three bytes padded to four; for example, 01 02 03 gives 0x030201 = 197121.
            raw = FromLittleEndian(new byte[] { raw[0], raw[1], raw[2], 0 });
            return BitConverter.ToUInt32(raw, 0);
        }
        if (IsType(type, 37732, 38064))
        {
            raw = FromLittleEndian(raw.Take(4).ToArray());
            return BitConverter.ToUInt32(raw, 0);
        }
        if (IsType(type, 37743, 38074))
        {
            raw = FromLittleEndian(new byte[] { raw[0], raw[1], raw[2], raw[3], raw[4], 0, 0, 0 });
            return BitConverter.ToUInt64(raw, 0);
        }
        if (IsType(type, 38038, 38076))
        {
            raw = FromLittleEndian(new byte[] { raw[0], raw[1], raw[2], raw[3], raw[4], raw[5], 0, 0 });
            return BitConverter.ToUInt64(raw, 0);
        }
        if (IsType(type, 38054, 38082, 38097))
        {
            return raw.Take(8).ToArray();
        }
        if (IsType(type, 38057, 38085, 38107))
        {
            return raw.Take(16).ToArray();
        }
        if (IsType(type, 38121))
        {
            return (sbyte)raw[0];
        }
        // A 12-bit two's-complement value: the high nibble of byte 1 is discarded and refilled
        // with ones when bit 11 is set. For example, 00 08 gives 0xF800 = -2048 and FF 0F gives
        // -1.
        if (IsType(type, 37907))
        {
            raw = raw.Take(2).ToArray();
            raw[1] = (byte)(raw[1] & 15);
            if ((raw[1] & 8) != 0)
            {
                raw[1] |= 240;
            }
            raw = FromLittleEndian(raw);
            return BitConverter.ToInt16(raw, 0);
        }
        if (IsType(type, 37914))
        {
            raw = FromLittleEndian(raw.Take(2).ToArray());
            return BitConverter.ToInt16(raw, 0);
        }
        if (IsType(type, 37917))
        {
            // Sign-extends from bit 23; for example, FF FF FF fills with 255 and gives -1.
            byte fill = (byte)((raw[2] & 128) == 0 ? 0 : 255);
            raw = FromLittleEndian(new byte[] { raw[0], raw[1], raw[2], fill });
            return BitConverter.ToInt32(raw, 0);
        }
        if (IsType(type, 37892))
        {
            raw = FromLittleEndian(raw.Take(4).ToArray());
            return BitConverter.ToInt32(raw, 0);
        }
        if (IsType(type, 37903))
        {
            // Sign-extends a five-byte value from the top bit of byte 4 across the three padding
            // bytes.
            byte fill = (byte)((raw[4] & 128) == 0 ? 0 : 255);
            raw = FromLittleEndian(new byte[] { raw[0], raw[1], raw[2], raw[3], raw[4], fill, fill, fill });
            return BitConverter.ToInt64(raw, 0);
        }
        if (IsType(type, 37942))
        {
            // Sign-extends a six-byte value from the top bit of byte 5 across the two padding
            // bytes.
            byte fill = (byte)((raw[5] & 128) == 0 ? 0 : 255);
            raw = FromLittleEndian(new byte[] { raw[0], raw[1], raw[2], raw[3], raw[4], raw[5], fill, fill });
            return BitConverter.ToInt64(raw, 0);
        }
        if (IsType(type, 37945))
        {
            raw = FromLittleEndian(raw.Take(4).ToArray());
            return BitConverter.ToSingle(raw, 0);
        }
        if (IsType(type, 37921))
        {
            raw = FromLittleEndian(raw.Take(8).ToArray());
            return BitConverter.ToDouble(raw, 0);
        }
        if (IsType(type, 38093))
        {
            return raw.Take(4).ToArray();
        }
        if (IsType(type, 38132))
        {
            return raw.Take(8).ToArray();
        }
        if (IsType(type, 38142))
        {
            return raw.Take(4).ToArray();
        }
        if (IsType(type, 37929))
        {
            // Decodes every remaining byte as text, so the field is taken to run to the end of the
            // value.
            return new UTF8Encoding().GetString(raw);
        }
        if (IsType(type, 37971))
        {
            return new UnicodeEncoding().GetString(raw);
        }
        return raw;
    }

    /// <summary>
    /// Builds the status object in three parts. The root holds the protocol id plus optional
    /// firmware and product objects. The identity part holds a hash of the service layout. The
    /// device part holds the device name read from the secondary service and Name. Every read goes
    /// through TryReadRawAsync, so a failed or empty read leaves its field out.
    /// </summary>
    protected async Task<SortedJsonObject> CollectStatusAsync(CancellationToken cancellationToken)
    {
        JObject root = new JObject();
        JObject identity = new JObject();
        JObject device = new JObject();
        JObject firmware = new JObject();
        JObject product = new JObject();
        Func<DescriptorSet, Task<byte[]>> read = TryReadRawAsync;
        List<string> ids = new List<string>();
        foreach (GattService service in (IEnumerable<GattService>)Model.Services)
        {
            ids.Add(service.Instance.ToString().ToUpper());
            foreach (DescriptorSet set in (IEnumerable<DescriptorSet>)service.Characteristics)
            {
                ids.Add(set.Instance.ToString().ToUpper());
            }
        }
        // Sorting makes the identity hash depend only on which instance ids exist, not on the
        // order Model enumerates them.
        ids.Sort();
        GattService gatt = Model.FindService(GattService.ServiceUuid, 0);
        if (gatt != null)
        {
            DescriptorSet versionSet = gatt.FormatKey(DescriptorSet.FirstKindId, 0);
            if (versionSet != null)
            {
                byte[] data = await read(versionSet);
                // Only an exactly two-byte reply is used; for example, 03 01 becomes 259.
                if (data != null && data.Length == 2)
                {
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(data, 0, data.Length);
                    }
                    ushort version = BitConverter.ToUInt16(data, 0);
                    firmware[ResourceStrings.Lookup(38445)] = new JValue(version);
                }
            }
        }
        gatt = Model.FindService(GattService.SecondaryServiceUuid, 0);
        if (gatt != null)
        {
            DescriptorSet set = gatt.FormatKey(DescriptorSet.SixthKindId, 0);
            if (set != null)
            {
                byte[] data = await read(set);
                if (data != null)
                {
                    string text;
                    try
                    {
                        text = Encoding.UTF8.GetString(data, 0, data.Length);
                    }
                    catch (Exception)
                    {
                        text = "";
                    }
                    product[ResourceStrings.Lookup(39622)] = new JValue(text);
                }
            }
            set = gatt.FormatKey(DescriptorSet.ThirdKindId, 0);
            if (set != null)
            {
                byte[] data = await read(set);
                if (data != null)
                {
                    string text;
                    try
                    {
                        text = Encoding.UTF8.GetString(data, 0, data.Length);
                    }
                    catch (Exception)
                    {
                        text = "";
                    }
                    product[ResourceStrings.Lookup(17405)] = new JValue(text);
                }
            }
            set = gatt.FormatKey(DescriptorSet.FourthKindId, 0);
            if (set != null)
            {
                byte[] data = await read(set);
                if (data != null)
                {
                    string text;
                    try
                    {
                        text = Encoding.UTF8.GetString(data, 0, data.Length);
                    }
                    catch (Exception)
                    {
                        text = "";
                    }
                    device[ResourceStrings.Lookup(17385)] = new JValue(text);
                }
            }
            set = gatt.FormatKey(DescriptorSet.SeventhKindId, 0);
            if (set != null)
            {
                byte[] data = await read(set);
                // Only a seven-byte reply is used. On a little-endian host, 02 34 12 78 56
                // followed by two more bytes gives 2, 4660 and 22136; bytes 5 and 6 are not read.
                if (data != null && data.Length == 7)
                {
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(data, 0, 7);
                    }
                    byte first = data[0];
                    ushort second = BitConverter.ToUInt16(data, 1);
                    ushort third = BitConverter.ToUInt16(data, 3);
                    product[ResourceStrings.Lookup(38488)] = new JValue(first);
                    product[ResourceStrings.Lookup(38475)] = new JValue(second);
                    product[ResourceStrings.Lookup(38512)] = new JValue(third);
                }
            }
        }
        root[ResourceStrings.Lookup(11852)] = new JValue(Protocol.ProtocolId);
        // Firmware and product are attached only when at least one read filled them, so HwVersion
        // stays null if the version read failed.
        if (firmware.Count > 0)
        {
            root[ResourceStrings.Lookup(38526)] = firmware;
        }
        if (product.Count > 0)
        {
            root[ResourceStrings.Lookup(39632)] = product;
        }
        // SHA-1 of the sorted upper-case ids joined with no separator, in Base64.
        identity[ResourceStrings.Lookup(38504)] = new JValue(Sha1Hasher.ComputeSha1Base64(string.Join(string.Empty, ids.ToArray())));
        device[ResourceStrings.Lookup(9557)] = new JValue(Name);
        return new SortedJsonObject
        {
            [ResourceStrings.Lookup(7080)] = root,
            [ResourceStrings.Lookup(7127)] = identity,
            [ResourceStrings.Lookup(7104)] = device
        };
    }

    /// <summary>
    /// Handles bytes arriving for a set. When the set holds the Write flag, set by the raw
    /// notifications command, the raw bytes are forwarded as a ClientInfoEvent. The subscription
    /// lock is released before StoreValueAsync, which takes it again for the decoded update.
    /// </summary>
    protected async Task SetValueAsync(DescriptorSet set, byte[] value)
    {
        using (await _SubscriptionNotificationLock.LockAsync())
        {
            if (_SubscriptionNotification.TryGetValue(GetEntryKey(set), out var entry) && entry.Flags.HasFlag(StoreFlags.Write))
            {
                await DeliverMessage(new ClientInfoEvent(DeviceId, set, value));
            }
        }
        await StoreValueAsync(set, value);
    }

    /// <summary>
    /// Caches the bytes, then decodes them into JSON and emits an update when the set holds Read.
    /// The cache is updated before decoding, so if decoding or delivery fails, the same bytes
    /// arriving again count as unchanged and are not re-emitted. Errors after the lookup are
    /// logged, not thrown.
    /// </summary>
    private async Task StoreValueAsync(DescriptorSet set, byte[] value)
    {
        AccessEntry pushCache;
        try
        {
            pushCache = _State.FindEntry(set);
        }
        catch (KeyNotFoundException)
        {
            // A set with no binding is logged and ignored; nothing is cached for it.
            _Log.Error(string.Format(ResourceStrings.Lookup(38801), set.Service, set));
            return;
        }
        try
        {
            using (await _PullCacheLock.LockAsync())
            {
                if (!_DataCache.TryGetValue(pushCache.DeviceName, out var cache))
                {
                    _DataCache[pushCache.DeviceName] = cache = new Dictionary<string, byte[]>();
                }
                // Identical bytes return early, so repeated readings produce no event.
                if (cache.TryGetValue(pushCache.ChannelName, out var previous) && value.SequenceEqual(previous))
                {
                    return;
                }
                // Stores the caller's array itself, not a copy.
                _DataCache[pushCache.DeviceName][pushCache.ChannelName] = value;
            }
            JToken pToken;
            if (pushCache.Options == null)
            {
                // A channel without options is sent whole through ByteArrayJsonConverter.
                JsonSerializer serializer = new JsonSerializer();
                serializer.Converters.Add(new ByteArrayJsonConverter());
                pToken = JToken.FromObject(value, serializer);
            }
            else
            {
                HashSet<string> labels = new HashSet<string>();
                pToken = new JObject();
                HashSet<string> decoded = new HashSet<string>();
                // The first pass covers only unconditional fields and decodes just the bit fields
                // that have labels. Each decoded value whose label is known adds that label to the
                // set used by the second layout.
                foreach (KeyValuePair<string, int> item in ComputeOffsets(pushCache, null))
                {
                    string key = item.Key;
                    ChannelSpec spec = (ChannelSpec)pushCache.Options[key];
                    int offset = item.Value;
                    if (spec.Description != null)
                    {
                        break;
                    }
                    if (spec.Range?.Labels != null)
                    {
                        // Passes the same bit position (Maximum) and width (Bits) that EncodeBits
                        // writes with.
                        int raw = BitExtractor.ReadBits(value.Skip(offset).ToArray(), spec.Range.Maximum, spec.Range.Bits, false);
                        if (spec.Range.Labels.TryGetValue(raw, out var label))
                        {
                            labels.Add(label);
                        }
                        // The raw number is emitted even when no label matches it.
                        pToken[key] = raw;
                        decoded.Add(key);
                    }
                }
                // The second layout includes the conditional fields whose Description matches a
                // collected label. Those fields can be placed at different offsets than in the
                // first pass, so every field not already decoded is read here.
                foreach (KeyValuePair<string, int> item in ComputeOffsets(pushCache, labels))
                {
                    string key = item.Key;
                    int offset = item.Value;
                    if (decoded.Contains(key))
                    {
                        continue;
                    }
                    ChannelSpec spec = (ChannelSpec)pushCache.Options[key];
                    // A value shorter than the layout stops decoding, so a truncated buffer yields
                    // the leading fields only. An offset equal to Length also stops decoding, so
                    // the decoder never gets an empty slice.
                    if (offset >= value.Length)
                    {
                        break;
                    }
                    if (spec.Range != null)
                    {
                        pToken[key] = BitExtractor.ReadBits(value.Skip(offset).ToArray(), spec.Range.Maximum, spec.Range.Bits, false);
                    }
                    else
                    {
                        object decodedValue = DecodeValue(spec, value.Skip(offset).ToArray());
                        JsonSerializer serializer = new JsonSerializer();
                        serializer.Converters.Add(new ByteArrayJsonConverter());
                        pToken[key] = JToken.FromObject(decodedValue, serializer);
                    }
                }
            }
            // Only sets subscribed through WriteProtectedAsync (the Read flag) get a decoded
            // update.
            using (await _SubscriptionNotificationLock.LockAsync())
            {
                if (_SubscriptionNotification.TryGetValue(GetEntryKey(set), out var subscription) && subscription.Flags.HasFlag(StoreFlags.Read))
                {
                    await DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
                    {
                        PanelId = pushCache.DeviceName,
                        PVarName = pushCache.ChannelName,
                        PVarValue = pToken
                    });
                }
            }
        }
        catch (Exception e)
        {
            _Log.Warning(ResourceStrings.Lookup(38874) + pushCache.DeviceName + ResourceStrings.Lookup(38259) + pushCache.ChannelName + ResourceStrings.Lookup(20505) + e.Message);
        }
    }

    /// <summary>
    /// Routes protocol commands by name to six handlers. An unknown name becomes a non-retryable
    /// AuthenticationError naming the command.
    /// </summary>
    protected override async Task<JToken> DispatchAsync(ExecPanelProtocolCmdCommand command)
    {
        string name = command.CmdName;
        if (name == ResourceStrings.Lookup(38893))
        {
            return await DescribeModelAsync(command);
        }
        if (name == ResourceStrings.Lookup(38681))
        {
            return await SetNotificationsAsync(command);
        }
        if (name == ResourceStrings.Lookup(38663))
        {
            return await ReadDescriptorAsync(command);
        }
        if (name == ResourceStrings.Lookup(38710))
        {
            return await WriteDescriptorAsync(command);
        }
        if (name == ResourceStrings.Lookup(38694))
        {
            return await ReadSetAsync(command);
        }
        if (name == ResourceStrings.Lookup(38741))
        {
            return await WriteSetAsync(command);
        }
        throw new LanriLioException(new AuthenticationError(ResourceStrings.Lookup(19042) + command.CmdName + ResourceStrings.Lookup(7018), false));
    }

    /// <summary>
    /// Raises a non-retryable NetworkError naming the service id and instance when Model has no
    /// match.
    /// </summary>
    private GattService GetService(Guid serviceId, int serviceInstance)
    {
        GattService service = this.Model.FindService(serviceId, serviceInstance);
        if (service == null)
        {
            throw new LanriLioException(new NetworkError(string.Format(ResourceStrings.Lookup(37978), serviceId, serviceInstance), false));
        }
        return service;
    }

    private DescriptorSet GetDescriptorSet(Guid serviceId, int serviceInstance, Guid setId, int setInstance)
    {
        DescriptorSet set = GetService(serviceId, serviceInstance).FormatKey(setId, setInstance);
        if (set == null)
        {
            throw new LanriLioException(new NetworkError(string.Format(ResourceStrings.Lookup(38001), setId, setInstance), false));
        }
        return set;
    }

    /// <summary>
    /// Walks service, set and descriptor in turn, each by id and instance number.
    /// </summary>
    private Descriptor GetDescriptor(Guid serviceId, int serviceInstance, Guid setId, int setInstance, Guid descriptorId, int descriptorInstance)
    {
        Descriptor descriptor = GetService(serviceId, serviceInstance).FormatKey(setId, setInstance).FormatKey(descriptorId, descriptorInstance);
        if (descriptor == null)
        {
            throw new LanriLioException(new NetworkError(string.Format(ResourceStrings.Lookup(38295), descriptorId, descriptorInstance), false));
        }
        return descriptor;
    }

    private Task<JToken> DescribeModelAsync(ExecPanelProtocolCmdCommand command)
    {
        // Serializes Model with Json.NET's default serializer.
        return Task.FromResult(JToken.FromObject(this.Model));
    }

    /// <summary>
    /// Toggles the Write flag, which makes SetValueAsync forward raw bytes. The registration is
    /// shared with Read, so turning this off leaves a set registered while a panel subscription
    /// still holds it.
    /// </summary>
    private async Task<JToken> SetNotificationsAsync(ExecPanelProtocolCmdCommand command)
    {
        Guid serviceId = command.CmdParams[ResourceStrings.Lookup(6384)].ToObject<Guid>();
        int serviceInstance = command.CmdParams[ResourceStrings.Lookup(6392)].ToObject<int>();
        Guid setId = command.CmdParams[ResourceStrings.Lookup(6376)].ToObject<Guid>();
        int setInstance = command.CmdParams[ResourceStrings.Lookup(6381)].ToObject<int>();
        bool enable = command.CmdParams[ResourceStrings.Lookup(25055)].ToObject<bool>();
        DescriptorSet set = GetDescriptorSet(serviceId, serviceInstance, setId, setInstance);
        using (await _SubscriptionNotificationLock.LockAsync())
        {
            if (enable)
            {
                await AddFlagAsync(set, StoreFlags.Write);
            }
            else
            {
                await RemoveFlagAsync(set, StoreFlags.Write);
            }
        }
        return JValue.CreateUndefined();
    }

    private async Task<JToken> ReadDescriptorAsync(ExecPanelProtocolCmdCommand command)
    {
        Guid serviceId = command.CmdParams[ResourceStrings.Lookup(6384)].ToObject<Guid>();
        int serviceInstance = command.CmdParams[ResourceStrings.Lookup(6392)].ToObject<int>();
        Guid setId = command.CmdParams[ResourceStrings.Lookup(6376)].ToObject<Guid>();
        int setInstance = command.CmdParams[ResourceStrings.Lookup(6381)].ToObject<int>();
        Guid descriptorId = command.CmdParams[ResourceStrings.Lookup(38729)].ToObject<Guid>();
        int descriptorInstance = command.CmdParams[ResourceStrings.Lookup(38770)].ToObject<int>();
        Descriptor descriptor = GetDescriptor(serviceId, serviceInstance, setId, setInstance, descriptorId, descriptorInstance);
        // Returns the descriptor bytes as a Base64 JSON string.
        return (JToken)Convert.ToBase64String(await ReadValue(descriptor));
    }

    private async Task<JToken> WriteDescriptorAsync(ExecPanelProtocolCmdCommand command)
    {
        Guid serviceId = command.CmdParams[ResourceStrings.Lookup(6384)].ToObject<Guid>();
        int serviceInstance = command.CmdParams[ResourceStrings.Lookup(6392)].ToObject<int>();
        Guid setId = command.CmdParams[ResourceStrings.Lookup(6376)].ToObject<Guid>();
        int setInstance = command.CmdParams[ResourceStrings.Lookup(6381)].ToObject<int>();
        Guid descriptorId = command.CmdParams[ResourceStrings.Lookup(38729)].ToObject<Guid>();
        int descriptorInstance = command.CmdParams[ResourceStrings.Lookup(38770)].ToObject<int>();
        // The Base64 payload is decoded before the descriptor lookup, so malformed Base64 fails
        // first.
        byte[] raw = Convert.FromBase64String(command.CmdParams[ResourceStrings.Lookup(6174)].ToObject<string>());
        Descriptor descriptor = GetDescriptor(serviceId, serviceInstance, setId, setInstance, descriptorId, descriptorInstance);
        await WriteValue(descriptor, raw);
        return JValue.CreateUndefined();
    }

    private async Task<JToken> ReadSetAsync(ExecPanelProtocolCmdCommand command)
    {
        Guid serviceId = command.CmdParams[ResourceStrings.Lookup(6384)].ToObject<Guid>();
        int serviceInstance = command.CmdParams[ResourceStrings.Lookup(6392)].ToObject<int>();
        Guid setId = command.CmdParams[ResourceStrings.Lookup(6376)].ToObject<Guid>();
        int setInstance = command.CmdParams[ResourceStrings.Lookup(6381)].ToObject<int>();
        DescriptorSet set = GetDescriptorSet(serviceId, serviceInstance, setId, setInstance);
        return (JToken)Convert.ToBase64String(await ReadRaw(set));
    }

    private async Task<JToken> WriteSetAsync(ExecPanelProtocolCmdCommand command)
    {
        Guid serviceId = command.CmdParams[ResourceStrings.Lookup(6384)].ToObject<Guid>();
        int serviceInstance = command.CmdParams[ResourceStrings.Lookup(6392)].ToObject<int>();
        Guid setId = command.CmdParams[ResourceStrings.Lookup(6376)].ToObject<Guid>();
        int setInstance = command.CmdParams[ResourceStrings.Lookup(6381)].ToObject<int>();
        // Unlike ProvisionAsync, the caller picks ToggleState directly instead of having it
        // derived from capabilities.
        ToggleState state = command.CmdParams[ResourceStrings.Lookup(38783)].ToObject<ToggleState>();
        byte[] raw = Convert.FromBase64String(command.CmdParams[ResourceStrings.Lookup(6174)].ToObject<string>());
        DescriptorSet set = GetDescriptorSet(serviceId, serviceInstance, setId, setInstance);
        await WriteWithEncoding(set, state, raw);
        return JValue.CreateUndefined();
    }

    /// <summary>
    /// Reports HwId and HwVersion; a null HwVersion becomes a JSON null.
    /// </summary>
    public JObject DescribeInfo()
    {
        return new JObject
        {
            [ResourceStrings.Lookup(5730)] = HwId,
            [ResourceStrings.Lookup(5360)] = new JValue(HwVersion)
        };
    }

    /// <summary>
    /// Turns any read failure into null, which CollectStatusAsync treats as no data.
    /// </summary>
    private async Task<byte[]> TryReadRawAsync(DescriptorSet set)
    {
        try
        {
            return await ReadRaw(set);
        }
        catch (Exception)
        {
        }
        return null;
    }

    /// <summary>
    /// Subscription record for one set; Target is fixed, and Flags is changed in place by
    /// AddFlagAsync and RemoveFlagAsync.
    /// </summary>
    private class ServiceEntry
    {
        private readonly DescriptorSet _Target;
        private StoreFlags _Flags;

        public DescriptorSet Target => _Target;

        public StoreFlags Flags
        {
            get => _Flags;
            set => _Flags = value;
        }

        public ServiceEntry(DescriptorSet target, StoreFlags flags)
        {
            _Target = target;
            this.Flags = flags;
        }
    }

    /// <summary>
    /// Read marks sets subscribed for decoded panel-variable updates. Write marks sets whose raw
    /// bytes are forwarded as ClientInfoEvent.
    /// </summary>
    [Flags]
    private enum StoreFlags
    {
        None = 0,
        Read = 1,
        Write = 2
    }
}

/*
 * Wraps Android GATT services, characteristics and descriptors as bridge entities keyed by UUID
 * plus the Android instance id, and builds string keys for them. There are two key styles:
 * ServiceIdentity.FormatKey joins the upper-cased UUID and instance with a hyphen, while GattKeys
 * joins them with '#' and puts a characteristic's key after its service's key with '+'. The entry
 * classes convert the Android UUID to a Guid, pass it with the connection handle to their base
 * types, and keep the instance id.
 */
using System;

using Android.Bluetooth;

using Newtonsoft.Json;

/// <summary>
/// Representation of a GATT service's UUID and instance
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
class ServiceIdentity
{
    /// <summary>
    /// Both fields are set once in the constructor. Because of MemberSerialization.OptIn, only the
    /// two attributed properties below are written to JSON, so Id and ToString output are never
    /// serialized.
    /// </summary>
    private readonly Guid uuid;
    private readonly int instance;

    public ServiceIdentity(Guid uuid, int instance)
    {
        this.uuid = uuid;
        this.instance = instance;
    }

    [JsonProperty(PropertyName = "uuid")]
    [JsonConverter(typeof(UpperCaseJsonConverter))]
    public Guid ServiceUuid => uuid;

    [JsonProperty(PropertyName = "instance")]
    public int Instance => instance;

    public string Id => FormatKey(ServiceUuid, Instance);

    public override string ToString()
    {
        return string.Format("[GattServiceData: UUID {0}, Instance {1}]", ServiceUuid, Instance);
    }

    public static string FormatKey(Guid uuid, int instance)
    {
        return string.Format("{0}-{1}", uuid.ToString().ToUpper(), instance);
    }
}

/// <summary>
/// Utilities regarding GATT entitites
/// </summary>
static class GattKeys
{
    public static string ServiceKeyOf(BluetoothGattService svc)
    {
        return FormatGuidKey(UuidExtensions.ToGuid(svc.Uuid), svc.InstanceId);
    }

    // Includes the id for the service the characteristic is under
    public static string CharacteristicKeyOf(BluetoothGattCharacteristic cha)
    {
        // For example, service instance 1 and characteristic instance 2 give "<SERVICE
        // UUID>#1+<CHARACTERISTIC UUID>#2". Identical characteristic UUIDs under different
        // services or instances therefore get different keys.
        return FormatGuidKey(UuidExtensions.ToGuid(cha.Service.Uuid), cha.Service.InstanceId) + "+"
            + FormatGuidKey(UuidExtensions.ToGuid(cha.Uuid), cha.InstanceId);
    }

    public static string FormatGuidKey(Guid uuid, int instance)
    {
        return string.Concat(uuid.ToString().ToUpper(), "#", instance);
    }
}

/// <summary>
/// GATT Service representation
/// </summary>
class GattServiceEntry : GattService
{
    private readonly int instance;

    public int Instance => instance;

    public GattServiceEntry(BluetoothGattService svc, int connectionHandle)
        : base(UuidExtensions.ToGuid(svc.Uuid), connectionHandle)
    {
        this.instance = svc.InstanceId;
    }
}

/// <summary>
/// GATT Characteristic representation
/// </summary>
class GattCharacteristicEntry : DescriptorSet
{
    private readonly int instance;

    public int Instance => instance;

    public GattCharacteristicEntry(BluetoothGattCharacteristic cha, int connectionHandle)
        : base(UuidExtensions.ToGuid(cha.Uuid), connectionHandle)
    {
        this.instance = cha.InstanceId;
        // The enum cast converts the Android property flags by numeric value, so each Capabilities
        // member must use the same bit as the matching Android flag.
        base.Capabilities = (Capabilities)cha.Properties;
    }
}

/// <summary>
/// GATT Descriptor representation
/// </summary>
class GattDescriptorEntry : Descriptor
{
    public GattDescriptorEntry(BluetoothGattDescriptor desc, int connectionHandle)
        : base(UuidExtensions.ToGuid(desc.Uuid), connectionHandle)
    { }
}

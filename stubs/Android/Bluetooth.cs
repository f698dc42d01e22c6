// Stand-in for the Android host's Android.Bluetooth and Android.Bluetooth.LE: no radio exists here. The adapter
// reports the state it is set to, scans and GATT operations start and report through their callbacks only when
// the host (or a test) raises them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Util;

namespace Android.Bluetooth
{
    public enum State { Off = 10, TurningOn = 11, On = 12, TurningOff = 13, Connecting = 1, Connected = 2, Disconnecting = 3, Disconnected = 0 }
    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }
    public enum GattStatus { Success = 0, ReadNotPermitted = 2, WriteNotPermitted = 3, InsufficientAuthentication = 5, RequestNotSupported = 6, InvalidOffset = 7, InvalidAttributeLength = 13, InsufficientEncryption = 15, ConnectionCongested = 143, Failure = 257 }
    public enum GattWriteType { NoResponse = 1, Default = 2, Signed = 4 }
    public enum BluetoothDeviceType { Unknown = 0, Classic = 1, Le = 2, Dual = 3 }
    public enum BluetoothTransports { Auto = 0, Bredr = 1, Le = 2 }
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }
    [Flags] public enum GattProperty { Broadcast = 1, Read = 2, WriteNoResponse = 4, Write = 8, Notify = 16, Indicate = 32, SignedWrite = 64, ExtendedProps = 128 }
    [Flags] public enum GattPermission { Read = 1, Write = 16 }
    public enum GattServiceType { Primary = 0, Secondary = 1 }
    public enum ScanMode { None = 20, Connectable = 21, ConnectableDiscoverable = 23 }
    public enum ProfileType { Headset = 1, A2dp = 2, Gatt = 7 }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter { get; set; } = BluetoothAdapter.DefaultAdapter;
        /// <summary>
        /// No device is ever connected and the state is always Disconnected, whatever the host has
        /// raised.
        /// </summary>
        public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile) => new List<BluetoothDevice>();
        public ProfileState GetConnectionState(BluetoothDevice device, ProfileType profile) => ProfileState.Disconnected;
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";
        public const string ExtraPreviousState = "android.bluetooth.adapter.extra.PREVIOUS_STATE";
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public State State { get; set; } = State.Off;
        public bool IsEnabled => State == State.On;
        public bool IsDiscovering { get; private set; }
        public bool IsOffloadedFilteringSupported { get; set; }
        public string Address { get; set; } = "00:00:00:00:00:00";
        public string Name { get; set; } = "host";
        public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice>();
        public Android.Bluetooth.LE.BluetoothLeScanner BluetoothLeScanner { get; } = new Android.Bluetooth.LE.BluetoothLeScanner();
        public bool Enable() { State = State.On; return true; }
        public bool Disable() { State = State.Off; return true; }
        public bool StartDiscovery() { IsDiscovering = IsEnabled; return IsEnabled; }
        public bool CancelDiscovery() { IsDiscovering = false; return true; }
        /// <summary>
        /// Any string gives a device here; Android throws IllegalArgumentException when the address
        /// is not a valid one.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address) => new BluetoothDevice(address);
        public bool StartLeScan(ILeScanCallback callback) => IsEnabled;
        public bool StartLeScan(UUID[] uuids, ILeScanCallback callback) => IsEnabled;
        public void StopLeScan(ILeScanCallback callback) { }
        /// <summary>
        /// Only the length is checked, so "zz-zz-zz-zz-zz-zz" passes; Android also requires
        /// uppercase hex pairs split by colons.
        /// </summary>
        public static bool CheckBluetoothAddress(string address) => address != null && address.Length == 17;
        public interface ILeScanCallback : IJavaObject { void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord); }
    }

    public class BluetoothClass : Java.Lang.Object { public int DeviceClass { get; set; } public int MajorDeviceClass { get; set; } }

    public class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ActionUuid = "android.bluetooth.device.action.UUID";
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionPairingRequest = "android.bluetooth.device.action.PAIRING_REQUEST";
        public const string ActionNameChanged = "android.bluetooth.device.action.NAME_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraUuid = "android.bluetooth.device.extra.UUID";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
        public const string ExtraPreviousBondState = "android.bluetooth.device.extra.PREVIOUS_BOND_STATE";
        public const string ExtraRssi = "android.bluetooth.device.extra.RSSI";
        public const string ExtraName = "android.bluetooth.device.extra.NAME";

        public BluetoothDevice(string address) { Address = address; }
        public string Address { get; }
        public string Name { get; set; }
        public BluetoothDeviceType Type { get; set; }
        public Bond BondState { get; set; } = Bond.None;
        public BluetoothClass BluetoothClass { get; set; } = new BluetoothClass();
        public ParcelUuid[] GetUuids() => Uuids;
        public ParcelUuid[] Uuids { get; set; }
        /// <summary>
        /// Always false, and no UUID or bond broadcast follows; on Android these return true when
        /// the request starts.
        /// </summary>
        public bool FetchUuidsWithSdp() => false;
        public bool CreateBond() => false;
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback) => new BluetoothGatt(this, callback);
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport) => new BluetoothGatt(this, callback);
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport, Android.Bluetooth.LE.ScanSettingsPhy phy, Handler handler) => new BluetoothGatt(this, callback);
        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this);
        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this);
        public override bool Equals(object obj) => obj is BluetoothDevice d && d.Address == Address;
        public override int GetHashCode() => Address?.GetHashCode() ?? 0;
        public override string ToString() => Address;
    }

    /// <summary>An RFCOMM socket: connecting fails, as no remote device exists here.</summary>
    public class BluetoothSocket : Java.Lang.Object, Java.IO.ICloseable
    {
        internal BluetoothSocket(BluetoothDevice d) { RemoteDevice = d; }
        public BluetoothDevice RemoteDevice { get; }
        public bool IsConnected { get; private set; }
        public System.IO.Stream InputStream { get; } = System.IO.Stream.Null;
        public System.IO.Stream OutputStream { get; } = System.IO.Stream.Null;
        public void Connect() => throw new Java.IO.IOException("no Bluetooth device in this host");
        public System.Threading.Tasks.Task ConnectAsync() => System.Threading.Tasks.Task.Run(Connect);
        public void Close() { IsConnected = false; }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static readonly byte[] EnableNotificationValue = { 1, 0 };
        public static readonly byte[] EnableIndicationValue = { 2, 0 };
        public static readonly byte[] DisableNotificationValue = { 0, 0 };
        public BluetoothGattDescriptor(UUID uuid, GattDescriptorPermission permissions) { Uuid = uuid; }
        public UUID Uuid { get; }
        public BluetoothGattCharacteristic Characteristic { get; internal set; }
        public byte[] GetValue() => Value;
        public bool SetValue(byte[] value) { Value = value; return true; }
        byte[] Value;
    }
    [Flags] public enum GattDescriptorPermission { Read = 1, Write = 16 }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        readonly List<BluetoothGattDescriptor> _descriptors = new();
        public BluetoothGattCharacteristic(UUID uuid, GattProperty properties, GattPermission permissions) { Uuid = uuid; Properties = properties; Permissions = permissions; }
        public UUID Uuid { get; }
        public GattProperty Properties { get; }
        public GattPermission Permissions { get; }
        public int InstanceId { get; set; }
        public GattWriteType WriteType { get; set; } = GattWriteType.Default;
        public BluetoothGattService Service { get; internal set; }
        public IList<BluetoothGattDescriptor> Descriptors => _descriptors;
        public bool AddDescriptor(BluetoothGattDescriptor d) { d.Characteristic = this; _descriptors.Add(d); return true; }
        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => _descriptors.Find(d => d.Uuid.Equals(uuid));
        byte[] _value;
        public byte[] GetValue() => _value;
        public bool SetValue(byte[] value) { _value = value; return true; }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        readonly List<BluetoothGattCharacteristic> _chars = new();
        public BluetoothGattService(UUID uuid, GattServiceType type) { Uuid = uuid; Type = type; }
        public UUID Uuid { get; }
        public GattServiceType Type { get; }
        public int InstanceId { get; set; }
        public IList<BluetoothGattCharacteristic> Characteristics => _chars;
        public IList<BluetoothGattService> IncludedServices { get; } = new List<BluetoothGattService>();
        public bool AddCharacteristic(BluetoothGattCharacteristic c) { c.Service = this; _chars.Add(c); return true; }
        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => _chars.Find(c => c.Uuid.Equals(uuid));
    }

    /// <summary>A GATT client: operations are accepted and their callbacks come when the host raises them.</summary>
    public class BluetoothGatt : Java.Lang.Object
    {
        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback) { Device = device; Callback = callback; }
        public BluetoothDevice Device { get; }
        public BluetoothGattCallback Callback { get; }
        public IList<BluetoothGattService> Services { get; } = new List<BluetoothGattService>();
        public BluetoothGattService GetService(UUID uuid) => ((List<BluetoothGattService>)Services).Find(s => s.Uuid.Equals(uuid));
        public bool Connect() => true;
        public void Disconnect() { }
        public void Close() { }
        public bool DiscoverServices() => true;
        /// <summary>
        /// Always true, and no callback follows. Android returns false when the characteristic
        /// lacks the needed property or another operation is still pending.
        /// </summary>
        public bool ReadCharacteristic(BluetoothGattCharacteristic c) => true;
        public bool WriteCharacteristic(BluetoothGattCharacteristic c) => true;
        public bool ReadDescriptor(BluetoothGattDescriptor d) => true;
        public bool WriteDescriptor(BluetoothGattDescriptor d) => true;
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic c, bool enable) => true;
        public bool RequestMtu(int mtu) => true;
        public bool ReadRemoteRssi() => true;
        public bool RequestConnectionPriority(GattConnectionPriority priority) => true;
    }
    public enum GattConnectionPriority { Balanced = 0, High = 1, LowPower = 2 }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status) { }
        public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status) { }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanFailure { AlreadyStarted = 1, ApplicationRegistrationFailed = 2, InternalError = 3, FeatureUnsupported = 4, OutOfHardwareResources = 5, ScanningTooFrequently = 6 }
    public enum ScanCallbackType { AllMatches = 1, FirstMatch = 2, MatchLost = 4 }
    public enum ScanMode { Opportunistic = -1, LowPower = 0, Balanced = 1, LowLatency = 2 }
    public enum BluetoothScanMatchMode { Aggressive = 1, Sticky = 2 }
    public enum BluetoothScanMatchNumber { OneAdvertisement = 1, FewAdvertisement = 2, MaxAdvertisement = 3 }
    public enum ScanSettingsPhy { AllSupported = 255, Le1m = 1, LeCoded = 3 }

    public class ScanRecord : Java.Lang.Object
    {
        public byte[] GetBytes() => Bytes;
        public byte[] Bytes { get; set; } = new byte[0];
        public string DeviceName { get; set; }
        public IList<Android.OS.ParcelUuid> ServiceUuids { get; set; }
        public int TxPowerLevel { get; set; }
        public int AdvertiseFlags { get; set; }
        /// <summary>
        /// Always null, even when Bytes holds manufacturer or service data; Android parses these
        /// from the record.
        /// </summary>
        public byte[] GetManufacturerSpecificData(int id) => null;
        public byte[] GetServiceData(Android.OS.ParcelUuid uuid) => null;
    }

    public class ScanResult : Java.Lang.Object, IParcelable
    {
        public ScanResult(BluetoothDevice device, ScanRecord record, int rssi, long timestampNanos) { Device = device; ScanRecord = record; Rssi = rssi; TimestampNanos = timestampNanos; }
        public BluetoothDevice Device { get; }
        public ScanRecord ScanRecord { get; }
        public int Rssi { get; }
        public long TimestampNanos { get; }
        public bool IsConnectable { get; set; } = true;
        public int TxPower { get; set; }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }
        public virtual void OnBatchScanResults(IList<ScanResult> results) { }
        public virtual void OnScanFailed(ScanFailure errorCode) { }
    }

    public class ScanFilter : Java.Lang.Object
    {
        public Android.OS.ParcelUuid ServiceUuid { get; private set; }
        public string DeviceAddress { get; private set; }
        public string DeviceName { get; private set; }
        public class Builder : Java.Lang.Object
        {
            readonly ScanFilter _f = new();
            public Builder SetServiceUuid(Android.OS.ParcelUuid uuid) { _f.ServiceUuid = uuid; return this; }
            public Builder SetDeviceAddress(string a) { _f.DeviceAddress = a; return this; }
            public Builder SetDeviceName(string n) { _f.DeviceName = n; return this; }
            public Builder SetManufacturerData(int id, byte[] data) => this;
            public ScanFilter Build() => _f;
        }
    }

    public class ScanSettings : Java.Lang.Object
    {
        public ScanMode ScanMode { get; private set; }
        public class Builder : Java.Lang.Object
        {
            readonly ScanSettings _s = new();
            public Builder SetScanMode(ScanMode mode) { _s.ScanMode = mode; return this; }
            public Builder SetCallbackType(ScanCallbackType type) => this;
            public Builder SetMatchMode(BluetoothScanMatchMode mode) => this;
            public Builder SetNumOfMatches(BluetoothScanMatchNumber n) => this;
            public Builder SetReportDelay(long ms) => this;
            public Builder SetLegacy(bool legacy) => this;
            public Builder SetPhy(ScanSettingsPhy phy) => this;
            public ScanSettings Build() => _s;
        }
    }

    /// <summary>Keeps the running scans; results reach them when the host (or a test) reports one.</summary>
    public class BluetoothLeScanner : Java.Lang.Object
    {
        readonly List<ScanCallback> _scans = new();
        public void StartScan(ScanCallback callback) { lock (_scans) _scans.Add(callback); }
        /// <summary>
        /// Filters and settings are dropped, so every running scan gets every reported result;
        /// Android delivers only matching ones.
        /// </summary>
        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback) => StartScan(callback);
        public void StopScan(ScanCallback callback) { lock (_scans) _scans.Remove(callback); }
        public void FlushPendingScanResults(ScanCallback callback) { }
        public void Report(ScanResult result) { ScanCallback[] s; lock (_scans) s = _scans.ToArray(); foreach (var c in s) c.OnScanResult(ScanCallbackType.AllMatches, result); }
    }
}

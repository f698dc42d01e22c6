/*
 * Parses the description frame of an app event stream: the app state, the user and timer flags,
 * and a list of devices, each turned into an AppEventDevice. The base class keeps the whole
 * message, and each device derives a Key that groups it by name and owner.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Talratix.Model;

namespace Talratix.Model
{
    class AppEventDevice
    {
        /// <summary>
        /// Key is this empty string when Name is null. Otherwise it joins the name and the owner's
        /// username with a colon: Name "lamp" with owner "u1" gives "lamp:u1", and with no Owner it
        /// gives "lamp:".
        /// </summary>
        public const string LUMPED_DEVICE_KEY = "";

        //if name is null, the event is for the lumped device
        public string Key => Name == null ? LUMPED_DEVICE_KEY : $"{Name}:{Owner?.Username}";
        
        public string Name { get; }
        public UserPublicInfo Owner { get; }
        public string DeviceState { get; }
        public long DeviceNumInUse { get; }
        public string Icon { get; }
        public int Count { get; }

        public bool IsLumpedDevice => Name == null;

        public AppEventDevice(JObject data)
        {
            Count = Util.IntOrZero((int?)data["count"]);
            Name = (string)data["name"];
            Icon = (string)data["icon"];
            
            // Owner stays null when the key is absent, which yields the trailing-colon form of
            // Key.
            if (data["owner"] != null)
            {
                Owner = new UserPublicInfo((JObject)data["owner"]);
            }
            
            DeviceState = (string)data["deviceState"];
            DeviceNumInUse = data.LongOrZero("deviceNumInUse");
        }
    }

    class AppEventStreamDescriptionFrame : BaseAppEventStreamFrame
    {
        public string AppState { get; }
        public bool HasUser { get; }
        public bool HasTimer { get; }
        public List<AppEventDevice> Devices = new List<AppEventDevice>();

        public AppEventStreamDescriptionFrame(JObject msg) : base(msg)
        {
            AppState = (string)msg["appState"];
            // A missing flag casts to null and goes through Util.BoolOrTrue.
            HasUser = Util.BoolOrTrue((bool?)msg["hasUser"]);
            HasTimer = Util.BoolOrTrue((bool?)msg["hasTimer"]);
            var devices = (JArray)msg["devices"];
            
            if (devices != null)
            {
                // Each array element is cast to JObject; Devices stays empty when there is no
                // devices array.
                foreach (JObject device in devices)
                {
                    Devices.Add(new AppEventDevice(device));
                }
            }
        }
    }
}

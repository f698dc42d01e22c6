/*
 * Keeps the editable configuration of one protocol: its display name, the chosen value (a serial
 * port or controller id) and the reachable controllers to choose from. BridgeProtocolVM creates it
 * once and then calls Update with each new snapshot; PopulateJson turns the value into the
 * parameters of a configure request.
 */
using Talratix.Model;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;


namespace Talratix
{
    // ViewModel for the configuration of a single protocol: the selected
    // controller (or serial port) and the controllers that can be chosen.
    internal class ProtocolConfigViewModel : BaseObservable
    {
        private string name;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification, so a value set only through it isn't
        /// announced until all properties are raised, as Update does.
        /// </summary>
        public string Value { get; set; }

        public string Desc
        {
            get
            {
                return UsesComPort ? I18N.String(I18N.ConnProtocolItemSerialPortDesc) : I18N.String(I18N.ConnProtocolItemHueHubSelectionDesc);
            }
        }

        public bool UsesComPort { get;private set; }
        public bool IsControllerId { get; private set; }
        public List<ProtocolControllerViewModel> ReachableControllers { get; private set; }
        public bool SupportsPairing { get;private set; }

        public bool SupportsUnpairing
        {
            get
            {
                return SupportsPairing;
            }
        }

        public ProtocolConfigViewModel(
            string name,
            bool usesComPort,
            HomeProtocolConfig config,
            List<ProtocolControllerViewModel> reachableControllers)
        {
            Name = name;
            UsesComPort = usesComPort;
            Update(config, reachableControllers);
        }

        public void Update(HomeProtocolConfig newConfig, List<ProtocolControllerViewModel> reachableControllers)
        {
            // A null list keeps the previous one; the list is shared by reference with
            // BridgeProtocolVM, which refills it in place.
            if (reachableControllers != null)
            {
                ReachableControllers = reachableControllers;
            }

            // A null config resets to no selection, with IsControllerId false and Value null.
            if (newConfig != null)
            {
                IsControllerId = newConfig.IsControllerId;
                Value = newConfig.Value;
            }
            else
            {
                IsControllerId = false;
                Value = null;
            }

            OnAllPropertiesChanged();
        }

        public bool PopulateJson(JObject json)
        {
            // Null, empty or whitespace values mean nothing is selected, so json is left untouched
            // and false is returned; otherwise Value "abc" gives {"controllerId": "abc"}.
            if (string.IsNullOrWhiteSpace(Value))
            {
                return false;
            }

            json["controllerId"] = new JValue(Value);
            return true;
        }
    }
}

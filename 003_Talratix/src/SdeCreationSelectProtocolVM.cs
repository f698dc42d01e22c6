/*
 * Offers a fixed list of protocols for a new soft device, selects the first by default, and passes
 * the choice to the shared state, which returns the next wizard step.
 */
using System.Collections.Generic;

namespace Talratix
{
    class SdeCreationSelectProtocolVM : BaseObservable
    {
        private SdeCreationProtocol selectedProtocol;
        private readonly SdeCreationState state;

        public List<SdeCreationProtocol> Protocols { get; } = new List<SdeCreationProtocol>();

        public SdeCreationProtocol SelectedProtocol
        {
            get { return selectedProtocol; }
            set { selectedProtocol = value; OnPropertyChanged("SelectedProtocol"); }
        }

        public SdeCreationSelectProtocolVM(SdeCreationState state)
        {
            this.state = state;
            // The array order is the display order, and the first entry becomes the default
            // selection. Each display name comes from ProtocolConfig through SdeCreationProtocol.
            foreach (
                var protocolId in 
                new[]
                {
                    "com.dalvadex.lan",
                    "com.dalvadex.bluetoothgatt",
                    "com.dalvadex.bluetoothspp",
                    "com.dalvadex.app.android",
                    "com.dalvadex.openzwave",
                    "com.dalvadex.insteonplm",
                    "com.dalvadex.hue",
                    "com.dalvadex.connector"
                })
            {
                Protocols.Add(new SdeCreationProtocol(protocolId));
            }
            
            SelectedProtocol = Protocols[0];
        }

        public SdeCreationStep ApplySelection()
        {
            var protocolId = SelectedProtocol.ProtocolId;
            // The state both records the protocol and decides which step follows; this view model
            // only forwards the id.
            return state.SelectProtocol(protocolId);
        }
    }
}

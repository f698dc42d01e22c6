/*
 * Rebuilds the DdiState from JSON and sets exactly one of three flags for the target's protocol. A
 * protocol unknown to ProtocolConfig is marked too new with empty info. A known protocol the
 * bridge does not support is marked not supported, and any other is marked not enabled; these last
 * two carry the protocol's setup instructions.
 */
using Talratix.ViewModel;

namespace Talratix
{
    internal class DdiNotPossibleViewModel
    {
        public bool ProtocolNotSupported { get; }

        public bool ProtocolIsTooNew { get;  }

        public bool ProtocolNotEnabled { get; }

        public string ProtocolId { get; }

        public string ProtocolInfo { get; }

        public string SoftDeviceName { get; }

        public DdiState State { get; }

        public DdiNotPossibleViewModel(string json)
        {
            State = new DdiState(json);
            ProtocolId = State.Target.ProtocolId;
            SoftDeviceName = State.Target.SoftDeviceName;
            
            if (!ProtocolConfig.Known(ProtocolId))
            {
                ProtocolIsTooNew = true;
                ProtocolInfo = "";
            }
            else if (!AppContext.DataModel.IsBridgeProtocolSupported(ProtocolId))
            {
                ProtocolNotSupported = true;
                ProtocolInfo = ProtocolConfig.For(ProtocolId).Instructions.SetupInstructions;
            }
            else
            {
                ProtocolNotEnabled = true;
                ProtocolInfo= ProtocolConfig.For(ProtocolId).Instructions.SetupInstructions;
            }
        }
    }
}

using Talratix.Model;

namespace Talratix
{
    // ViewModel for a single controller known to a protocol.
    internal class ProtocolControllerViewModel
    {
        public string Id { get; }
        public string Name { get; }
        public string Status { get; }
        public bool IsReachable { get; }
        public bool IsCurrent { get;  }

        public ProtocolControllerViewModel(HomeProtocolController controller, bool usesComPort)
        {
            Id = controller.Id;

            // Give advanced users more information about what's selected, usually (just) for Zwave.
            // We'd do this for all protocols, but the Hue hub names are
            // confusing and rarely help anybody (the other information --
            // connection status, etc. -- is much more important).
            if (controller.IsCurrent && usesComPort)
            {
                Name = controller.Id + " " + "(" + controller.Name + ")";
            }
            else
            {
                Name = controller.Name;
            }

            Status = controller.Status;
            IsReachable = controller.IsReachable;
            IsCurrent = controller.IsCurrent;
        }

    }
}

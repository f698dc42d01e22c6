/*
 * Carries a device, held as a Newtonsoft JObject, together with a bridge name across the global
 * message bus. Send builds the message and publishes it. Subscribe and Unsubscribe add or remove
 * handlers for this message type.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Talratix.Message
{
    class ControllerDeviceAddedEventMessage: IMessage
    {
        #region Properties

        /// <summary>
        /// This property is private, so handlers can read only Device. The bridge name is stored on
        /// the message but never exposed to them.
        /// </summary>
        private string BridgeName { get; }
        public JObject Device { get; }

        #endregion Properties

        #region Constructor

        private ControllerDeviceAddedEventMessage(string bridgeName, JObject device)
        {
            BridgeName = bridgeName;
            Device = device;
        }

        #endregion Constructor

        #region Static Fields

        public static void Send(string bridgeName, JObject device)
        {
            AppContext.GlobalMessageBus.Publish(new ControllerDeviceAddedEventMessage(bridgeName, device));
        }

        public static void Subscribe(Action<ControllerDeviceAddedEventMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<ControllerDeviceAddedEventMessage> handler)
        {
            AppContext.GlobalMessageBus.Unsubscribe(handler);
        }

        #endregion Static Fields

        #region Instance Methods

        public void DefaultAction()
        {

        }

        #endregion Instance Methods
    }
}

/*
 * Carries a bridge name and a discovery id across the global message bus, and handlers can read
 * both. Send builds the message and publishes it. Subscribe and Unsubscribe add or remove handlers
 * for this message type.
 */
using System;

namespace Talratix.Message
{
    class ControllerDeviceRemovedEventMessage: IMessage
    {
        #region Properties
        public string BridgeName { get; }
        public string DiscoveryId { get; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The constructor is private, so Send is the only place instances are made. Both strings
        /// are passed through without any checks, so null values are passed on as well.
        /// </summary>
        private ControllerDeviceRemovedEventMessage(string bridgeName, string discoveryId)
        {
            BridgeName = bridgeName;
            DiscoveryId = discoveryId;
        }

        #endregion Constructor

        #region Static Fields

        public static void Send(string bridgeName, string discoveryId)
        {
            AppContext.GlobalMessageBus.Publish(new ControllerDeviceRemovedEventMessage(bridgeName, discoveryId));
        }

        public static void Subscribe(Action<ControllerDeviceRemovedEventMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<ControllerDeviceRemovedEventMessage> handler)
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

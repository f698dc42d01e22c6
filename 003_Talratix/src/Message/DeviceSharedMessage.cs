/*
 * Carries one device id across the global message bus. Send wraps the id in a new message and
 * publishes it. Subscribe and Unsubscribe add or remove handlers for this message type.
 */
using System;

namespace Talratix.Message
{
    class DeviceSharedMessage: IMessage
    {
        #region Properties
        public string DeviceId { get; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The constructor is private, so Send is the only place where instances are created.
        /// </summary>
        private DeviceSharedMessage(string deviceId)
        {
            DeviceId = deviceId;
        }

        #endregion Constructor

        #region Static Fields

        public static void Send(string deviceId)
        {
            AppContext.GlobalMessageBus.Publish(new DeviceSharedMessage(deviceId));
        }

        public static void Subscribe(Action<DeviceSharedMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);

        }

        public static void Unsubscribe(Action<DeviceSharedMessage> handler)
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

/*
 * Carries a device name together with its owner's name across the global message bus. Send wraps
 * both values in a new message and publishes it. Subscribe and Unsubscribe add or remove handlers
 * for this message type.
 */
using System;

namespace Talratix.Message
{
    class DeviceClosedMessage: IMessage
    {
        #region Properties

        public string Name { get; }
        /// <summary>
        /// The owner name travels with the device name because the data model can look up a device
        /// by both, as GetHomeDevice does with a name and an owner name.
        /// </summary>
        public string OwnerName { get; }

        #endregion Properties

        #region Constructor

        private DeviceClosedMessage(string name, string ownerName)
        {
            Name = name;
            OwnerName = ownerName;
        }

        #endregion Constructor

        #region Static Fields

        public static void Send(string name, string ownerName)
        {
            AppContext.GlobalMessageBus.Publish(new DeviceClosedMessage(name, ownerName));
        }

        public static void Subscribe(Action<DeviceClosedMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<DeviceClosedMessage> handler)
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

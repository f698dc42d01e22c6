/*
 * Reports a device name and whether that device is now locked, across the global message bus. Send
 * wraps both values in a new message and publishes it. Subscribe and Unsubscribe add or remove
 * handlers for this message type.
 */
using System;

namespace Talratix.Message
{
    class DeviceLockChangedMessage: IMessage
    {
        #region Properties

        public string Name { get; }
        /// <summary>
        /// True means the device is locked. Each message carries the full new state, not a request
        /// to toggle the current one.
        /// </summary>
        public bool IsLocked { get; }

        #endregion Properties

        #region Constructor

        private DeviceLockChangedMessage(string name, bool isLocked)
        {
            Name = name;
            IsLocked = isLocked;
        }

        #endregion Constructor

        #region Static Fields

        public static void Send(string name, bool isLocked)
        {
            AppContext.GlobalMessageBus.Publish(new DeviceLockChangedMessage(name, isLocked));
        }

        public static void Subscribe(Action<DeviceLockChangedMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<DeviceLockChangedMessage> handler)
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

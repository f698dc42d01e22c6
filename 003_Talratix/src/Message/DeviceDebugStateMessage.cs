/*
 * Carries a device id and a debug on/off flag across the global message bus. Send builds the
 * message and publishes it. Subscribe and Unsubscribe add or remove handlers for this message
 * type.
 */
using System;

namespace Talratix.Message
{
    class DeviceDebugStateMessage: IMessage
    {
        #region Properties
        public string Id { get; }
        public bool EnableDebug { get; }

        #endregion Properties


        #region Constructor

        private DeviceDebugStateMessage(string id, bool enableDebug)
        {
            Id = id;
            EnableDebug = enableDebug;
        }

        #endregion Constructor

        #region Static Fields

        /// <summary>
        /// Both values are passed through as given. The same call turns debug on or off, depending
        /// on the value of enableDebug.
        /// </summary>
        public static void Send(string id, bool enableDebug)
        {
            AppContext.GlobalMessageBus.Publish(new DeviceDebugStateMessage(id, enableDebug));
        }

        public static void Subscribe(Action<DeviceDebugStateMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);

        }

        public static void Unsubscribe(Action<DeviceDebugStateMessage> handler)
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

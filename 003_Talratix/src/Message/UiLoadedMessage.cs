/*
 * Announces which UI element has finished loading, chosen from the Element enum, on the global
 * message bus. Send builds the message and publishes it. Subscribe and Unsubscribe add or remove
 * handlers for this message type.
 */
using System;

namespace Talratix.Message
{
    class UiLoadedMessage: IMessage
    {
        #region Properties

        /// <summary>
        /// The members have no explicit numbers, so AddDevicesDialog is 0 and each later member is
        /// one higher. Inserting a member in the middle renumbers every member after it.
        /// </summary>
        public enum Element
        {
            AddDevicesDialog,
            DeviceScriptEditor,
            Home,
            AppDetailPage,
            SelectDeviceLinkNameDialog,
            NewNameDialog,
            ToggleDialog,
            AppCreationDialog
        }
        /// <summary>
        /// This is a public field, not a get-only property, and the constructor sets it when the
        /// message is built.
        /// </summary>
        public Element loadedElement;

        #endregion Properties

        #region Constructor

        private UiLoadedMessage(Element loadedElement)
        {
            this.loadedElement = loadedElement;
        }

        #endregion Constructor

        #region Instance Methods

        public void DefaultAction()
        {

        }

        #endregion Instance Methods

        #region Static Fields
        public static void Send(Element loadedElement)
        {
            AppContext.GlobalMessageBus.Publish(new UiLoadedMessage(loadedElement));
        }

        public static void Subscribe(Action<UiLoadedMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<UiLoadedMessage> handler)
        {
            AppContext.GlobalMessageBus.Unsubscribe(handler);
        }
        #endregion Static Fields
    }
}

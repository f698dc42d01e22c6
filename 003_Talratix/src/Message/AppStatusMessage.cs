/*
 * Publishes a single AppStatus value on the global message bus. Send wraps the value in a new
 * message, and Subscribe and Unsubscribe add or remove handlers for this type. The message holds
 * only the status, with no app name or address beside it.
 */
using System;

namespace Talratix.Message
{
    class AppStatusMessage: IMessage
    {
        #region Properties

        public Model.AppStatus Status { get; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The constructor is private, so Send is the only way to create one of these messages.
        /// </summary>
        private AppStatusMessage(Model.AppStatus status)
        {
            Status = status;
        }

        #endregion Constructor

        #region Static Fields

        public static void Send(Model.AppStatus status)
        {
            AppContext.GlobalMessageBus.Publish(new AppStatusMessage(status));
        }

        public static void Subscribe(Action<AppStatusMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<AppStatusMessage> handler)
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

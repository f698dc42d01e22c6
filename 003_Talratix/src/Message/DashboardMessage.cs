/*
 * Publishes a dashboard target page together with a refresh flag on the global message bus. Only a
 * Send helper is defined for this message; it has no Subscribe or Unsubscribe wrappers.
 */
using System;

namespace Talratix.Message
{
    class DashboardMessage: IMessage
    {
        #region Properties

        /// <summary>
        /// Each member has an explicit number, running from None = 0 up to Connectivity = 4. Adding
        /// or reordering members therefore does not change the values of the existing ones.
        /// </summary>
        public enum TargetPage
        {
            None = 0, // Used for Refresh only.
            Apps = 1,
            Devices = 2,
            Circle = 3,
            Connectivity = 4
        }
        public TargetPage Target { get; }
        public bool Refresh { get; }

        #endregion Properties

        #region Constructor

        private DashboardMessage(TargetPage target, bool refresh)
        {
            Target = target;
            Refresh = refresh;
        }

        #endregion Constructor

        #region Static Methods

        public static void Send(TargetPage target, bool refresh)
        {
            AppContext.GlobalMessageBus.Publish(new DashboardMessage(target, refresh));
        }

        #endregion Static Methods

        #region Instance Methods

        public void DefaultAction()
        {

        }

        #endregion Instance Methods
    }
}

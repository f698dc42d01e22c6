/*
 * Message with no payload, published on the global bus when a soft-device save completes. The
 * private constructor leaves Send as the only way to create one, and handlers register through
 * Subscribe and Unsubscribe.
 */
using System;
using Talratix;
using Serilog;

namespace Talratix
{
    internal class DdeSoftDeviceSaveCompleted : Talratix.Message.IMessage
    {
        private DdeSoftDeviceSaveCompleted()
        {
        }

        public static void Send()
        {
            AppContext.GlobalMessageBus.Publish(new DdeSoftDeviceSaveCompleted());
        }

        public static void Subscribe(Action<DdeSoftDeviceSaveCompleted> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<DdeSoftDeviceSaveCompleted> handler)
        {
            AppContext.GlobalMessageBus.Unsubscribe(handler);
        }

        public void DefaultAction()
        {
            // Do nothing.
        }
    }
}

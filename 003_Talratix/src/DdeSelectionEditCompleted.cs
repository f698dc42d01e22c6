/*
 * Message published on the global bus when a selection edit finishes, carrying the completed
 * action, the number of items and the target service id. The private constructor means instances
 * come only from Send. Subscribe and Unsubscribe register handlers for this message type on the
 * same bus.
 */
using System;
using Talratix;
using Serilog;

namespace Talratix
{
    internal class DdeSelectionEditCompleted : Talratix.Message.IMessage
    {
        public SelectionAction CompletedAction
        {
            get;
        }

        public int ItemCount
        {
            get;
        }

        public string TargetServiceId
        {
            get;
        }

        private DdeSelectionEditCompleted(SelectionAction completed, int count, string targetId)
        {
            CompletedAction = completed;
            ItemCount = count;
            TargetServiceId = targetId;
        }

        public static void Send(SelectionAction completed, int count, string targetId)
        {
            AppContext.GlobalMessageBus.Publish(new DdeSelectionEditCompleted(completed, count, targetId));
        }

        public static void Subscribe(Action<DdeSelectionEditCompleted> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<DdeSelectionEditCompleted> handler)
        {
            AppContext.GlobalMessageBus.Unsubscribe(handler);
        }

        /// <summary>
        /// Left empty, so the message itself does nothing; only subscribers react to it.
        /// </summary>
        public void DefaultAction()
        {
            // Do nothing.
        }
    }
}

/*
 * Defines the base for asynchronous connections: derived classes implement connect, send,
 * disconnect and dispose, and report incoming messages and closure through two events. The
 * protected Fire helpers build the event arguments and invoke the handlers, catching and logging
 * anything a handler throws so it doesn't propagate back into the derived class.
 */
using System;
using System.Threading.Tasks;

namespace Talratix
{
    class AsyncConnectionStatusArgs
    {
        /// <summary>
        /// Together with success, carries the outcome that ConnectAsync resolves to.
        /// </summary>
        public object payload;
        public bool success;
    }

    class AsyncConnectionEventEventArgs
    {
        public string Msg { get; set; }
    }

    class AsyncConnectionCloseEventArgs
    {
        public int Code { get; set; }
        public string Reason { get; set; }
    }

    abstract class AsyncConnection : IDisposable
    {
        public const string SenderConnector = "connector";
        public const string SenderManager = "manager";
        public const string SenderBridge = "bridge";
        public const string SenderCloud = "cloud";

        internal event AsyncConnectionEventHandler EventReceived;
        internal event AsyncConnectionCloseHandler Closed;

        protected void FireEvent(string sender, string msg)
        {
            try
            {
                var ea = new AsyncConnectionEventEventArgs();
                ea.Msg = msg;
                // The sender string, such as one of the Sender constants, is passed as the event
                // sender, not this connection.
                EventReceived?.Invoke(sender, ea);
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
            }
        }

        protected void FireConnectionClosed(int code, string reason)
        {
            try
            {
                var ea = new AsyncConnectionCloseEventArgs();
                ea.Code = code;
                ea.Reason = reason;
                Closed?.Invoke(this, ea);
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
            }
        }

        public abstract void Dispose();
        public abstract Task SendAsync(string msg, string dst);
        internal abstract Task<AsyncConnectionStatusArgs> ConnectAsync();
        public abstract void Disconnect();
    }

    abstract class BridgeAsyncConnection : AsyncConnection
    {
        public abstract bool IsBridgeConnected { get; }
    }
}

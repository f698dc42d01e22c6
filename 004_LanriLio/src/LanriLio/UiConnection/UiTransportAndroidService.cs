/*
 * Connects Android-bound clients to the local UI connection in both directions. SendAsync
 * serializes one message to compact JSON and sends it as MSG_REQUEST to each registered client
 * messenger. Receive hands an incoming message to LocalConnection's ReceiveHandlerAsync without
 * awaiting it, so LocalConnection has to be set before any request arrives.
 */
using System.Threading.Tasks;
using Android.OS;
using LanriLio.Droid;
using Newtonsoft.Json;

namespace LanriLio.UiConnection
{
    public class UiTransportAndroidService : IUiTransport
    {
        private LanriLioService _lanriLioService;
        private IUiConnection _localConnection;

        public IUiConnection LocalConnection
        {
            get => _localConnection;
            set => _localConnection = value;
        }

        public UiTransportAndroidService(LanriLioService lanriLioService)
        {
            _lanriLioService = lanriLioService;
        }


        public Task SendAsync(Message msg)
        {
            Bundle data = new Bundle();
            // Formatting.None keeps the JSON on one line, and the one bundle built here is
            // attached to every client's message.
            data.PutString(Constants.BUNDLE_REQUEST, msg.GetJson().ToString(Formatting.None));

            foreach (Messenger client in _lanriLioService.Clients.Keys)
            {
                var message = Android.OS.Message.Obtain(null, MessageHandler.MSG_REQUEST);
                message.Data = data;
                try
                {
                    client.Send(message);
                }
                catch (RemoteException)
                {
                    // A client whose Send throws RemoteException is treated as gone and is removed
                    // from the service.
                    _lanriLioService.RemoveClient(client);
                }
            }
            // Each send above runs synchronously, so the returned task is already complete.
            return Task.FromResult(true);
        }

        public void Receive(Message msg)
        {
            // The handler's task is not awaited, so exceptions surface only through
            // ObserveExceptions.
            TaskExtensions2.ObserveExceptions(_localConnection.ReceiveHandlerAsync(msg), true);
        }
    }
}

/*
 * Routes messages that arrive through the service's Android Handler to the service according to
 * their What code. Initialization and client registration go straight to the service, using the
 * sender's ReplyTo messenger as the client identity. A request carries a JSON string in its data
 * bundle, which is wrapped in a Message and passed to the service's UI transport. Unknown codes
 * fall through to the base Handler.
 */
using Android.OS;
using LanriLio.Droid;

namespace LanriLio.UiConnection
{
    public class MessageHandler : Handler
    {
        /// <summary>
        /// These What codes are shared with the outgoing side: UiTransportAndroidService sends to
        /// clients with MSG_REQUEST as well.
        /// </summary>
        public const int MSG_INITIALIZE = 0;

        public const int MSG_REGISTER_CLIENT = 1;

        public const int MSG_UNREGISTER_CLIENT = 2;

        public const int MSG_REQUEST = 3;

        private readonly LanriLioService _lanriLioService;

        public MessageHandler(LanriLioService service, Looper looper)
            : base(looper)
        {
            _lanriLioService = service;
        }

        public override void HandleMessage(Android.OS.Message message)
        {
            switch (message.What)
            {
                case MSG_INITIALIZE:
                    _lanriLioService.Initialize();
                    break;
                case MSG_REGISTER_CLIENT:
                    // ReplyTo is the client's Messenger, and it is the same key that SendAsync
                    // later enumerates through Clients.Keys.
                    _lanriLioService.AddClient(message.ReplyTo);
                    break;
                case MSG_UNREGISTER_CLIENT:
                    _lanriLioService.RemoveClient(message.ReplyTo);
                    break;
                case MSG_REQUEST:
                    // The request is read under BUNDLE_REQUEST, the key that SendAsync writes its
                    // compact JSON to.
                    var requestString = message.Data.GetString(Constants.BUNDLE_REQUEST);
                    _lanriLioService.UiTransportAndroidService.Receive(new Message(requestString));
                    break;
                default:
                    base.HandleMessage(message);
                    break;
            }
        }
    }
}

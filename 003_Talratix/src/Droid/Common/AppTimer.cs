/*
 * Runs an action repeatedly on the UI thread by posting a delayed message to the main looper, and
 * reposting it each time it is handled until Stop is called.
 */
using System;
using Android.OS;
using Java.Lang;

namespace Talratix.Droid.Common
{
    /// <summary>
    /// Each cycle reposts the next message before invoking the action, so the action may call Stop
    /// to end the cycle; Stopped also drops a message that is already being dispatched.
    /// </summary>
    internal class AppTimer : Handler, IAppTimer
    {
        const int Doit = 1;

        private Action<object> _action;
        public bool Stopped;
        private int _millis;

        public AppTimer() : base(Looper.MainLooper) { }

        /// <summary>
        /// True only while a tick message is still queued.
        /// </summary>
        public bool IsRunning => HasMessages(Doit);

        public override void HandleMessage(Android.OS.Message msg)
        {
            if (msg.What != Doit || Stopped) return;
            SendMessageDelayed(ObtainMessage(Doit), _millis);
            _action?.Invoke(this);
        }

        public void Start(int milliseconds, Action<object> action)
        {
            _action = action;
            _millis = milliseconds;
            Stopped = false;
            SendMessageDelayed(ObtainMessage(Doit), milliseconds);
        }

        public void Stop()
        {
            Stopped = true;
            RemoveMessages(Doit);
        }
    }
}

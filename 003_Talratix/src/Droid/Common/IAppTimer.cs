/*
 * Contract for a repeating timer that can be started and stopped.
 */
using System;

namespace Talratix.Droid.Common
{
    public interface IAppTimer
    {
        bool IsRunning { get; }

        void Start(int milliSeconds, Action<object> action);

        void Stop();
    }
}

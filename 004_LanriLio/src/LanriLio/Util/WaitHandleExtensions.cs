/*
 * Turns a WaitHandle signal into an awaitable Task: a one-shot thread-pool wait with no timeout
 * completes a TaskCompletionSource, and the registration is unregistered once the task finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LanriLio.Util
{
    public static class WaitHandleExtensions
    {
        public static Task WaitOneAsync(this WaitHandle waitHandle)
        {
            if (waitHandle == null)
            {
                throw new ArgumentNullException(ResourceStrings.Lookup(15524));
            }

            // RunContinuationsAsynchronously keeps awaiting code off the thread-pool wait
            // callback.
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            RegisteredWaitHandle registration = ThreadPool.RegisterWaitForSingleObject(waitHandle,
                (state, timedOut) => completion.TrySetResult(true), null, Timeout.Infinite, true);

            Task<bool> task = completion.Task;
            task.ContinueWith(t => registration.Unregister(null)).ObserveExceptions(true);
            return task;
        }
    }
}

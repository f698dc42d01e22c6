/*
 * Provides asynchronous mutual exclusion. AsyncSemaphore counts free slots and queues one
 * TaskCompletionSource per waiter. AsyncLock wraps a one-slot semaphore and hands out a Releaser
 * struct whose Dispose calls Release. Callers await LockAsync, do their work, then dispose the
 * Releaser. Release passes the slot straight to the oldest queued waiter instead of raising the
 * count, so waiters resume in FIFO order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix {
	class AsyncSemaphore {
		static readonly Task completed = Task.FromResult(true);
		readonly Queue<TaskCompletionSource<bool>> waiters =
			new Queue<TaskCompletionSource<bool>>();
		int currentCount;

		public AsyncSemaphore(int initialCount) {
			if (initialCount < 0) throw new ArgumentOutOfRangeException("initialCount must be >= 0");
			currentCount = initialCount;
		}

		/// <summary>
		/// When a slot is free, it is taken synchronously and the shared completed task is
		/// returned; otherwise the caller awaits its own queued task.
		/// </summary>
		public Task WaitAsync() {
			lock (waiters) {
				if (currentCount > 0) {
					--currentCount;
					return completed;
				} else {
					var waiter = new TaskCompletionSource<bool>();
					waiters.Enqueue(waiter);
					return waiter.Task;
				}
			}
		}

		public void Release() {
			TaskCompletionSource<bool> toRelease = null;
			lock (waiters) {
				if (waiters.Count > 0)
					toRelease = waiters.Dequeue();
				else
					++currentCount;
			}
			// The waiter is completed outside the lock, so continuations that run inline do not
			// run while the queue is locked.
			if(toRelease != null) {
				toRelease.SetResult(true);
			}
		}
	}

	class AsyncLock {
		readonly AsyncSemaphore sema;
		readonly Task<Releaser> releaser;

		public struct Releaser : IDisposable {
			readonly AsyncLock toRelease;

			internal Releaser(AsyncLock target) { toRelease = target; }

			public void Dispose() {
				if (toRelease != null) {
					toRelease.sema.Release();
				}
			}
		}

		public AsyncLock() {
			sema = new AsyncSemaphore(1);
			releaser = Task.FromResult(new Releaser(this));
		}

		/// <summary>
		/// When the lock was free, the cached releaser task is returned without allocating;
		/// otherwise a Releaser is created once the queued wait completes.
		/// </summary>
		public Task<Releaser> LockAsync() {
			var wait = sema.WaitAsync();
			if (wait.IsCompleted) {
				return releaser;
			} else {
				return wait.ContinueWith(
					(task, state) => new Releaser((AsyncLock) state),
					this, CancellationToken.None,
					TaskContinuationOptions.ExecuteSynchronously,
					TaskScheduler.Default);
			}
		}
	}
}

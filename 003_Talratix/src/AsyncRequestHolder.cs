/*
 * Holds the pending result of one request as a task that settles at most once. The first to arrive
 * wins: a reply, an error, a lost connection, Cancel, the cancellation token, or a one-shot
 * timeout timer. Each Set method stops the timer, and its bool reports whether that call was the
 * one that completed the task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Talratix {
	class AsyncRequestHolder : IDisposable {
		TaskCompletionSource<JObject> Tcs;
		public Task<JObject> Task { get { return Tcs.Task; } }

		Timer timer;
		public AsyncRequestHolder(CancellationToken ctoken, int timeout) {
			Tcs = new TaskCompletionSource<JObject>();
			timer = new Timer((state) => {
				var ex = new AsyncMessageHandlerErrorException(AsyncErrorReason.Timeout, "timeout", "Request timed out");
				((AsyncRequestHolder) state).Tcs.TrySetException(ex);
				var t = ((AsyncRequestHolder) state).timer;
				if (t != null) t.Dispose();
			}, this, timeout, -1);
			ctoken.Register(() => {
				Tcs.TrySetCanceled();
			});
		}

		public void Dispose() {
			DisposeTimer();
		}

		public bool SetResult(JObject data) {
			DisposeTimer();
			return Tcs.TrySetResult(data);
		}

		public bool SetError(JObject json) {
			DisposeTimer();
			var ex = new AsyncMessageHandlerErrorException(AsyncErrorReason.Server, json);
			return Tcs.TrySetException(ex);
		}

		public bool SetError(Exception ex) {
			DisposeTimer();
			var mhe = new AsyncMessageHandlerErrorException(ex);
			return Tcs.TrySetException(mhe);
		}

		public bool SetConnectionLost() {
			DisposeTimer();
			var ex = new AsyncMessageHandlerErrorException(AsyncErrorReason.ConnectionLost, "connectionLost", "Connection was lost");
			return Tcs.TrySetException(ex);
		}

		public bool Cancel() {
			DisposeTimer();
			return Tcs.TrySetCanceled();
		}

		void DisposeTimer() {
			if (timer != null) {
				timer.Dispose();
				timer = null;
			}
		}
	}
}

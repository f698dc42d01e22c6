/*
 * Waits asynchronously until a named item appears in one of the data model's collections, giving
 * up on timeout or cancellation. WaitAsync subscribes first, checks whether the item already
 * exists, and otherwise waits on the shared TaskCompletionSource. Each subclass listens to one
 * collection and completes that source when an added, replaced or reset item matches. Studio soft
 * devices match by name alone; home apps and home devices match by name and owner username.
 * Removals are ignored, since only arrival is awaited.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;

namespace Talratix {
	abstract class HomeMapWaiter{
		
		/// <summary>
		/// Fifteen seconds, used when a subclass constructor is given no timeout.
		/// </summary>
		public const int DefaultTimeoutMs = 15000;
		protected readonly int timeoutMs;
		/// <summary>
		/// Completed at most once, by the collection callbacks or by the token. Once completed,
		/// later WaitAsync calls return its outcome at once.
		/// </summary>
		protected TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

		protected HomeMapWaiter(int timeoutMs) {
			this.timeoutMs = timeoutMs;
		}

		public async Task<bool> WaitAsync(CancellationToken ctoken) {
			try {
				// Listening starts before the existence check, so an item added between the two is
				// still caught.
				StartObserving();

				if (Exists()) {
					return true;
				}

				ctoken.Register(() => {
					tcs.TrySetCanceled();
				});

				// Returns true only if the source wins the race and holds true. On timeout the
				// delay wins, giving false. Cancellation either cancels the delay, which then
				// wins, or cancels the source, whose await throws TaskCanceledException; both give
				// false.
				return await Task.WhenAny(tcs.Task, Task.Delay(timeoutMs, ctoken)) == tcs.Task && await tcs.Task;
			} catch (TaskCanceledException) {
				return false;
			} catch (Exception ex) {
				Util.LogEx(ex);
				return false;
			} finally {
				// Runs on every path, including the early true return, so the listener is removed.
				StopObserving();
			}
		}

		protected abstract void StartObserving();

		protected abstract void StopObserving();

		protected abstract bool Exists();
	}

	class StudioSoftDeviceWaiter : HomeMapWaiter, DataModel.IDataCollectionChangedHandler<StudioSoftDevice> {

		private readonly string name;
		public StudioSoftDeviceWaiter(string name, int timeoutMs = DefaultTimeoutMs) : base(timeoutMs) {
			this.name = name;
		}

		protected override void StartObserving() {
			AppContext.DataModel.StartListenStudioSoftDeviceList(this);
		}

		protected override void StopObserving() {
			AppContext.DataModel.StopListenStudioSoftDeviceList(this);
		}

		protected override bool Exists() {
			return AppContext.DataModel.GetStudioSoftDevice(name) != null;
		}

		public void ItemAdded(StudioSoftDevice item, int index) {
			if (item.Name == name) {
				tcs.TrySetResult(true);
			}
		}

		public void ItemRemoved(StudioSoftDevice item, int index) { }

		public void ItemReplaced(StudioSoftDevice newItem, StudioSoftDevice oldItem, int index) {
			if (newItem.Name == name) {
				tcs.TrySetResult(true);
			}
		}

		/// <summary>
		/// A reset of the whole list completes the wait if the new list contains the name.
		/// </summary>
		public void CollectionSet(System.Collections.Generic.List<StudioSoftDevice> items) {
			if (items.SingleOrDefault(s => s.Name == name) != null) {
				tcs.TrySetResult(true);
			}
		}
	}

	class HomeAppWaiter : HomeMapWaiter, DataModel.IDataCollectionChangedHandler<HomeApp> {

		private readonly string name;
		private readonly string ownerName;
		public HomeAppWaiter(string name, string ownerName, int timeoutMs = DefaultTimeoutMs) : base(timeoutMs) {
			this.name = name;
			this.ownerName = ownerName;
		}

		protected override void StartObserving() {
			AppContext.DataModel.StartListenHomeAppList(this);
		}

		protected override void StopObserving() {
			AppContext.DataModel.StopListenHomeAppList(this);
		}

		protected override bool Exists() {
			return AppContext.DataModel.GetHomeApp(name, ownerName) != null;
		}

		public void ItemAdded(HomeApp item, int index) {
			if (item.Name == name && item.Owner.Username == ownerName) {
				tcs.TrySetResult(true);
			}
		}

		public void ItemRemoved(HomeApp item, int index) { }

		public void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index) {
			if (newItem.Name == name && newItem.Owner.Username == ownerName) {
				tcs.TrySetResult(true);
			}
		}

		public void CollectionSet(System.Collections.Generic.List<HomeApp> items) {
			// Both the name and the owner are compared here.
			if (items.Any(s => s.Name == name && s.Owner.Username == ownerName)) {
				tcs.TrySetResult(true);
			}
		}
	}

	class HomeDeviceWaiter : HomeMapWaiter, DataModel.IDataCollectionChangedHandler<HomeDevice> {

		private readonly string name;
		private readonly string ownerName;

		public HomeDeviceWaiter(string name, string ownerName, int timeoutMs = DefaultTimeoutMs) : base(timeoutMs) {
			this.name = name;
			this.ownerName = ownerName;
		}

		protected override void StartObserving() {
			AppContext.DataModel.StartListenHomeDeviceList(this);
		}

		protected override void StopObserving() {
			AppContext.DataModel.StopListenHomeDeviceList(this);
		}

		protected override bool Exists() {
			return AppContext.DataModel.GetHomeDevice(name, ownerName) != null;
		}

		public void ItemAdded(HomeDevice item, int index) {
			// Both the name and the owner are matched.
			if (item.Name == name && item.Owner.Username == ownerName) {
				tcs.TrySetResult(true);
			}
		}

		public void ItemRemoved(HomeDevice item, int index) { }

		public void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index) {
			if (newItem.Name == name && newItem.Owner.Username == ownerName) {
				tcs.TrySetResult(true);
			}
		}

		public void CollectionSet(System.Collections.Generic.List<HomeDevice> items) {
			if (items.Any(s => s.Name == name && s.Owner.Username == ownerName)) {
				tcs.TrySetResult(true);
			}
		}
	}
}

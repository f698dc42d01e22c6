#nullable enable
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.Threading.Monitor;

/// <summary>
/// Provides a means to safely synchronize against all tracked works. Tracked works are scoped with a category, each
/// category being served by its own task queue.
/// </summary>
internal class KeyedTaskRunner {
  /// <summary>
  /// Enqueues a delegate into the task queue of <paramref name="category"/>. The queue is dropped once it has no
  /// pending work left.
  /// </summary>
  /// <param name="category">Key of the task queue to use</param>
  /// <param name="exclusive">Invoke exclusively within the task queue of <paramref name="category"/></param>
  /// <param name="func">Delegate to invoke depending on <paramref name="category"/> and <paramref name="exclusive"/></param>
  public void Execute (string category, bool exclusive, System.Func<Task> func) {
    TaskQueue entry;
    lock (gate) {
      // Queues are created lazily per category and shared by all callers using the same key.
      if (!container.TryGetValue(category, out entry!)) {
        entry = new TaskQueue();
        container.Add(category, entry);
      }
    
      // Enqueued under the gate that hands the queue out, so it is never dropped between the two.
      entry.Enqueue(exclusive, () => {
        var task = func();
        // Removal runs when the queue next turns idle; it is dropped only if it is still idle and
        // still the key's queue, so later work for the key gets a fresh queue.
        TaskExtensions2.ObserveExceptions(entry.WaitUntilIdleAsync().ContinueWith(_ => {
          lock (gate) {
            if (entry.WaitUntilIdleAsync().IsCompleted && container.GetValueOrDefault(category) == entry)
              container.Remove(category);
          }
        }), true);
        return task;
      });    
    }
  }

  /// <summary>
  /// Waits until the pending work of <paramref name="category"/> has finished.
  /// </summary>
  /// <param name="category">
  /// Key of the task queue to wait for. Providing a <c>null</c> will wait for all task queues. Default operates
  /// on <c>null</c>
  /// </param>
  public async Task WaitForPendingAsync (string? category = null) {
    Task func;

    lock (gate) {
      if (category != null) {
        // An unknown category means no pending work, so there is nothing to wait for.
        if (!container.TryGetValue(category, out var entry)) 
          return;

        func = entry.WaitUntilIdleAsync();
      }
      else {
        // Only queues present at this moment are awaited; work enqueued afterwards is not
        // included.
        func = Task.WhenAll(container.Values.Select(e => e.WaitUntilIdleAsync()));
      }
    }

    await func;
  }
  
  readonly object                            gate = new object();
  readonly Dictionary<string, TaskQueue> container = new ();
}

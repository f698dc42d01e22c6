/*
 * Runs queued work items one at a time on a single below-normal-priority background thread, which
 * the constructor starts. Enqueue adds an item under the queue lock and signals the event. The
 * worker dequeues under the same lock and waits on the event when the queue is empty. RunAsync
 * sets the stop flag, wakes the worker and completes once the worker has left its loop. Items
 * still queued at that point get only their Completion callback, not Execute.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

class WorkItem {
    public Action Execute;
    public Action Completion;
    public WorkItem(Action execute, Action completion = null) {
        this.Execute = execute;
        this.Completion = completion;
    }
}
class BackgroundDispatcher : IDisposable {

    static LanriLio.Util.Logger log = LanriLio.Util.Logger.GetInstance(ResourceStrings.Lookup(46400), ResourceStrings.Lookup(7670));
    Thread thread;
    Queue<WorkItem> queue;
    AutoResetEvent resetEvent;
    bool killThread;
    TaskCompletionSource<int> threadDead;

    public BackgroundDispatcher() {
        queue = new Queue<WorkItem>();
        resetEvent = new AutoResetEvent(false);
        killThread = false;
        // RunContinuationsAsynchronously keeps code awaiting RunAsync from running on the worker
        // thread inside SetResult.
        threadDead = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        thread = new Thread(ProcessQueue) {
            IsBackground = true,
            Priority = ThreadPriority.BelowNormal
        };
        thread.Start();
    }

    public void Dispose() {
        resetEvent.Dispose();
    }

    public async Task RunAsync() {
        killThread = true;
        resetEvent.Set();
        await threadDead.Task;
    }

    public void Enqueue(WorkItem u) {
        if (killThread) {
            log.Debug(ResourceStrings.Lookup(46350));
            return;
        }

        lock (queue) {
            queue.Enqueue(u);
            resetEvent.Set();
        }
    }

    private void ProcessQueue() {
        while (true) {
            WorkItem action = null;
            lock (queue) {
                if (queue.Count > 0) {
                    action = queue.Dequeue();
                } else if (killThread) {
                    break;
                }
            }
            if (null != action) {
                // Once the stop flag is set, every item dequeued gets its optional Completion
                // instead of Execute, so the queue drains without doing the work.
                if (killThread) {
                    action.Completion?.Invoke();
                } else {
                    action.Execute();
                }
            } else {
                // An Enqueue or RunAsync that lands between releasing the lock and this wait
                // leaves the auto-reset event signaled, so that wake-up is not lost.
                resetEvent.WaitOne();
            }
        }

        threadDead.SetResult(0);
    }
}

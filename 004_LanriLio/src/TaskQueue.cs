/*
 * Runs queued async work in FIFO order, starting each run of consecutive concurrent items together
 * and any other item only alone, with a lock-protected running count gating the next batch. An
 * event reset by Enqueue and set when the last running item ends with an empty queue lets callers
 * await idleness.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Nito.AsyncEx;

internal class TaskQueue
{
    private readonly object syncRoot = new object();
    private readonly Queue<QueuedWork> queue = new Queue<QueuedWork>();
    private AsyncManualResetEvent idleEvent = new AsyncManualResetEvent(true);
    private int running;

    public int Count
    {
        get
        {
            lock (this.syncRoot)
            {
                return this.queue.Count;
            }
        }
    }

    public void Enqueue(bool concurrent, Func<Task> work)
    {
        lock (this.syncRoot)
        {
            this.queue.Enqueue(new QueuedWork { Concurrent = concurrent, Work = work });
            this.idleEvent.Reset();
        }

        this.ProcessQueue();
    }

    public async Task WaitUntilIdleAsync()
    {
        await this.idleEvent.WaitAsync();
    }

    private void ProcessQueue()
    {
        lock (this.syncRoot)
        {
            if (this.running != 0)
            {
                return;
            }

            // Example: queue C, C, X, C starts both Cs at once; X starts only after both finish,
            // and the last C waits for X.
            while (this.queue.Count > 0 && this.queue.Peek().Concurrent)
            {
                this.Start(this.queue.Dequeue());
            }

            if (this.queue.Count > 0 && this.running == 0)
            {
                this.Start(this.queue.Dequeue());
            }
        }
    }

    private void Start(QueuedWork work)
    {
        // Counted before the work runs; OnWorkCompleted runs whether the work succeeded or
        // faulted.
        this.running++;
        work.Work().ContinueWith(this.OnWorkCompleted).ObserveExceptions(true);
    }

    private void OnWorkCompleted(Task task)
    {
        lock (this.syncRoot)
        {
            this.running--;
            if (this.running != 0)
            {
                return;
            }

            if (this.queue.Count == 0)
            {
                this.idleEvent.Set();
            }

            this.ProcessQueue();
        }
    }

    private class QueuedWork
    {
        public Func<Task> Work { get; set; }

        public bool Concurrent { get; set; }
    }
}

#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Util;
using Nito.AsyncEx;

sealed class PeriodicTaskRunner {
  public delegate Task WorkDelegate (object? state, CancellationToken taskCancelToken);
  
  readonly object                   gate = new object();
  readonly Nito.AsyncEx.AsyncLock   mutex = new Nito.AsyncEx.AsyncLock();
  readonly WorkDelegate             @delegate;
  readonly TimeSpan                 timeout;
  Timer?                            timer;
  object?                           state;
  Task                              current;
  Task?                             closing;
  CancellationTokenSource           cancellation;
    
  public PeriodicTaskRunner (WorkDelegate @delegate, object? state, TimeSpan dueTime, TimeSpan timeout) {
    this.@delegate = @delegate;
    this.state = state;
    this.timeout = timeout;
    Start(dueTime);
  }
    
  public PeriodicTaskRunner (WorkDelegate @delegate, object? state, int dueTime, int timeout) : this(@delegate, state, TimeSpan.FromMilliseconds(dueTime), TimeSpan.FromMilliseconds(timeout)) {}
  
  void Start (TimeSpan dueTime) {
    cancellation = new CancellationTokenSource();
    current = Task.CompletedTask;
    lock (gate) {
      // The timer fires once; the next run is scheduled only after the previous run completes, so
      // runs never overlap.
      timer = new Timer(TimerCallback, state, dueTime, System.Threading.Timeout.InfiniteTimeSpan);
    }
  }

  void TimerCallback (object? state) {
    var token = cancellation.Token;
    // The rescheduling continuation runs once the delegate has finished; a stopped runner
    // never rearms its timer, since the timer is null by then.
    current = Task.Run(() => @delegate(state, token), token).ContinueWith((_, __) => {
      lock (gate) {
        // ReSharper disable once AccessToModifiedClosure - timer will be null by the time the next instance is invoked,
        //  check within lock will then be enough
        timer?.Change(timeout, System.Threading.Timeout.InfiniteTimeSpan);
      }
    }, null, CancellationToken.None);
  }    

  public async Task StopAsync (bool waitForCurrentTask = true) {
    using (await mutex.LockAsync()) {
      if (closing == null)
        closing = Task.Run(DestroyAsync);
      if (waitForCurrentTask)
        await closing;
    }
  }

  async Task DestroyAsync () {
    cancellation.Cancel();
    Timer? t;
    using (var handle = new ManualResetEvent(false)) {
      lock (gate) {
        t = timer;
        // Dispose with a wait handle signals once any callback already in flight has returned, so
        // current is no longer reassigned after it.
        t?.Dispose(handle);
        timer = null;
      }
      await handle.WaitOneAsync();
    }
    try {
      // The last run may fault or be cancelled; teardown only needs it finished before disposing
      // the token source.
      await current;
    }      
    catch (Exception) {
      // Do not care
    }
    cancellation.Dispose();
  }
}

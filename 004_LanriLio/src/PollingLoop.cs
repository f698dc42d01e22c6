/*
 * Runs a supplied async action in a background loop; each cycle waits for a manual-reset event,
 * runs the action and then waits a fixed delay. Start launches the loop once, StopAsync cancels
 * and awaits it, and Resume and Pause set and clear the gating event.
 */
using Nito.AsyncEx;
using System;
using System.Threading;
using System.Threading.Tasks;

internal class PollingLoop
{
    private LoopAction                    mPreCycleAction;
    private CancellationTokenSource       mSetCancellation;
    private Task                          mSetTask;
    private TimeSpan                      mCycleDelay;
    /// <summary>
    /// Starts set, so the first cycle runs as soon as Start is called, without a Resume.
    /// </summary>
    private AsyncManualResetEvent         mExternalTriggerEvent = new AsyncManualResetEvent(true);

    public PollingLoop(LoopAction preCycleAction, TimeSpan cycleDelay)
    {
        this.mPreCycleAction = preCycleAction;
        this.mCycleDelay = cycleDelay;
    }

    public delegate Task LoopAction();

    private async Task InnerExecuteActionCommandSetToExecuteAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // Completes when the token is cancelled, so StopAsync can wake a loop parked on the
            // event.
            var externalTrigger = new CancellationTokenTaskSource<object>(cancellationToken);

            try
            {
                await Task.WhenAny(this.mExternalTriggerEvent.WaitAsync(), externalTrigger.Task);
            }
            finally
            {
                externalTrigger?.Dispose();
            }

            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            try
            {
                await this.mPreCycleAction();
                // Reached only when the action succeeds; after a throw the event stays set, so the
                // next cycle runs again once the delay ends.
                this.mExternalTriggerEvent.Reset();
            }
            catch (Exception)
            {
                // ignore 
            }

            // Cancelling during the delay throws and ends the task; StopAsync absorbs that
            // exception.
            await Task.Delay(this.mCycleDelay, cancellationToken);
        }
    }

    public void Start()
    {
        if (null != this.mSetTask)
        {
            return;
        }

        this.mSetCancellation = new CancellationTokenSource();

        this.mSetTask = this.InnerExecuteActionCommandSetToExecuteAsync(this.mSetCancellation.Token);
    }

    public async Task StopAsync()
    {
        if (null != this.mSetTask)
        {
            this.mSetCancellation.Cancel();
            try
            {
                await this.mSetTask;
            }
            catch (Exception)
            { 
                // ignore
            }

            this.mSetCancellation.Dispose();
            this.mSetCancellation = null;
            this.mSetTask = null;
        }
    }

    public void Resume()
    {
        this.mExternalTriggerEvent.Set();
    }

    public void Pause()
    {
        this.mExternalTriggerEvent.Reset();
    }
}

/*
 * Keeps a PeriodicTaskRunner running while at least one DeviceBase client is registered, built
 * from the work delegate and interval given at construction. Registering, unregistering, changing
 * the timeout and disposing all take one AsyncLock, so the client list, runner and disposed flag
 * change for one caller at a time. The first registration (or a forced one) starts the runner, and
 * removing the last client stops it. After DisposeAsync, the other public methods throw
 * ObjectDisposedException.
 */
using System;
using Nito.AsyncEx;
using System.Collections.Generic;
using System.Threading.Tasks;

internal class ConnectionManager
{
    public PeriodicTaskRunner.WorkDelegate Work
    {
        get
        {
            return work;
        }
    }

    private System.TimeSpan Interval
	{
        get
        {
			return this.interval;
		}
    }

    private List<DeviceBase> clients = new List<DeviceBase>();

    private readonly AsyncLock sessionLock = new AsyncLock();

    private PeriodicTaskRunner runner;

    private readonly PeriodicTaskRunner.WorkDelegate work;

    private readonly System.TimeSpan interval;

    private bool disposed;

    public ConnectionManager(PeriodicTaskRunner.WorkDelegate work, System.TimeSpan interval)
    {
        this.work = work;
        this.interval = interval;
    }

    private void ThrowIfDisposed()
    {
        if (disposed)
        {
            throw new ObjectDisposedException(((ResourceStrings.Get(9267))));
        }
    }

    public async Task RegisterAsync(DeviceBase client, System.TimeSpan timeout, bool forceStart)
    {
        using (await this.sessionLock.LockAsync())
        {
            this.ThrowIfDisposed();
            // A client that is already registered is ignored, so registering it again never
            // restarts the runner, even with forceStart.
            if (!this.clients.Contains(client))
            {
                this.clients.Add(client);
                // Example: going from 0 to 1 client starts a runner; adding a second client keeps
                // the current runner unless forceStart is true.
                if (forceStart || this.clients.Count == 1)
                {
                    await this.ReopenSessionAsync(timeout);
                }
            }
        }
    }

    public async Task UnregisterAsync(DeviceBase client)
    {
        using (await this.sessionLock.LockAsync())
        {
            this.ThrowIfDisposed();
            // Remove returns false for an unknown client, so that call never stops the runner.
            if (this.clients.Remove(client) && this.clients.Count == 0)
            {
                await this.DisposeSessionAsync();
            }
        }
    }

    public async Task DisposeAsync()
    {
        using (await this.sessionLock.LockAsync())
        {
            // Repeated calls do nothing instead of throwing.
            if (!this.disposed)
            {
                this.disposed = true;
                await this.DisposeSessionAsync();
            }
        }
    }

    public async Task ChangeTimeoutAsync(TimeSpan timeout)
    {
        using (await this.sessionLock.LockAsync())
        {
            this.ThrowIfDisposed();
            // A new runner starts only if clients remain.
            await this.ReopenSessionAsync(timeout);
        }
    }

    private async Task ReopenSessionAsync(TimeSpan timeout)
    {
        // The old runner is stopped first so two runners never overlap.
        await this.DisposeSessionAsync();
        if (this.clients.Count > 0)
        {
            await this.OpenSessionAsync(timeout);
        }
    }

    private async Task OpenSessionAsync(TimeSpan timeout)
    {
        if (this.runner != null)
        {
            await this.DisposeSessionAsync();
        }

        this.runner = new PeriodicTaskRunner(this.Work, null, timeout, this.Interval);
    }

    private async Task DisposeSessionAsync()
    {
        if (this.runner != null)
        {
            // The stop is awaited before the field is cleared.
            await this.runner.StopAsync(true);
            this.runner = null;
        }
    }
}

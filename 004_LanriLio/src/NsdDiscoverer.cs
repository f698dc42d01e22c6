/*
 * Wraps Android's NsdManager DNS-SD discovery as an asynchronous start/stop service browser.
 * StartAsync runs under an async lock: it creates fresh completion sources, acquires the Wi-Fi
 * multicast hold and starts discovery, then waits until the Android callbacks complete or fail the
 * start source. Each found service goes to the shared resolver queue, with this object as the
 * resolve listener. Resolved and lost services are mapped to ServiceRecord and raised as events.
 * StopAsync requests a stop, waits for the stop callback and logs any failure, then always cancels
 * pending resolves and releases the multicast hold.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Net.Nsd;
using LanriLio.Util;
using Nito.AsyncEx;

internal class NsdDiscoverer : global::Java.Lang.Object, IServiceBrowser, global::Android.Net.Nsd.NsdManager.IResolveListener, global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Android.Net.Nsd.NsdManager.IDiscoveryListener
{
	private readonly global::LanriLio.Util.Logger logger;

	private readonly global::Android.Net.Nsd.NsdManager nsdManager;

	/// <summary>
	/// Serializes StartAsync and StopAsync so their awaits on the completion sources never
	/// interleave.
	/// </summary>
	private readonly global::Nito.AsyncEx.AsyncLock asyncLock = new global::Nito.AsyncEx.AsyncLock();

	/// <summary>
	/// Becomes true only after the start callback succeeds. While it is true, StartAsync throws;
	/// while it is false, StopAsync returns at once.
	/// </summary>
	private bool isRunning;

	/// <summary>
	/// Replaced on every StartAsync. The Try* calls in the callbacks make a repeated or late
	/// callback a no-op.
	/// </summary>
	private global::System.Threading.Tasks.TaskCompletionSource<object> startCompletion;

	private global::System.Threading.Tasks.TaskCompletionSource<object> stopCompletion;

	private readonly NsdResolverQueue resolverQueue;

	private string serviceType;

	public event EventHandler<ServiceRecord> ServiceFound;

	public event EventHandler<ServiceRecord> ServiceLost;

	public string ServiceType
	{
		get
		{
			return this.serviceType;
		}
		set
		{
			this.serviceType = value;
		}
	}

	public NsdDiscoverer(Context context, string serviceType)
	{
		this.logger = global::LanriLio.Util.Logger.GetInstance(ResourceStrings.Lookup(12030), ResourceStrings.Lookup(7670));
		this.resolverQueue = NsdResolverQueue.Instance();
		this.ServiceType = serviceType;
		this.nsdManager = (NsdManager)context.GetSystemService(ResourceStrings.Lookup(12013));
	}

	public void OnDiscoveryStarted(string serviceType)
	{
		this.startCompletion.TrySetResult(null);
	}

	public void OnStartDiscoveryFailed(string serviceType, global::Android.Net.Nsd.NsdFailure errorCode)
	{
		this.startCompletion.TrySetException(new global::System.Exception(ResourceStrings.Lookup(11778) + errorCode));
	}

	public void OnDiscoveryStopped(string serviceType)
	{
		this.stopCompletion.TrySetResult(null);
	}

	public void OnStopDiscoveryFailed(string serviceType, global::Android.Net.Nsd.NsdFailure errorCode)
	{
		this.stopCompletion.TrySetException(new global::System.Exception(ResourceStrings.Lookup(11824) + errorCode));
	}

	public void OnResolveFailed(NsdServiceInfo serviceInfo, global::Android.Net.Nsd.NsdFailure errorCode)
	{
		this.logger.Warning(ResourceStrings.Lookup(11809) + serviceInfo.ServiceName + ResourceStrings.Lookup(11862) + serviceInfo.ServiceType);
	}

	public void OnServiceFound(NsdServiceInfo serviceInfo)
	{
		// Resolution is not done here; the queue later calls OnServiceResolved or OnResolveFailed
		// on this listener.
		this.resolverQueue.Enqueue(this.nsdManager, serviceInfo, this);
	}

	public void OnServiceLost(NsdServiceInfo serviceInfo)
	{
		this.ServiceLost?.Invoke(this, ServiceRecordMapper.FromServiceInfo(serviceInfo));
	}

	public void OnServiceResolved(NsdServiceInfo serviceInfo)
	{
		this.ServiceFound?.Invoke(this, ServiceRecordMapper.FromServiceInfo(serviceInfo));
	}

	public async Task StartAsync()
	{
		using (await this.asyncLock.LockAsync())
		{
			if (this.isRunning)
			{
				throw new global::System.InvalidOperationException(ResourceStrings.Lookup(14821));
			}
			this.startCompletion = new TaskCompletionSource<object>();
			this.stopCompletion = new TaskCompletionSource<object>();
			// The hold is taken before discovery starts, and ResetDiscovery releases it after a
			// failed start and after every stop.
			WifiMulticastHolder.Instance.Acquire(this);
			this.nsdManager.DiscoverServices(this.ServiceType, NsdProtocol.DnsSd, this);
			try
			{
				await this.startCompletion.Task;
			}
			catch
			{
				// Cancels queued resolves and releases the hold, leaving isRunning false so that a
				// later StartAsync can retry.
				this.ResetDiscovery();
				throw;
			}
			this.isRunning = true;
		}
	}

	public async Task StopAsync()
	{
		using (await this.asyncLock.LockAsync())
		{
			if (!this.isRunning)
			{
				return;
			}
			this.nsdManager.StopServiceDiscovery(this);
			try
			{
				await this.stopCompletion.Task;
			}
			catch (Exception ex)
			{
				this.logger.Warning(ResourceStrings.Lookup(11860) + ex);
			}
			finally
			{
				// Runs even when the stop callback reported failure, so the discoverer always
				// counts as stopped afterwards.
				this.ResetDiscovery();
			}
		}
	}

	private void ResetDiscovery()
	{
		this.resolverQueue.CancelAll();
		WifiMulticastHolder.Instance.Release(this);
		this.isRunning = false;
	}
}

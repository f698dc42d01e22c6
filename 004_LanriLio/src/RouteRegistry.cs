using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;

/// <summary>
/// Keeps a list of routes and a table of named sessions, both guarded by _routesLock. Each route is
/// found by its TargetUri, which is matched against the "source" arguments. Each session in
/// _endpoints also sits in the Sessions list of the route whose TargetUri equals the session's
/// ProxyUri.
/// </summary>
internal class RouteRegistry
{
	private static readonly LanriLio.Util.Logger _logger =
	  LanriLio.Util.Logger.GetInstance(ResourceStrings.Lookup(8735), ResourceStrings.Lookup(7670));

	private readonly string _name;
	/// <summary>
	/// Only StartAsync and StopAsync read or change this flag. Adding or removing routes and
	/// endpoints works whether or not the registry is started.
	/// </summary>
	private bool _started;

	/// <summary>
	/// Guards the list of routes and the table of endpoints.
	/// </summary>
	private readonly AsyncLock _routesLock = new AsyncLock();
	private readonly List<ProxyInfo> _routes = new List<ProxyInfo>();
	/// <summary>
	/// Keyed by session Name, so an endpoint name can be used only once across all routes.
	/// </summary>
	private readonly Dictionary<string, RtspProxySession> _endpoints =
	  new Dictionary<string, RtspProxySession>();

	/// <summary>
	/// Guards the started state.
	/// </summary>
	private readonly AsyncLock _stateLock = new AsyncLock();

	public string Name
	{
		get { return _name; }
	}

	public RouteRegistry(string name)
	{
		_name = name;
	}

	public async Task StartAsync()
	{
		using (await _stateLock.LockAsync())
		{
			if (_started)
			{
				return;
			}
			_started = true;
			_logger.Info(ResourceStrings.Lookup(4445));
		}
	}

	/// <summary>
	/// Stops every session of every route and forgets all routes.
	/// </summary>
	public async Task StopAsync()
	{
		using (await _stateLock.LockAsync())
		{
			if (!_started)
			{
				return;
			}
			_started = false;
			// The locks are taken in this order: _stateLock, then _routesLock. Any other path that
			// needs both should take them in the same order.
			using (await _routesLock.LockAsync())
			{
				foreach (ProxyInfo route in _routes)
				{
					// The Core removal path is used here because _routesLock is already held, and
					// taking it again would wait forever.
					await StopRouteSessionsAsync(route);
				}
				_routes.Clear();
			}
			_logger.Info(ResourceStrings.Lookup(4460));
		}
	}

	private ProxyInfo FindBySourceUri(Uri destination)
	{
		// Uri's == operator compares values, not references. SourceUri holds whatever
		// AddRouteAsync received as its destination argument.
		return _routes.FirstOrDefault(route => route.SourceUri == destination);
	}

	private ProxyInfo FindByTargetUri(Uri source)
	{
		return _routes.FirstOrDefault(route => route.TargetUri == source);
	}

	private ProxyInfo FindByEndpoint(string name, out RtspProxySession session)
	{
		if (!_endpoints.TryGetValue(name, out session))
		{
			return null;
		}
		Uri proxyUri = session.ProxyUri;
		// ProxyUri was copied from route.TargetUri in AddEndpointAsync, which ties the session
		// back to its route.
		return _routes.FirstOrDefault(route => route.TargetUri == proxyUri);
	}

	private void EnsureEndpointNameIsFree(string name)
	{
		RtspProxySession existing;
		if (_endpoints.TryGetValue(name, out existing))
		{
			throw new LanriLioException(new AuthenticationError(
			  string.Concat(ResourceStrings.Lookup(8916), name, ResourceStrings.Lookup(12124)),
			  true));
		}
	}

	public async Task<ProxyInfo> GetRouteAsync(Uri source)
	{
		using (await _routesLock.LockAsync())
		{
			return GetRouteCore(source);
		}
	}

	private ProxyInfo GetRouteCore(Uri source)
	{
		ProxyInfo route = FindByTargetUri(source);
		if (route == null)
		{
			throw new LanriLioException(new AuthenticationError(
			  string.Format(ResourceStrings.Lookup(8956), source),
			  true));
		}
		return route;
	}

	public async Task AddRouteAsync(Uri source, Uri destination)
	{
		using (await _routesLock.LockAsync())
		{
			// Example: after adding (source A, destination B), adding (A, C) fails here, and
			// adding (C, B) fails at the next check.
			if (FindByTargetUri(source) != null)
			{
				throw new LanriLioException(new NetworkError(
				  string.Format(ResourceStrings.Lookup(8716), source),
				  true));
			}
			if (FindBySourceUri(destination) != null)
			{
				throw new LanriLioException(new NetworkError(
				  string.Format(ResourceStrings.Lookup(8795), destination),
				  true));
			}
			// The arguments are stored crosswise: destination becomes SourceUri and source becomes
			// TargetUri.
			_routes.Add(new ProxyInfo { SourceUri = destination, TargetUri = source });
		}
	}

	public async Task RemoveRouteAsync(Uri source)
	{
		using (await _routesLock.LockAsync())
		{
			await RemoveRouteCoreAsync(source);
		}
	}

	private async Task RemoveRouteCoreAsync(Uri source)
	{
		ProxyInfo route = FindByTargetUri(source);
		if (route == null)
		{
			return;
		}
		if (route.Sessions.Count > 0)
		{
			await StopEndpointsAsync(route.Sessions);
		}
		_routes.Remove(route);
	}

	/// <summary>
	/// Creates a named session on the route of the given source and starts it.
	/// If starting fails, the session is removed again.
	/// </summary>
	public async Task AddEndpointAsync(
	  string name,
	  Uri source,
	  Uri destination,
	  string connectOption,
	  string connectValue)
	{
		RtspProxySession session;
		// The lock covers only registration. Start runs after the lock is released, so the catch
		// block can call RemoveEndpointAsync, which takes _routesLock itself. During Start the
		// name is already taken in _endpoints.
		using (await _routesLock.LockAsync())
		{
			EnsureEndpointNameIsFree(name);
			ProxyInfo route = GetRouteCore(source);
			session = new RtspProxySession();
			session.Name = name;
			session.ProxyUri = route.TargetUri;
			session.RemoteUri = route.SourceUri;
			session.EndpointUri = destination;
			// A session that stops on its own is then dropped from both collections through
			// OnSessionStopped.
			session.Stopped += OnSessionStopped;
			route.Sessions.Add(session);
			_endpoints.Add(name, session);
		}

		try
		{
			await session.Start(connectOption, connectValue);
		}
		catch (Exception)
		{
			await RemoveEndpointAsync(name);
			throw;
		}
	}

	public async Task RemoveEndpointAsync(string name)
	{
		using (await _routesLock.LockAsync())
		{
			await RemoveEndpointCoreAsync(name);
		}
	}

	private void OnSessionStopped(object sender, EventArgs e)
	{
		RtspProxySession session = (RtspProxySession)sender;
		// The removal task is not awaited, so the handler returns at once while the removal waits
		// its turn on _routesLock.
		TaskExtensions2.ObserveExceptions(RemoveEndpointAsync(session.Name), true);
	}

	private async Task StopEndpointsAsync(List<RtspProxySession> sessions)
	{
		// This iterates over a copy because each removal deletes from the same list, and changing
		// the live list during foreach would throw.
		foreach (RtspProxySession session in sessions.ToList())
		{
			await RemoveSessionAsync(session);
		}
	}

	private async Task RemoveEndpointCoreAsync(string name)
	{
		RtspProxySession session;
		ProxyInfo route = FindByEndpoint(name, out session);
		if (route == null)
		{
			return;
		}
		// Unhook before stopping so that a Stopped event raised by Stop does not call
		// RemoveEndpointAsync. That call would wait on _routesLock, which this path already holds,
		// and AsyncLock is not reentrant.
		session.Stopped -= OnSessionStopped;
		// The session is stopped before it leaves the collections, so its name stays reserved
		// until Stop has finished.
		await StopSessionAsync(session);
		route.Sessions.Remove(session);
		_endpoints.Remove(name);
	}

	private static async Task StopSessionAsync(RtspProxySession session)
	{
		try
		{
			await session.Stop();
		}
		catch (Exception ex)
		{
			// A failed stop is only logged. The caller still removes the entries and goes on with
			// the remaining sessions.
			_logger.Warning(string.Format(ResourceStrings.Lookup(8807), session.Name, ex));
		}
	}

	private Task StopRouteSessionsAsync(ProxyInfo route)
	{
		if (route.Sessions.Count == 0)
		{
			return Task.CompletedTask;
		}
		return StopEndpointsAsync(route.Sessions);
	}

	private Task RemoveSessionAsync(RtspProxySession session)
	{
		// The session is looked up by name through _endpoints. The caller must already hold
		// _routesLock.
		return RemoveEndpointCoreAsync(session.Name);
	}
}

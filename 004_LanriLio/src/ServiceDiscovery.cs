#define TALRATIX_LOG_VERBOSE

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Util;
using Nito.AsyncEx;

/// <summary>
/// Device Discovery Service
/// </summary>
/// <seealso cref="IObservable{ServiceDiscovery.ServiceNotification}" />
internal class ServiceDiscovery : IObservable<ServiceDiscovery.ServiceNotification>
{
    /// <summary>
    /// Singelton instance
    /// <remarks>Thread-safe</remarks>
    /// </summary>
    private static ServiceDiscovery _sInstance;
    /// <summary>
    /// Returns the singelton instance of this service.
    /// </summary>
    /// <returns>Instance</returns>
    public static ServiceDiscovery GetInstance()
    {
        // Making this service thread-safe.
        lock (Lock)
        {
            // Checking for instance to be null.
            if(_sInstance == null)
            {
                // Creating new instance.
                _sInstance = new ServiceDiscovery();
            }
            // Returning instance.
            return _sInstance;
        }
    }

    /// <summary>
    /// Debug logger.
    /// </summary>
    private static readonly Logger Logger = Logger.GetInstance("LanriLioDiscoveryService", ResourceStrings.Lookup(7670));

    /// <summary>
    /// Highest supported device version (only the major part is compared).
    /// </summary>
    private static readonly Version SupportedVersion = Version.Parse("2.7.0");

    #region Fields

    /// <summary>
    /// Lock for threads.
    /// </summary>
    private static readonly object Lock = new object();

    /// <summary>
    /// Factory for service browsers.
    /// </summary>
    private readonly IServiceBrowserFactory _browserFactory;
    /// <summary>
    /// Observer for events
    /// </summary>
    private readonly List<IObserver<ServiceNotification>> _observers;
    /// <summary>
    /// Lock for observers.
    /// </summary>
    private readonly AsyncLock _asyncLock = new AsyncLock();
    /// <summary>
    /// List of discovered devices.
    /// </summary>
    private readonly Dictionary<string, DeviceAdvertisement> _devices = new Dictionary<string, DeviceAdvertisement>();

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceDiscovery"/> class.
    /// Private constructor as part of the singelton pattern.
    /// </summary>
    private ServiceDiscovery()
    {
        // Creating new service browser factory.
        _browserFactory = new ResolverFactory();
        // Creating new observer list.
        _observers = new List<IObserver<ServiceNotification>>();
    }

    /// <summary>
    /// Adds an observer to the collection of observers.
    /// </summary>
    /// <param name="observer">The observer.</param>
    /// <returns>Disposable</returns>
    public IDisposable Subscribe(IObserver<ServiceNotification> observer)
    {
        // Subscribe returns before the observer is registered; the replay of known devices and any
        // later events arrive asynchronously once the lock is taken.
        TaskExtensions2.ObserveExceptions(AddObserver(observer), true);

        // The unsubscriber is returned even when the observer was already registered; disposing
        // any of them removes that single registration.
        return new Unsubscriber(this, observer);
    }

    /// <summary>
    /// Adds an observer to the collection of observers.
    /// </summary>
    /// <param name="observer">The observer.</param>
    private async Task AddObserver(IObserver<ServiceNotification> observer)
    {
        // The replay of known devices happens inside the lock, so no found or lost event can slip
        // in between adding the observer and sending it the current list.
        using (await _asyncLock.LockAsync())
        {
            // Check if the observer is already in the list of observers.
            if (_observers.Contains(observer)) { return; }
            // Add observer to the list of observers.
            _observers.Add(observer);
            // Notify observer about previously discovered devices.
            foreach (KeyValuePair<string, DeviceAdvertisement> entry in _devices)
            {
                // Create event
                ServiceNotification @event = new ServiceNotification(entry.Key, ServiceNotification.ChangeKind.Added, entry.Value);
                // Notify observer with event.
                observer.OnNext(@event);
            }
        }
    }

    /// <summary>
    /// Removes an observer from the collection of observers.
    /// </summary>
    /// <param name="observer">The observer.</param>
    private async Task RemoveObserver(IObserver<ServiceNotification> observer)
    {
        // Clearing the devices when the last observer leaves means the next first subscriber only
        // sees devices announced again after it subscribed, not stale ones.
        using (await _asyncLock.LockAsync())
        {
            // Check if observer was successfuly removed.
            if (!_observers.Remove(observer)) { return; }
            // Check if observer list is empty.
            if(_observers.Count == 0)
            {
                // Remove previously discovered devices.
                _devices.Clear();
            }
        }
    }

    #region Mehtods

    /// <summary>
    /// Starts Discovery of services.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token to stop service.</param>
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // Create a browser for the service type.
        IServiceBrowser browser = _browserFactory.CreateBrowser(ResourceStrings.Lookup(12220));
        // Subscribe to service lost and found events from the browser.
        browser.ServiceFound += OnServiceFound;
        // Both handlers are attached before StartAsync so that no announcement raised at start-up
        // is missed.
        browser.ServiceLost += OnServiceLost;
        // Start browser.
        await browser.StartAsync();
        // Cancellation is the only normal way out of the wait; the browser is stopped afterwards
        // so it no longer raises events.
        try
        {
            // While not cancled the discovery service will not be stoped.
            await Task.Delay(Timeout.InfiniteTimeSpan, cancellationToken);
        }
        catch (TaskCanceledException) { /* Ignored */ }
        // Unsubscribe to events.
        browser.ServiceFound -= OnServiceFound;
        // Handlers are detached before StopAsync, so events raised while the browser stops are not
        // processed.
        browser.ServiceLost -= OnServiceLost;
        // Stop browser.
        await browser.StopAsync();
    }

    /// <summary>
    /// Notify observers with <see cref="ServiceNotification"/>
    /// </summary>
    /// <param name="event">The event.</param>
    private void NotifyObservers(ServiceNotification @event)
    {
        // Notify all observers.
        foreach (IObserver<ServiceNotification> observer in _observers)
        {
            // Called with the async lock held, so an observer that subscribes or unsubscribes from
            // inside OnNext waits on the lock and is applied only after this loop ends, never
            // changing the list mid-iteration.
            observer.OnNext(@event);
        }
    }

    /// <summary>
    /// Parse Service resolved data and notify observer.
    /// </summary>
    /// <param name="record">The found service.</param>
    private async Task HandleServiceFoundAsync(ServiceRecord record)
    {
        // Runs under the same lock as AddObserver, so a new subscriber either gets this device in
        // its replay or gets it from NotifyObservers, never both and never neither.
        using (await _asyncLock.LockAsync())
        {
            // Get service name.
            string name = record.Endpoint.ToString();
            // The endpoint is used as the dictionary key, so a repeated announcement from the same
            // endpoint replaces the stored device and sends another Added event.
            DeviceAdvertisement device;
            try
            {
                // Parse service data into device.
                device = DeviceAdvertisement.Endpoint(record);
            }
            catch(ArgumentException)
            {
                // A record that does not parse is dropped without removing an earlier entry for
                // the same endpoint.
                Logger.Debug($"Device is not a valid LanriLio device endpoint: {record}");
                // Stop
                return;
            }

            // Ignore devices with a newer major version.
            if (device.SpecVersion.Major > SupportedVersion.Major)
            {
                // Only the major part is compared, so with a supported version of 2.7.0 a device
                // reporting 2.9.3 or 1.0 is accepted and one reporting 3.0 is rejected.
                Logger.Debug($"Ignoring device with wrong version {device.SpecVersion}.");
                // Could be a previously discovered device with new version.
                if (_devices.ContainsKey(name))
                {
                    // Remove/Lost device.
                    // If the device version is now obsolete the user should be nofitied.
                    LostDevice(name);
                }
                // Stop.
                return;
            }
            // Add new device to the list of discovered devices.
            _devices[name] = device;
            // Create new event
            ServiceNotification @event = new ServiceNotification(name, ServiceNotification.ChangeKind.Added, device);
            // Notify observer about new discovered device.
            NotifyObservers(@event);
        }
    }

    /// <summary>
    /// Removes lost device from the collection of discovered devices and notify observers.
    /// </summary>
    /// <param name="record">The lost service.</param>
    private async Task HandleServiceLostAsync(ServiceRecord record)
    {
        // A lost event for an endpoint that was never stored, or was rejected for its version,
        // sends no Removed notification.
        using (await _asyncLock.LockAsync())
        {
            // Remove service and notify observers (removing only sucessfull when name of service is in list of discovered devices).
            LostDevice(record.Endpoint.ToString());
        }
    }

    /// <summary>
    /// Removes lost device from the collection of discovered devices and notify observers.
    /// </summary>
    /// <param name="name">Service name.</param>
    private void LostDevice(string name)
    {
        // Remove device from list of discovered devices (removing only sucessfull when the service is found).
        if (!_devices.Remove(name)) { return; }
        // Create event
        ServiceNotification @event = new ServiceNotification(name, ServiceNotification.ChangeKind.Removed);
        // Notfiy observers
        NotifyObservers(@event);
    }

    /// <summary>
    /// Handles the ServiceFound event of the service browser.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The found service.</param>
    private async void OnServiceFound(object sender, ServiceRecord e)
    {
        // Exceptions from the handler, including those thrown by observers in OnNext, are caught
        // and logged here because an async void method would otherwise let them escape to the
        // event source.
        try
        {
            await HandleServiceFoundAsync(e);
        }
        catch (Exception ex)
        {
            Logger.Error(ResourceStrings.Lookup(12287) + ex);
        }
    }

    /// <summary>
    /// Handles the ServiceLost event of the service browser.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The lost service.</param>
    private async void OnServiceLost(object sender, ServiceRecord e)
    {
        // Same as OnServiceFound: an exception here would otherwise be rethrown outside any caller
        // able to handle it.
        try
        {
            await HandleServiceLostAsync(e);
        }
        catch (Exception ex)
        {
            Logger.Error(ResourceStrings.Lookup(12039) + ex);
        }
    }
    #endregion

    /// <summary>
    /// Event for new discovered device or lost device.
    /// </summary>
    internal class ServiceNotification
    {
        /// <summary>
        /// Service name of device.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// Discovered device.
        /// </summary>
        private readonly DeviceAdvertisement _device;

        /// <summary>
        /// Kind of the event.
        /// </summary>
        private readonly ChangeKind _kind;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceNotification" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="kind">Kind of event.</param>
        /// <param name="device">The device.</param>
        public ServiceNotification(string name, ChangeKind kind, DeviceAdvertisement device = null)
        {
            // Device is left null for Removed events; only Added events carry a device.
            _name = name;
            _kind = kind;
            _device = device;
        }

        /// <summary>
        /// Gets the discovery service name.
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Gets the discovered device.
        /// </summary>
        public DeviceAdvertisement Device => _device;

        /// <summary>
        /// Gets the kind of the event.
        /// </summary>
        public ChangeKind Kind => _kind;

        /// <summary>
        /// Kinds of the event.
        /// </summary>
        public enum ChangeKind
        {
            /// <summary>Device found</summary>
            Added = 0,
            /// <summary>Device lost</summary>
            Removed = 1
        }
    }

    /// <summary>
    /// Observer disposable to remove observer.
    /// </summary>
    /// <seealso cref="IDisposable" />
    private class Unsubscriber : IDisposable
    {
        /// <summary>
        /// Discovery Service.
        /// </summary>
        private ServiceDiscovery _service;

        /// <summary>
        /// Observer.
        /// </summary>
        private IObserver<ServiceNotification> _observer;

        /// <summary>
        /// Initializes a new instance of the <see cref="Unsubscriber"/> class.
        /// </summary>
        /// <param name="service">The discovery service.</param>
        /// <param name="observer">The observer.</param>
        public Unsubscriber(ServiceDiscovery service, IObserver<ServiceNotification> observer)
        {
            _service = service;
            _observer = observer;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Removal is also asynchronous, so the observer may still receive an event that was
            // already being delivered when Dispose was called.
            TaskExtensions2.ObserveExceptions(_service.RemoveObserver(_observer), true);
        }
    }
}

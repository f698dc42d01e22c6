using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LanriLio;
using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Bridge.Protocols;
using LanriLio.Util;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;

/// <summary>
/// Base class for protocol implementations. It handles configuration, periodic and emergency scan scheduling,
/// pairing / unpairing sessions and forwards devices and messages to the device registry.
/// </summary>
internal abstract class ProtocolBase {

  private Logger m_log = Logger.GetInstance(ResourceStrings.Lookup(23630), ResourceStrings.Lookup(7670));

  private IDeviceRegistryClient m_deviceKey;

  private readonly AsyncLock m_configLock = new AsyncLock();
  private readonly AsyncLock m_sessionLock = new AsyncLock();
  private readonly AsyncLock m_scanLock = new AsyncLock();
  private readonly AsyncLock m_emergencyLock = new AsyncLock();
  private readonly AsyncLock m_configAccessLock = new AsyncLock();

  private Config m_config;

  private PairingState m_pairingState;

  private SettingsMap m_settings;

  private bool m_scanEnabled, m_scanStarted, m_periodicScanRunning;

  private CancellationTokenSource m_periodicScanCts;
  private AsyncManualResetEvent m_periodicScanDone = new AsyncManualResetEvent(true);

  private CancellationTokenSource m_profileScanCts;
  private AsyncManualResetEvent m_profileScanDone = new AsyncManualResetEvent(true);

  private CancellationTokenSource m_pairingCts;
  private AsyncManualResetEvent m_pairingDone = new AsyncManualResetEvent(true);

  private CancellationTokenSource m_emergencyScanCts;
  private AsyncManualResetEvent m_emergencyScanDone = new AsyncManualResetEvent(true);

  private MessageQueueService m_commandQueue;

  public readonly ProtocolHost Bridge;

  private bool m_isDiscovering, m_isConfigured, m_isStarted;

  private ProtocolError m_stopError;

  /// <summary>
  /// Unique identifier for the protocol impl.
  /// </summary>
  public abstract string ProtocolId { get; }

  /// <summary>
  /// Protocol version as a string
  /// </summary>
  public abstract string Version { get; }

  /// <summary>
  /// Returns <c>true</c> when scans are paced by the power profile of the configuration, <c>false</c> when scans
  /// run continuously.
  /// </summary>
  public abstract bool ShouldPeriodicallyScan { get; }

  /// <summary>
  /// Returns <c>true</c> if the protocol supports device pairing in <see cref="RunPairingAsync"/>.
  /// </summary>
  public abstract bool SupportsPairing { get; }

  /// <summary>
  /// Returns <c>true</c> if the protocol supports device unpairing in <see cref="RunUnpairingAsync"/>.
  /// </summary>
  public abstract bool SupportsUnpairing { get; }

  /// <summary>
  /// Invoked with the configuration command while the configuration lock is held.
  /// </summary>
  protected abstract Task<ConfigureProtocolResponse> ConfigureAsyncLocked(ConfigureProtocolCommand cmd);

  /// <summary>
  /// Invoked when the protocol is unconfigured.
  /// </summary>
  protected abstract Task UnconfigureAsyncLocked();

  /// <summary>
  /// Creates the concrete action for an action request.
  /// </summary>
  public abstract TargetedActionCommand CreateProtocolAction(InvokeProtocolActionCommand req, ActionCommandData act);

  /// <summary>
  /// Executes a concrete action against the protocol hardware.
  /// </summary>
  public abstract Task<InvokeProtocolActionResponse> ExecuteActionAsync(TargetedActionCommand action);

  /// <summary>
  /// Client of the device registry that devices and messages are passed to.
  /// </summary>
  public IDeviceRegistryClient DeviceKey {
    get => m_deviceKey;
    set => m_deviceKey = value;
  }

  /// <summary>
  /// Returns the current, complete protocol configuration information.
  /// </summary>
  public Config Config {
    get => m_config;
    protected set => m_config = value;
  }

  /// <summary>Status of the protocol's controllers; filled in by GetControllerInfo.</summary>
  public virtual Dictionary<string, ProtocolControllerInfo> ControllerStatus => null;

  public virtual bool SupportsNotify => false;

  public virtual bool SupportsValueQuery => false;

  /// <summary>The services the protocol produces: its settings.</summary>
  public SettingsMap ProducedServices => Settings;

  /// <summary>The error the protocol last stopped with.</summary>
  public LanriLioError Error => StopError;

  public SettingsMap Settings {
    get => m_settings;
    private set => m_settings = value;
  }

  /// <summary>
  /// Returns <c>true</c> while a pairing session is running.
  /// </summary>
  public bool IsPairing => m_pairingState == PairingState.Pairing;

  /// <summary>
  /// Returns <c>true</c> while an unpairing session is running.
  /// </summary>
  public bool IsUnpairing => m_pairingState == PairingState.Unpairing;

  /// <summary>
  /// Constructs a new (unconfigured) protocol.
  /// </summary>
  /// <param name="host">Host in control of the protocol's lifecycle</param>
  protected ProtocolBase(ProtocolHost host) {
    Bridge = host;
    Settings = new SettingsMap();
    m_commandQueue = new MessageQueueService(new MessageHandler2(ProcessMessageAsync), 50, ProtocolId);
  }

  /// <summary>
  /// Stores the new configuration and restarts the scans that depend on it.
  /// </summary>
  /// <param name="config">New configuration</param>
  public virtual async Task ApplyConfig(Config config) {
    using (await m_configAccessLock.LockAsync()) {
      Config = config;
    }
    using (await m_sessionLock.LockAsync()) {
      if (ShouldPeriodicallyScan) {
        await TryStartProfileScanAsync();
      }
      await StartEmergencyScanAsync();
    }
  }

  /// <summary>
  /// Returns <c>true</c> while a discovery session is active.
  /// </summary>
  public bool IsDiscovering {
    get => m_isDiscovering;
    private set => m_isDiscovering = value;
  }

  private async Task<bool> RestartScanningAsync(bool force, bool clearFailed = false) {
    if (clearFailed) {
      await ClearFailedScannedDevices();
    }
    if (!force && m_periodicScanRunning) {
      return false;
    }
    if (ShouldPeriodicallyScan) {
      return await TryStartProfileScanAsync();
    }
    return await TryStartScanningAsync();
  }

  public async Task<bool> SetDiscoveryStateAsync(bool force, bool clearFailed) {
    using (await m_sessionLock.LockAsync()) {
      return await RestartScanningAsync(force, clearFailed);
    }
  }

  /// <summary>
  /// Begins a discovery session and restarts scanning.
  /// </summary>
  public async Task<bool> StartDiscoveryAsync() {
    using (await m_sessionLock.LockAsync()) {
      IsDiscovering = true;
      await BeginDiscoverySessionLockedAsync();
      return await RestartScanningAsync(true, true);
    }
  }

  /// <summary>
  /// Ends the discovery session.
  /// </summary>
  public async Task StopDiscoveryAsync(bool wait) {
    using (await m_sessionLock.LockAsync()) {
      IsDiscovering = false;
      if (!ShouldPeriodicallyScan) {
        await StopPeriodicScanAsync(wait);
      }
      await EndDiscoverySessionLockedAsync();
    }
  }

  protected IDictionary<string, SortedJsonObject> GetProtocolDevices() {
    return DeviceKey.GetDeviceMap(ProtocolId);
  }

  private async Task<bool> TryStartScanningAsync() {
    if (!IsStarted) {
      return false;
    }
    await StopPeriodicScanAsync(false);
    // The scan lock is held for the whole scan and released only in the continuation, so pairing
    // and profile scans wait until this scan has finished.
    IDisposable scanLock = await m_scanLock.LockAsync();
    // This early return keeps the scan lock acquired, so later waits on it depend on whoever holds
    // it releasing it.
    if (m_pairingState != PairingState.None) {
      return false;
    }
    m_periodicScanRunning = true;
    m_periodicScanDone.Reset();
    m_periodicScanCts = new CancellationTokenSource();
    // Exceptions other than cancellation escape the loop body and are passed to ObserveExceptions;
    // cancellation is swallowed so the continuation still runs normally.
    TaskExtensions2.ObserveExceptions(Task.Run(async () => {
      try {
        await RunScanAsync(PowerState.PowerStateKind.Active, m_periodicScanCts.Token, () => false);
      } catch (OperationCanceledException) {
      }
    }, m_periodicScanCts.Token).ContinueWith(task => {
      // The field is copied and nulled before disposal so a concurrent Stop call sees null and
      // skips Cancel instead of touching a disposed source.
      var cts = m_periodicScanCts;
      m_periodicScanCts = null;
      cts.Dispose();
      m_periodicScanRunning = false;
      m_periodicScanDone.Set();
      scanLock.Dispose();
    }), true);
    return true;
  }

  private async Task<bool> TryStartProfileScanAsync() {
    if (!IsStarted) {
      return false;
    }
    await StopProfileScanAsync(false);
    // Stopping the previous profile scan without waiting, then taking the scan lock, makes the new
    // scan start only after the old one has released the lock.
    IDisposable scanLock = await m_scanLock.LockAsync();
    // Scanning disabled or an active pairing session means no profile scan; the lock is released
    // here because no continuation will run to release it.
    if (!m_scanEnabled || m_pairingState != PairingState.None) {
      scanLock.Dispose();
      return false;
    }
    m_profileScanDone.Reset();
    m_profileScanCts = new CancellationTokenSource();
    TaskExtensions2.ObserveExceptions(Task.Run(async () => {
      PowerState.PowerStateKind kind;
      TimeSpan interval, duration;
      // Profile values are read under the config access lock so ApplyConfig cannot swap the
      // configuration halfway through reading them.
      using (await m_configAccessLock.LockAsync()) {
        kind = Config.Profile.Kind;
        interval = Config.Profile.SecondaryInterval;
        duration = Config.Profile.TertiaryInterval;
      }
      await RunPeriodicScanAsync(kind, interval, duration, m_profileScanCts.Token);
    }, m_profileScanCts.Token).ContinueWith(task => {
      var cts = m_profileScanCts;
      m_profileScanCts = null;
      cts.Dispose();
      m_profileScanDone.Set();
      scanLock.Dispose();
    }), true);
    return true;
  }

  /// <summary>
  /// Runs a scan of at most <paramref name="duration"/> once per <paramref name="interval"/> until the token is
  /// cancelled.
  /// </summary>
  private async Task RunPeriodicScanAsync(PowerState.PowerStateKind power, TimeSpan interval, TimeSpan duration,
    CancellationToken token) {
    while (!token.IsCancellationRequested) {
      // Each cycle lasts one interval: the interval source fires after the interval, and the
      // linked source also ends early when the outer token is cancelled.
      using (var intervalCts = new CancellationTokenSource(interval)) {
        using (var cycleCts = CancellationTokenSource.CreateLinkedTokenSource(intervalCts.Token, token)) {
          // While a scan is in progress RestartScanningAsync without force returns false instead
          // of restarting it.
          m_periodicScanRunning = true;
          try {
            try {
              // The scan is bounded by both the duration and the cycle, so with interval 60s and
              // duration 10s the scan stops after 10s and the loop idles the remaining 50s; if
              // duration exceeds interval the scan is cut at the interval.
              using (var durationCts = new CancellationTokenSource(duration)) {
                using (var scanCts = CancellationTokenSource.CreateLinkedTokenSource(durationCts.Token, cycleCts.Token)) {
                  // The callback tells the scan whether the whole periodic loop was cancelled, as
                  // opposed to only this cycle's duration expiring.
                  await RunScanAsync(power, scanCts.Token, () => token.IsCancellationRequested);
                }
              }
            } catch (OperationCanceledException) {
            } catch (Exception err) {
              m_log.Error(string.Format(ResourceStrings.Lookup(24196), ProtocolId, err));
            }
          } finally {
            m_periodicScanRunning = false;
          }
          // Waits for the rest of the interval (or outer cancellation) before the next cycle; the
          // cancellation exception is the normal wake-up signal.
          using (var cycleWait = new CancellationTokenTaskSource<object>(cycleCts.Token)) {
            try {
              await cycleWait.Task;
            } catch (TaskCanceledException) {
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Starts a pairing session with the given parameters.
  /// </summary>
  public async Task PairAsync(JObject parameters) {
    using (await m_sessionLock.LockAsync()) {
      if (!IsStarted) {
        throw new InvalidOperationException(ResourceStrings.Lookup(24278));
      }
      if (IsPairing) {
        throw new InvalidOperationException(ResourceStrings.Lookup(24267));
      }
      await RunPairingWorkflowAsync(PairingState.Pairing, parameters);
    }
  }

  /// <summary>
  /// Starts an unpairing session with the given parameters.
  /// </summary>
  public async Task UnpairAsync(JObject parameters) {
    using (await m_sessionLock.LockAsync()) {
      if (!IsStarted) {
        throw new InvalidOperationException(ResourceStrings.Lookup(24278));
      }
      if (IsUnpairing) {
        throw new InvalidOperationException(ResourceStrings.Lookup(24298));
      }
      await RunPairingWorkflowAsync(PairingState.Unpairing, parameters);
    }
  }

  /// <summary>
  /// Cancels a running pairing / unpairing session.
  /// </summary>
  public async Task StopScanningAsync(bool wait) {
    // Only cancels; without wait the caller may continue while the pairing task is still
    // completing.
    m_pairingCts?.Cancel();
    if (wait) {
      await m_pairingDone.WaitAsync();
    }
  }

  private async Task RunPairingWorkflowAsync(PairingState state, JObject parameters) {
    // Pairing is silently skipped when scanning has not been started, so callers get no error in
    // that case.
    if (!m_scanStarted) {
      return;
    }
    // All scan activity is cancelled before taking the scan lock; the lock acquisition then waits
    // until running scans have released it.
    await StopScanningAsync(true);
    await StopProfileScanAsync(false);
    await StopPeriodicScanAsync(false);
    // The scan lock stays held for the whole pairing session and is released only by
    // completePairing, which keeps scans from starting meanwhile.
    IDisposable scanLock = await m_scanLock.LockAsync();
    m_pairingState = state;
    m_pairingDone.Reset();
    m_pairingCts = new CancellationTokenSource();
    // completePairing must run exactly once per session, either on synchronous failure below or
    // after the background task ends, or the scan lock is never released.
    Action completePairing = () => {
      var cts = m_pairingCts;
      m_pairingCts = null;
      cts.Dispose();
      m_pairingState = PairingState.None;
      m_pairingDone.Set();
      scanLock.Dispose();
    };
    Task pairingTask;
    try {
      if (state == PairingState.Pairing) {
        pairingTask = RunPairingAsync(parameters, m_pairingCts.Token);
      } else if (state == PairingState.Unpairing) {
        pairingTask = RunUnpairingAsync(parameters, m_pairingCts.Token);
      } else {
        throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(24075), false));
      }
      // A task that already faulted is awaited here so the error reaches the caller and the
      // session is torn down, instead of being lost in the background.
      if (pairingTask.IsFaulted) {
        await pairingTask;
      }
    } catch {
      completePairing();
      throw;
    }
    TaskExtensions2.ObserveExceptions(Task.Run(async () => {
      try {
        try {
          await pairingTask;
        } catch (OperationCanceledException) {
        }
      } finally {
        // Cleanup runs in finally so a pairing failure other than cancellation still releases the
        // scan lock before the exception propagates to ObserveExceptions.
        completePairing();
      }
      // The profile scan is resumed only after a session that ended normally or by cancellation; a
      // failed session skips this restart.
      if (ShouldPeriodicallyScan) {
        // The session lock is taken here, after the caller's session lock has long been released,
        // because this runs in the background.
        using (await m_sessionLock.LockAsync()) {
          await TryStartProfileScanAsync();
        }
      }
    }), true);
  }

  /// <summary>
  /// Stops all scanning, pairing and emergency scan activity.
  /// </summary>
  public async Task StopAllAsync(bool wait) {
    using (await m_sessionLock.LockAsync()) {
      // Flags are cleared before stopping so any restart attempted during shutdown sees scanning
      // disabled.
      m_scanEnabled = false;
      m_scanStarted = false;
      await StopScanningAsync(wait);
      await StopProfileScanAsync(wait);
      await StopPeriodicScanAsync(wait);
      await StopEmergencyScanAsync(wait);
    }
  }

  /// <summary>
  /// Enables scanning and starts the scan and emergency scan loops.
  /// </summary>
  public async Task StartScanAsync() {
    using (await m_sessionLock.LockAsync()) {
      m_scanEnabled = true;
      m_scanStarted = true;
      if (ShouldPeriodicallyScan) {
        await TryStartProfileScanAsync();
      } else {
        await TryStartScanningAsync();
      }
      await StartEmergencyScanAsync();
    }
  }

  private async Task StopProfileScanAsync(bool wait) {
    m_profileScanCts?.Cancel();
    if (wait) {
      await m_profileScanDone.WaitAsync();
    }
  }

  private async Task StopPeriodicScanAsync(bool wait) {
    m_periodicScanCts?.Cancel();
    if (wait) {
      await m_periodicScanDone.WaitAsync();
    }
  }

  private async Task RunEmergencyScanLoopAsync(PowerState.PollingMode mode, TimeSpan interval, TimeSpan duration,
    CancellationToken token) {
    while (!token.IsCancellationRequested) {
      // In continuous mode or with hardware support the emergency scan runs back to back, bounded
      // only by its own duration.
      if (mode == PowerState.PollingMode.Continuous || IsHardwareEmergencyScanSupported) {
        await RunEmergencyScan(mode, duration, token);
      } else {
        // Otherwise each cycle lasts one interval: one scan, then waiting out the remainder of the
        // interval.
        var intervalCts = new CancellationTokenSource(interval);
        var cycleCts = CancellationTokenSource.CreateLinkedTokenSource(intervalCts.Token, token);
        await RunEmergencyScan(mode, duration, cycleCts.Token);
        using (var cycleWait = new CancellationTokenTaskSource<object>(cycleCts.Token)) {
          try {
            await cycleWait.Task;
          } catch (TaskCanceledException) {
          }
        }
        cycleCts.Dispose();
        intervalCts.Dispose();
      }
    }
  }

  private async Task StopEmergencyScanAsync(bool wait) {
    m_emergencyScanCts?.Cancel();
    if (wait) {
      await m_emergencyScanDone.WaitAsync();
    }
  }

  /// <summary>
  /// Starts the emergency scan loop if the protocol is started and emergency alert reporting is configured.
  /// </summary>
  public async Task<bool> StartEmergencyScanAsync() {
    // Returns false without starting when the protocol is not started or emergency reporting is
    // off; Config must already be set or this throws.
    if (!IsStarted || !Config.EmergencyAlertReporting) {
      return false;
    }
    await StopEmergencyScanAsync(false);
    // The emergency lock is held until the previous loop's continuation releases it, so two
    // emergency loops never overlap.
    IDisposable emergencyLock = await m_emergencyLock.LockAsync();
    m_emergencyScanDone.Reset();
    m_emergencyScanCts = new CancellationTokenSource();
    TaskExtensions2.ObserveExceptions(Task.Run(async () => {
      PowerState.PollingMode mode;
      TimeSpan interval, duration;
      // Emergency timing is snapshotted once per loop start; a new configuration takes effect only
      // when ApplyConfig restarts the loop.
      using (await m_configAccessLock.LockAsync()) {
        mode = Config.Profile.PollMode;
        interval = Config.Profile.MinimumInterval;
        duration = Config.Profile.MaximumInterval;
      }
      await RunEmergencyScanLoopAsync(mode, interval, duration, m_emergencyScanCts.Token);
    }, m_emergencyScanCts.Token).ContinueWith(task => {
      var cts = m_emergencyScanCts;
      m_emergencyScanCts = null;
      cts.Dispose();
      m_emergencyScanDone.Set();
      emergencyLock.Dispose();
    }), true);
    return true;
  }

  /// <summary>
  /// Configures the protocol, unconfiguring it first if it was already configured.
  /// </summary>
  /// <param name="cmd">Configuration command</param>
  public async Task<ConfigureProtocolResponse> ConfigureAsync(ConfigureProtocolCommand cmd) {
    using (await m_configLock.LockAsync()) {
      // Reconfiguring first fully unconfigures, which stops all scans and the command queue,
      // before the queue is restarted below.
      if (IsConfigured) {
        await UnconfigureInternalAsync();
      }
      m_log.Info(string.Concat(ResourceStrings.Lookup(24124), ProtocolId));
      await m_commandQueue.StartAsync();
      ConfigureProtocolResponse response = await ConfigureAsyncLocked(cmd);
      // A response without state is filled in with the current protocol state; a null response is
      // returned as is.
      if (response != null && response.info == null) {
        response.info = new ProtocolState(this);
      }
      IsConfigured = true;
      m_log.Info(string.Concat(ResourceStrings.Lookup(24105), ProtocolId));
      return response;
    }
  }

  /// <summary>
  /// Unconfigures the protocol and requests a hard reset of the host if this does not finish in time.
  /// </summary>
  private async Task UnconfigureInternalAsync() {
    if (!IsConfigured) {
      return;
    }
    m_log.Info(string.Concat(ResourceStrings.Lookup(24149), ProtocolId));
    // Unconfiguring runs on the thread pool so a hung implementation cannot block the timeout
    // check below.
    Task unconfigure = Task.Run(UnconfigureCoreAsync);
    // If unconfiguring does not finish within ShortRetryDelay the host is hard-reset; the
    // unconfigure task is left running.
    if (await Task.WhenAny(unconfigure, Task.Delay(AppConstants.ShortRetryDelay)) == unconfigure) {
      m_log.Info(string.Concat(ResourceStrings.Lookup(24132), ProtocolId));
    } else {
      m_log.Error(string.Concat(ResourceStrings.Lookup(24182), ProtocolId, ResourceStrings.Lookup(24167)));
      await Bridge.Supervisor.ShutdownAsync(ShutdownType.HardReset);
    }
    // The protocol is marked unconfigured even after a timeout, so the next ConfigureAsync does
    // not try to unconfigure again.
    IsConfigured = false;
  }

  public async Task<UnconfigureProtocolResponse> UnconfigureAsync(UnconfigureProtocolCommand cmd) {
    UnconfigureProtocolResponse response = null;
    // A null command still unconfigures but returns a null response.
    if (cmd != null) {
      response = new UnconfigureProtocolResponse(cmd);
    }
    using (await m_configLock.LockAsync()) {
      await UnconfigureInternalAsync();
    }
    return response;
  }

  /// <summary>
  /// Invoked after the protocol has been unconfigured. By default stops the command queue.
  /// </summary>
  protected virtual async Task HandleUnconfigureAsync() {
    await m_commandQueue.StopAsync();
  }

  /// <summary>
  /// Initiates any protocol actions that are required to start the discovery / scanning process.
  /// </summary>
  protected virtual Task BeginDiscoverySessionLockedAsync() {
    return Task.FromResult(0);
  }

  /// <summary>
  /// Stops any active discovery / scanning processes.
  /// </summary>
  protected virtual Task EndDiscoverySessionLockedAsync() {
    return Task.FromResult(0);
  }

  /// <summary>
  /// Performs one scan. Implementations should stop as soon as the token is cancelled.
  /// </summary>
  protected virtual Task RunScanAsync(PowerState.PowerStateKind power,
    CancellationToken token, Func<bool> periodicScansWereCancelled) {
    return Task.FromResult(0);
  }

  /// <summary>
  /// This method is called to perform a device pairing process.
  /// </summary>
  protected virtual Task RunPairingAsync(JObject parameters, CancellationToken token) {
    throw new NotImplementedException(ResourceStrings.Lookup(23671));
  }

  /// <summary>
  /// This method is called to perform a device unpairing process.
  /// </summary>
  protected virtual Task RunUnpairingAsync(JObject parameters, CancellationToken token) {
    throw new NotImplementedException(ResourceStrings.Lookup(23946));
  }

  /// <summary>
  /// If any devices are currently in the failed set they should be cleared when this method is invoked.
  /// </summary>
  protected virtual Task ClearFailedScannedDevices() {
    return Task.FromResult(0);
  }

  /// <summary>
  /// Performs one emergency scan for the given duration.
  /// </summary>
  protected virtual Task RunEmergencyScan(PowerState.PollingMode mode, TimeSpan duration, CancellationToken token) {
    return Task.FromResult(0);
  }

  /// <summary>
  /// Returns <c>true</c> if the protocol supports hardware emergency scans, in which case emergency scans run
  /// continuously.
  /// </summary>
  protected virtual bool IsHardwareEmergencyScanSupported => false;

  protected async Task UpdateDeviceAsync(DeviceBase device, bool forceInsert = false) {
    // LastSeen is set before saving so the registry stores the time of this sighting.
    device.LastSeen = DateTimeOffset.Now;
    await DeviceKey.SaveDeviceAsync(device, ShouldPeriodicallyScan, forceInsert);
  }

  protected async Task ForgetDeviceAsync(DeviceBase device) {
    await DeviceKey.RemoveDeviceAsync(device);
  }

  protected async Task UpdateDevicePairingAsync(DeviceBase device, bool enabled = false) {
    await DeviceKey.EnableDeviceAsync(device, enabled);
  }

  public virtual Task RemoveDevice(DeviceBase device) {
    throw new NotImplementedException(ResourceStrings.Lookup(24031));
  }

  public virtual Task<DeviceBase> AddDevice(string deviceId, SortedJsonObject hwId) {
    throw new NotImplementedException(ResourceStrings.Lookup(23819));
  }

  public virtual Task UnpairDeviceAsync(SortedJsonObject hwId) {
    throw new NotImplementedException(ResourceStrings.Lookup(23920));
  }

  /// <summary>
  /// Returns <c>true</c> once the protocol has been configured.
  /// </summary>
  public bool IsConfigured {
    get => m_isConfigured;
    private set => m_isConfigured = value;
  }

  /// <summary>
  /// Returns <c>true</c> while the protocol is started.
  /// </summary>
  public bool IsStarted {
    get => m_isStarted;
    private set => m_isStarted = value;
  }

  /// <summary>
  /// The error the protocol was last stopped with, if any.
  /// </summary>
  public ProtocolError StopError {
    get => m_stopError;
    private set => m_stopError = value;
  }

  public async Task ProcessMessageAsync(Message message) {
    await DeviceKey.PostMessageAsync(message);
  }

  public async Task SubmitCommandAsync(Request2 request) {
    await DeviceKey.GetRecordAsync(request);
  }

  public InvokeProtocolActionResponse ExecuteAction(TargetedActionCommand action) {
    return DeviceKey.ResolveDevice(action);
  }

  /// <summary>
  /// Starts the protocol, begins scanning and announces that the protocol is enabled.
  /// </summary>
  public async Task StartAsync(ProtocolState state = null) {
    // Starting twice is a no-op; a supplied state marks the start as a restart.
    if (IsStarted) {
      return;
    }
    IsStarted = true;
    if (state == null) {
      state = new ProtocolState(this);
    } else {
      state.Restarted = true;
    }
    StopError = null;
    await StartScanAsync();
    await ProcessMessageAsync(new ProtocolEnabledEvent(ResourceStrings.Lookup(4686), ProtocolId, state));
    m_log.Info(string.Concat(ResourceStrings.Lookup(23385), ProtocolId));
  }

  /// <summary>
  /// Stops the protocol, removes its devices and announces that the protocol is disabled.
  /// </summary>
  public async Task StopAsync(ProtocolError error = null) {
    // Stopping an already stopped protocol is a no-op, so StopError keeps its previous value.
    if (!IsStarted) {
      return;
    }
    // IsStarted is cleared first so scan and pairing starts triggered during shutdown return
    // false.
    IsStarted = false;
    m_log.Info(string.Concat(ResourceStrings.Lookup(23409), ProtocolId));
    StopError = error;
    // All scans and sessions are awaited to completion before the protocol's devices are removed
    // from the registry.
    await StopAllAsync(true);
    await DeviceKey.RemoveByIdAsync(ProtocolId);
    await ProcessMessageAsync(new ProtocolDisabledEvent(ResourceStrings.Lookup(4686), ProtocolId, error));
  }

  /// <summary>
  /// Returns all of the controllers for the protocol.
  /// </summary>
  public virtual Task<Dictionary<string, ProtocolControllerInfo>> GetControllerInfo() {
    return Task.FromResult(new Dictionary<string, ProtocolControllerInfo>());
  }

  /// <summary>
  /// Returns all of the devices of a controller.
  /// </summary>
  public virtual Task<IEnumerable<ProtocolControllerDevice>> GetControllerDevices(string controllerId) {
    return Task.FromResult<IEnumerable<ProtocolControllerDevice>>(new ProtocolControllerDevice[0]);
  }

  /// <summary>
  /// Runs an action request and returns its response, or a response carrying the error if it failed.
  /// </summary>
  public async Task<Response2> ExecuteCommandAsync(Request2 command) {
    var request = (InvokeProtocolActionCommand)command;
    InvokeProtocolActionResponse response;
    try {
      // Any failure building or running the batch, including a wrong request type, is returned as
      // an error response instead of thrown.
      response = (InvokeProtocolActionResponse)await ActionBatchRunner.ExecuteActionCommandSetAsync(
        ActionBatchRunner.CreateProtocolActionCommandSet(this, request), request);
    } catch (Exception err) {
      response = new InvokeProtocolActionResponse(request);
      response.Error = new ConfigurationError(string.Format(ResourceStrings.Lookup(24461), ProtocolId, err), false);
    }
    return response;
  }

  public async Task EnqueueCommandAsync(Request2 request) {
    await m_commandQueue.EnqueueAsync(request);
  }

  private async Task UnconfigureCoreAsync() {
    // Order matters: activity stops before the implementation unconfigures, and the command queue
    // is stopped last.
    await StopAllAsync(true);
    await UnconfigureAsyncLocked();
    await HandleUnconfigureAsync();
  }

  private enum PairingState {
    None = 0,
    Pairing = 1,
    Unpairing = 2,
  }
}

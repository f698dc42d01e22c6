using Android.Hardware;
using Android.OS;
using System;
using System.Threading.Tasks;
using System.Threading;

internal class SensorsProtocol : PanelProtocol
{
    private readonly SensorManager m_sensorManager;

    private GeoLocationSensor m_locationSensor;
    private HandlerThread m_sensorThread;
    public Handler m_sensorHandler;

	public override bool ShouldPeriodicallyScan => true;

	public SensorsProtocol(ProtocolHost manager)
		: base(manager)
	{
		m_sensorManager = (SensorManager)AppHost.AppContext.GetSystemService(ResourceStrings.Lookup(28956));
	}

	protected override async Task<ConfigureProtocolResponse> ConfigureAsyncLocked(ConfigureProtocolCommand cmd)
	{
		try
        {
			m_sensorThread = new HandlerThread(ResourceStrings.Lookup(25662));
			m_sensorThread.Start();
			// Sensor callbacks posted through this handler run on the background thread's looper
			// rather than the caller's thread.
			m_sensorHandler = new Handler(m_sensorThread.Looper);

			return await base.ConfigureAsyncLocked(cmd);
        }
        catch (Exception)
        {
			// Cleans up the thread started above when base configuration fails, then rethrows; the
			// null checks cover a failure before the handler or thread existed.
			m_sensorHandler?.RemoveCallbacksAndMessages(null);
			m_sensorThread?.Quit();
			throw;
        }
	}

	protected override async Task UnconfigureAsyncLocked()
	{
		await base.UnconfigureAsyncLocked();

		// Runs only after base unconfiguration finishes, so no queued sensor work outlives the
		// protocol; assumes ConfigureAsyncLocked ran, or these fields are null.
		m_sensorHandler.RemoveCallbacksAndMessages(null);
		m_sensorThread.Quit();
	}

	protected override async Task RunScanAsync(PowerState.PowerStateKind power, CancellationToken token, Func<bool> periodicScansWereCancelled)
	{
		// The location sensor is stopped before every scan, so it is never left running into the
		// base scan; m_locationSensor is only set by AddDevices, so a scan before devices are
		// added would throw.
		await this.m_locationSensor.ShutdownAsync();
		await base.RunScanAsync(power, token, periodicScansWereCancelled);
	}

	protected override Task AddDevices()
	{
		devices.Add(new MotionSensorsDevice(this));
		devices.Add(new TextToSpeechDevice(this));
		m_locationSensor = CreateLocationSensor();
		devices.Add(m_locationSensor);
		return base.AddDevices();
	}

	private GeoLocationSensor CreateLocationSensor()
	{
		return new GeoLocationSensor(new LocationService(), this);
	}
}

internal class TextToSpeechDevice : SpeechSession
{
	const string RootName = "Android";
	const string ExtName = "Text To Speech";

	public override string DeviceName => ResourceStrings.Lookup(25684);

	public TextToSpeechDevice(PanelProtocol parentDevice)
		: base(parentDevice, ResourceStrings.Lookup(7055), ResourceStrings.Lookup(25721))
	{ }
}

internal static class AngleConvertor
{
	/// <summary>
	/// Equals 180 / π; for example, 1.5708 radians gives about 90 degrees.
	/// </summary>
	const double RADIANS_TO_DEGREES = 57.29577951308232;

	public static double RadiansToDegrees(double radians)
	{
		return radians * RADIANS_TO_DEGREES;
	}
}


#if SENSORLISTENER_REPEAT // held out: repeat of SensorListener.cs, the copy that is used
internal class SensorListener : Java.Lang.Object, ISensorEventListener
{
	public event EventHandler<Tuple<Sensor, SensorStatus>> OnSensorAccuracyChanged;

	public event EventHandler<SensorEvent> OnSensorValueChanged;

	public void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy)
	{
		// Both callbacks are silently dropped when no handler is subscribed.
		OnSensorAccuracyChanged?.Invoke(this, Tuple.Create(sensor, accuracy));
	}

	public void OnSensorChanged(SensorEvent e)
	{
		OnSensorValueChanged?.Invoke(this, e);
	}
}
#endif

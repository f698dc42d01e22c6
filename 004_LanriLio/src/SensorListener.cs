/*
 * Combines the latest accelerometer and magnetometer readings into azimuth, pitch and roll angles
 * and raises ReadingChanged with them. Enabled registers or unregisters the listener for both
 * sensors. OnSensorChanged stores each new reading and recomputes the angles. OnAccuracyChanged
 * tracks the magnetometer's accuracy, which decides whether readings are used at all.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Util;

/// <summary>
/// 姿勢制御センサ
/// <para>
/// 姿勢制御センサは合成センサであり、加速度計と磁力計が必要となります。
/// </para>
/// </summary>
internal class SensorListener : Java.Lang.Object, ISensorEventListener
{
    private readonly SensorManager mSensorManager;
    /// <summary>
    /// Passed to RegisterListener in Start, so assign it before enabling; changing it later does
    /// not affect a registration that already exists.
    /// </summary>
    public Handler SensorHandler;

    private readonly Sensor mAccelerometer;
    private readonly Sensor mMagneticField;

    private float[] mGravity;
    private float[] mGeomagnetic;

    private readonly float[] mR = new float[9];
    /// <summary>
    /// Reused for every computation, so ReadingChanged handlers receive the same array each time
    /// and its contents change with the next reading.
    /// </summary>
    private readonly float[] mOrientation = new float[3];

    private SensorStatus mSensorStatus;


    public event EventHandler<AccuracyChangedEventArgs> AccuracyChanged;

    public event EventHandler<float[]> ReadingChanged;

    private bool m_enabled;
    public bool Enabled
    {
        get => m_enabled;

        // The setter only calls Start or Stop. Those methods set m_enabled themselves and ignore a
        // request for the state already in effect.
        set
        {
            if (value)
            {
                this.Start();
            }
            else
            {
                this.Stop();
            }
        }
    }

    public SensorListener()
    {
        mSensorManager = (SensorManager)(Android.App.Application.Context.GetSystemService(Context.SensorService) );
        mAccelerometer = mSensorManager.GetDefaultSensor(SensorType.Accelerometer);
        mMagneticField = mSensorManager.GetDefaultSensor(SensorType.MagneticField);
    }

    public static bool IsSupported()
    {
        SensorManager sensorManager = (SensorManager)AppHost.AppContext.GetSystemService(ResourceStrings.Lookup(28956));
        return sensorManager.GetDefaultSensor(SensorType.Accelerometer) != null && sensorManager.GetDefaultSensor(SensorType.MagneticField) != null;
    }

    public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
    {
        // Only magnetometer accuracy is recorded, and the event fires only when that accuracy
        // actually changes.
        if (sensor.Type == SensorType.MagneticField && mSensorStatus != accuracy)
        {
            mSensorStatus = accuracy;
            AccuracyChanged?.Invoke(this, new AccuracyChangedEventArgs(sensor, accuracy));
        }
    }

    public void OnSensorChanged(SensorEvent e)
    {
        // Readings from both sensors are dropped while the last recorded magnetometer accuracy is
        // NoContact or Unreliable.
        if (mSensorStatus == SensorStatus.NoContact || mSensorStatus == SensorStatus.Unreliable)
        {
            return;
        }

        switch (e.Sensor.Type)
        {
            case SensorType.Accelerometer:
                mGravity = e.Values.ToArray();
                Update();
                break;

            case SensorType.MagneticField:
                mGeomagnetic = e.Values.ToArray();
                Update();
                break;

            default:
                break;
        }
    }

    private void Stop()
    {
        // Locking on this makes Start and Stop exclusive, so the registration and the flag always
        // change together.
        lock (this)
        {
            if (m_enabled == false)
            {
                return;
            }

            mSensorManager.UnregisterListener(this);
            m_enabled = false;
        }
    }

    private void Start()
    {
        lock (this)
        {
            if (m_enabled == true)
            {
                return;
            }

            mSensorManager.RegisterListener(this, mAccelerometer, SensorDelay.Normal, SensorHandler);
            mSensorManager.RegisterListener(this, mMagneticField, SensorDelay.Normal, SensorHandler);
            m_enabled = true;
        }
    }

    private void Update()
    {
        // Nothing is raised until both sensors have reported at least once. After that, each new
        // reading from either sensor recomputes the angles with the other sensor's latest value.
        if (mGravity == null || mGeomagnetic == null)
        {
            return;
        }

        // The inclination matrix is not needed, so null is passed in its place.
        SensorManager.GetRotationMatrix(mR, null, mGravity, mGeomagnetic);
        SensorManager.GetOrientation(mR, mOrientation);
        mOrientation[0] = (float)OrientationMath.NormalizeRadian(mOrientation[0]);
        mOrientation[1] = (float)OrientationMath.NormalizeRadian(mOrientation[1]);
        mOrientation[2] = (float)OrientationMath.NormalizeRadian(mOrientation[2]);

        ReadingChanged?.Invoke(this, mOrientation);
    }
}

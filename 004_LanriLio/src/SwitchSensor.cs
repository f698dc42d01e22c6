/*
 * Wraps one Android sensor as an ISensorEventListener. Setting Enabled registers or unregisters it
 * with the SensorManager. Each reading from the matching sensor type is copied and raised through
 * SensorChanged, and subclasses can replace this by overriding OnSensorChanged or
 * InvokeSensorChanged.
 */
using System;
using System.Linq;
using Android.Hardware;

partial class SwitchSensor : Java.Lang.Object, ISensorEventListener {

    readonly SensorManager sensorManager;
    readonly Sensor sensor;
    /// <summary>
    /// This is read only when Enable registers the listener, so a later change takes effect only
    /// after the next disable and enable.
    /// </summary>
    public Android.OS.Handler CallbackHandler;

    public event EventHandler<float[]> SensorChanged;

    private SensorManager Manager {
        get {
            return sensorManager;
        }
    }

    public Sensor Sensor {
        get {
            return sensor;
        }
    }

    bool sensorListenerEnabled;
    public bool Enabled {
        get {
            return sensorListenerEnabled;
        }
        set {
            if (value) {
                Enable();
            }
            else {
                Disable();
            }
        }
    }

    /// <summary>
    /// Returns true when the device has a default sensor of this type; it does not show whether any
    /// listener is registered.
    /// </summary>
    public static bool IsEnabled(SensorType type)
    {
        return SensorManager.FromContext(Android.App.Application.Context).GetDefaultSensor(type) != null;
    }

    #region ISensorEventListner implementation
    public virtual void OnAccuracyChanged(Sensor sensor, [Android.Runtime.GeneratedEnum] SensorStatus accuracy)
    {
        // Not Implemented
    }

    public virtual void OnSensorChanged(SensorEvent e)
    {
        if (e.Sensor.Type != Sensor.Type)
            return;

        // ToArray hands listeners a new array rather than the event's own value list.
        InvokeSensorChanged(this, e.Values.ToArray());
    }
    #endregion

    #region Invokers
    protected virtual void InvokeSensorChanged(object sender, float[] e)
    {
        SensorChanged?.Invoke(sender, e);
    }
    #endregion

    /// <summary>
    /// Disables the sensor
    /// </summary>
    protected virtual void Disable()
    {
        // The lock makes the flag check and the unregister call one step, so concurrent toggles
        // cannot unregister twice. Enable does the same for registering.
        lock (this) {
            if (!sensorListenerEnabled)
                return;

            Manager.UnregisterListener(this);
            sensorListenerEnabled = false;
        }
    }

    /// <summary>
    /// Enabled the sensor
    /// </summary>
    protected virtual void Enable()
    {
        lock (this) {
            if (sensorListenerEnabled)
                return;

            Manager.RegisterListener(this, Sensor, SensorDelay.Normal, CallbackHandler);
            sensorListenerEnabled = true;
        }
    }
}

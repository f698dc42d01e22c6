using Android.Hardware;

/// <summary>
/// The rest of SwitchSensor: it listens to the default sensor of one type.
/// </summary>
partial class SwitchSensor
{
    public SwitchSensor(SensorType type)
    {
        sensorManager = SensorManager.FromContext(Android.App.Application.Context);
        sensor = sensorManager.GetDefaultSensor(type);
    }
}

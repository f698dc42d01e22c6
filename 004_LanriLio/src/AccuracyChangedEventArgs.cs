using System;
using Android.Hardware;

/// <summary>
/// A sensor's reported accuracy changed (SensorListener.AccuracyChanged).
/// </summary>
internal class AccuracyChangedEventArgs : EventArgs
{
    public Sensor Sensor { get; }

    public SensorStatus Accuracy { get; }

    public AccuracyChangedEventArgs(Sensor sensor, SensorStatus accuracy)
    {
        Sensor = sensor;
        Accuracy = accuracy;
    }
}

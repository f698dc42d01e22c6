/*
 * Turns rotation-vector sensor events into azimuth, pitch and roll angles that follow the current
 * screen rotation. Each angle is normalised with OrientationMath.NormalizeRadian and passed on
 * through InvokeSensorChanged.
 */
using System.Linq;

using Android.Content;
using Android.Hardware;
using Android.Runtime;
using Android.Views;

/// <summary>
/// 姿勢制御センサ
/// <para>
/// 姿勢制御センサは回転ベクトルセンサにより実装されます。
/// </para>
/// </summary>
internal class RotationVectorListener : SwitchSensor
{
    /// <summary>
    /// Looked up on every access, so each event sees the display rotation in effect at that moment.
    /// </summary>
    private IWindowManager windowManager => Android.App.Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

    public RotationVectorListener() : base(SensorType.RotationVector) { }

    /// <summary>
    /// Support means a default rotation-vector sensor exists on the device.
    /// </summary>
    public static bool IsRotationVectorSupported() => ((SensorManager)AppHost.AppContext.GetSystemService(ResourceStrings.Lookup(28956))).GetDefaultSensor(SensorType.RotationVector) != null;

    public override void OnSensorChanged(SensorEvent e)
    {
        if (e.Sensor.Type != SensorType.RotationVector)
        {
            return;
        }

        float[] rotationMatrix = new float[9];
        float[] values = e.Values.ToArray();

        SensorManager.GetRotationMatrixFromVector(rotationMatrix, values);

        // The initial pair equals the Rotation0 mapping, so an unrecognised rotation is treated as
        // an unrotated screen. Each case swaps or negates the remap axes so the angles stay
        // relative to the screen rather than to the device body.
        Axis x = Axis.X, y = Axis.Z;
        switch (windowManager.DefaultDisplay.Rotation)
        {
            case SurfaceOrientation.Rotation0:
                x = Axis.X;
                y = Axis.Z;
                break;

            case SurfaceOrientation.Rotation90:
                x = Axis.Z;
                y = Axis.MinusX;
                break;

            case SurfaceOrientation.Rotation180:
                x = Axis.MinusX;
                y = Axis.MinusZ;
                break;

            case SurfaceOrientation.Rotation270:
                x = Axis.MinusZ;
                y = Axis.X;
                break;

            default:
                break;
        }

        float[] outR = new float[9];
        SensorManager.RemapCoordinateSystem(rotationMatrix, x, y, outR);
        float[] outOrientation = new float[3];
        SensorManager.GetOrientation(outR, outOrientation);

        // The three values are azimuth, pitch and roll in radians, as GetOrientation fills them.
        outOrientation[0] = (float)OrientationMath.NormalizeRadian(outOrientation[0]);
        outOrientation[1] = (float)OrientationMath.NormalizeRadian(outOrientation[1]);
        outOrientation[2] = (float)OrientationMath.NormalizeRadian(outOrientation[2]);

        InvokeSensorChanged(this, outOrientation);
    }
}

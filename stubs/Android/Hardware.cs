// Stand-in for the Android host's sensors (Android.Hardware), locations (Android.Locations) and display
// rotation: the host has no sensors unless the host (or a test) adds one; readings reach registered listeners
// when the host raises them. The matrix helpers compute as Android documents them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Hardware
{
    public enum SensorType { Accelerometer = 1, MagneticField = 2, Orientation = 3, Gyroscope = 4, Light = 5, Pressure = 6, Proximity = 8, Gravity = 9, LinearAcceleration = 10, RotationVector = 11, StepCounter = 19 }
    public enum SensorStatus { NoContact = -1, Unreliable = 0, AccuracyLow = 1, AccuracyMedium = 2, AccuracyHigh = 3 }
    public enum Axis { X = 1, Y = 2, Z = 3, MinusX = 129, MinusY = 130, MinusZ = 131 }
    public enum SensorDelay { Fastest = 0, Game = 1, Ui = 2, Normal = 3 }

    public class Sensor : Java.Lang.Object
    {
        public Sensor(SensorType type, float maximumRange = 1) { Type = type; MaximumRange = maximumRange; }
        public SensorType Type { get; }
        public float MaximumRange { get; }
        public string Name => Type.ToString();
    }

    public class SensorEvent : Java.Lang.Object
    {
        public SensorEvent(Sensor sensor, float[] values) { Sensor = sensor; Values = values; }
        public Sensor Sensor { get; }
        public IList<float> Values { get; }
        public SensorStatus Accuracy { get; set; } = SensorStatus.AccuracyHigh;
        public long Timestamp { get; set; }
    }

    public interface ISensorEventListener : IJavaObject
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    public class SensorManager : Java.Lang.Object
    {
        readonly List<Sensor> _sensors = new();
        readonly List<(ISensorEventListener l, Sensor s, Handler h)> _listeners = new();
        public static SensorManager FromContext(Context context) => (SensorManager)context.GetSystemService(Context.SensorService);
        /// <summary>The host (or a test) fits the device with a sensor.</summary>
        public void AddSensor(Sensor sensor) { lock (_sensors) _sensors.Add(sensor); }
        public Sensor GetDefaultSensor(SensorType type) { lock (_sensors) return _sensors.FirstOrDefault(s => s.Type == type); }
        public IList<Sensor> GetSensorList(SensorType type) { lock (_sensors) return _sensors.Where(s => s.Type == type).ToList(); }
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay delay) => RegisterListener(listener, sensor, delay, null);
        /// <summary>
        /// The delay is ignored: every reading the host raises reaches the listener, where Android
        /// would pace delivery by the requested rate.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay delay, Handler handler)
        {
            if (sensor == null) return false;
            lock (_listeners) _listeners.Add((listener, sensor, handler)); return true;
        }
        public void UnregisterListener(ISensorEventListener listener) { lock (_listeners) _listeners.RemoveAll(x => x.l == listener); }
        public void UnregisterListener(ISensorEventListener listener, Sensor sensor) { lock (_listeners) _listeners.RemoveAll(x => x.l == listener && x.s == sensor); }
        /// <summary>The host raises a reading of a sensor.</summary>
        public void Raise(SensorEvent e)
        {
            List<(ISensorEventListener l, Sensor s, Handler h)> t; lock (_listeners) t = _listeners.Where(x => x.s == e.Sensor).ToList();
            foreach (var x in t) { if (x.h != null) x.h.Post(() => x.l.OnSensorChanged(e)); else x.l.OnSensorChanged(e); }
        }


        public static bool GetRotationMatrix(float[] R, float[] I, float[] gravity, float[] geomagnetic)
        {
            float Ax = gravity[0], Ay = gravity[1], Az = gravity[2];
            float Ex = geomagnetic[0], Ey = geomagnetic[1], Ez = geomagnetic[2];
            float Hx = Ey * Az - Ez * Ay, Hy = Ez * Ax - Ex * Az, Hz = Ex * Ay - Ey * Ax;
            float normH = MathF.Sqrt(Hx * Hx + Hy * Hy + Hz * Hz);
            if (normH < 0.1f) return false;
            float invH = 1.0f / normH; Hx *= invH; Hy *= invH; Hz *= invH;
            float invA = 1.0f / MathF.Sqrt(Ax * Ax + Ay * Ay + Az * Az); Ax *= invA; Ay *= invA; Az *= invA;
            float Mx = Ay * Hz - Az * Hy, My = Az * Hx - Ax * Hz, Mz = Ax * Hy - Ay * Hx;
            if (R != null)
            {
                if (R.Length == 9) { R[0] = Hx; R[1] = Hy; R[2] = Hz; R[3] = Mx; R[4] = My; R[5] = Mz; R[6] = Ax; R[7] = Ay; R[8] = Az; }
                else if (R.Length == 16) { R[0] = Hx; R[1] = Hy; R[2] = Hz; R[3] = 0; R[4] = Mx; R[5] = My; R[6] = Mz; R[7] = 0; R[8] = Ax; R[9] = Ay; R[10] = Az; R[11] = 0; R[12] = R[13] = R[14] = 0; R[15] = 1; }
            }
            return true;
        }

        public static float[] GetOrientation(float[] R, float[] values)
        {
            if (R.Length == 9) { values[0] = MathF.Atan2(R[1], R[4]); values[1] = MathF.Asin(-R[7]); values[2] = MathF.Atan2(-R[6], R[8]); }
            else { values[0] = MathF.Atan2(R[1], R[5]); values[1] = MathF.Asin(-R[9]); values[2] = MathF.Atan2(-R[8], R[10]); }
            return values;
        }

        public static void GetRotationMatrixFromVector(float[] R, float[] rotationVector)
        {
            float q1 = rotationVector[0], q2 = rotationVector[1], q3 = rotationVector[2], q0;
            if (rotationVector.Length >= 4) q0 = rotationVector[3];
            else { q0 = 1 - q1 * q1 - q2 * q2 - q3 * q3; q0 = q0 > 0 ? MathF.Sqrt(q0) : 0; }
            float sq_q1 = 2 * q1 * q1, sq_q2 = 2 * q2 * q2, sq_q3 = 2 * q3 * q3;
            float q1_q2 = 2 * q1 * q2, q3_q0 = 2 * q3 * q0, q1_q3 = 2 * q1 * q3, q2_q0 = 2 * q2 * q0, q2_q3 = 2 * q2 * q3, q1_q0 = 2 * q1 * q0;
            float[] m = { 1 - sq_q2 - sq_q3, q1_q2 - q3_q0, q1_q3 + q2_q0, q1_q2 + q3_q0, 1 - sq_q1 - sq_q3, q2_q3 - q1_q0, q1_q3 - q2_q0, q2_q3 + q1_q0, 1 - sq_q1 - sq_q2 };
            if (R.Length == 9) Array.Copy(m, R, 9);
            else { R[0] = m[0]; R[1] = m[1]; R[2] = m[2]; R[3] = 0; R[4] = m[3]; R[5] = m[4]; R[6] = m[5]; R[7] = 0; R[8] = m[6]; R[9] = m[7]; R[10] = m[8]; R[11] = 0; R[12] = R[13] = R[14] = 0; R[15] = 1; }
        }

        public static bool RemapCoordinateSystem(float[] inR, Axis axisX, Axis axisY, float[] outR)
        {
            int X = (int)axisX, Y = (int)axisY;
            if ((X & 0x7C) != 0 || (Y & 0x7C) != 0) return false;
            if ((X & 0x3) == 0 || (Y & 0x3) == 0) return false;
            if ((X & 0x3) == (Y & 0x3)) return false;
            int Z = X ^ Y;
            int x = (X & 0x3) - 1, y = (Y & 0x3) - 1, z = (Z & 0x3) - 1;
            int axis_y = (z + 1) % 3, axis_z = (z + 2) % 3;
            if (((x ^ axis_y) | (y ^ axis_z)) != 0) Z ^= 0x80;
            bool sx = X >= 0x80, sy = Y >= 0x80, sz = Z >= 0x80;
            int rowLength = outR.Length == 16 ? 4 : 3;
            for (int j = 0; j < 3; j++)
            {
                int offset = j * rowLength;
                for (int i = 0; i < 3; i++)
                {
                    if (x == i) outR[offset + i] = sx ? -inR[offset + 0] : inR[offset + 0];
                    if (y == i) outR[offset + i] = sy ? -inR[offset + 1] : inR[offset + 1];
                    if (z == i) outR[offset + i] = sz ? -inR[offset + 2] : inR[offset + 2];
                }
            }
            if (outR.Length == 16) { outR[3] = outR[7] = outR[11] = outR[12] = outR[13] = outR[14] = 0; outR[15] = 1; }
            return true;
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object, IParcelable
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public float Bearing { get; set; }
        public float Speed { get; set; }
        public long Time { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        /// <summary>
        /// Always false in this stub, unlike Android, which reports whether the user has the
        /// provider switched on.
        /// </summary>
        public bool IsProviderEnabled(string provider) => false;
    }
}

namespace Android.Views
{
    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }
    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation { get; set; }
        public int Width { get; set; } = 1080;
        public int Height { get; set; } = 1920;
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics) { outMetrics.WidthPixels = Width; outMetrics.HeightPixels = Height; }
        public void GetSize(Android.Graphics.Point outSize) { outSize.X = Width; outSize.Y = Height; }
    }
    public interface IWindowManager : IJavaObject { Display DefaultDisplay { get; } }
    sealed class WindowManager : Java.Lang.Object, IWindowManager { public Display DefaultDisplay { get; } = new Display(); }
}

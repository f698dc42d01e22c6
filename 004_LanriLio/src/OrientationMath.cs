using System;

/// <summary>
/// Angle helpers for the orientation sensors.
/// </summary>
internal static class OrientationMath
{
    /// <summary>
    /// Brings an angle in radians into [0, 2π), e.g. -π/2 becomes 3π/2.
    /// </summary>
    public static double NormalizeRadian(double radian)
    {
        double r = radian % (2 * Math.PI);
        return r < 0 ? r + 2 * Math.PI : r;
    }
}

/*
 * Static helpers: clamping for double, float and int, and equality within a margin.
 */
using System;

namespace Talratix
{
    class MathExt
    {
        /// <summary>
        /// When min exceeds max, min wins: Clamp(5, 10, 0) takes Min(5, 0) = 0, then Max(0, 10) =
        /// 10.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            return Math.Max(Math.Min(value, max), min);
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Max(Math.Min(value, max), min);
        }

        public static int Clamp(int value, int min, int max)
        {
            return Math.Max(Math.Min(value, max), min);
        }

        /// <summary>
        /// The check is inclusive and ignores the margin's sign: Equals(1.0, 1.5, -0.5) is true.
        /// </summary>
        public static bool Equals(double a, double b, double margin)
        {
            return Math.Abs(a - b) <= Math.Abs(margin);
        }
    }
}

using UnityEngine;

public static class MathsUtils
{
    /// <summary>
    /// Dividing two floats without causing an exception when the denominator is 0
    /// </summary>
    public static float SafeDivideOrX(float a, float b, float x)
    {
        // Only an exact zero denominator takes the fallback. A tiny non-zero b still divides and
        // can give a huge result or infinity.
        var result = (b != 0.0f) ? a / b : x;
        return result;
    }

    /// <summary>
    /// Dividing two floats without causing an exception when the denominator is 0
    /// </summary>
    public static float SafeDivideOr1(float a, float b)
    {
        var result = (b != 0.0f) ? a / b : 1.0f;
        return result;
    }

    /// <summary>
    /// Dividing two floats without causing an exception when the denominator is 0
    /// </summary>
    public static float SafeDivideOr0(float a, float b)
    {
        var result = (b != 0.0f) ? a / b : 0.0f;
        return result;
    }

    /// <summary>
    /// Dividing two doubles without causing an exception when the denominator is 0
    /// </summary>
    public static double SafeDivideOrX(double a, double b, double x)
    {
        var result = (b != 0.0) ? a / b : x;
        return result;
    }

    /// <summary>
    /// Dividing two doubles without causing an exception when the denominator is 0
    /// </summary>
    public static double SafeDivideOr1(double a, double b)
    {
        var result = (b != 0.0) ? a / b : 1.0;
        return result;
    }

    /// <summary>
    /// Dividing two doubles without causing an exception when the denominator is 0
    /// </summary>
    public static double SafeDivideOr0(double a, double b)
    {
        var result = (b != 0.0) ? a / b : 0.0;
        return result;
    }

    /// <summary>
    /// Fixed absolute tolerance that does not scale with magnitude, so 1e6 and 1e6+0.00005 compare
    /// equal.
    /// </summary>
    private const double DOUBLE_APPROX_THRESHOLD = 0.0001;
    public static bool Approximately(double a, double b)
    {
        return System.Math.Abs(a - b) < DOUBLE_APPROX_THRESHOLD;
    }

    public static double Clamp01(double value)
    {
        return Clamp(value, 0, 1);
    }

    public static double Clamp(double value, double min, double max)
    {
        // CompareTo orders NaN below every number, so a NaN input returns min.
        if (value.CompareTo(min) < 0)
            return min;

        if (value.CompareTo(max) > 0)
            return max;

        return value;
    }

    public static double Truncate(this double value, int precision = 0)
    {
        // With precision 2, 3.14159 becomes 314.159, truncates to 314, and gives 3.14. Truncation
        // goes toward zero, so -3.149 becomes -3.14.
        double precisionMultiplier = System.Math.Pow(10, precision);
        return System.Math.Truncate(precisionMultiplier * value) / precisionMultiplier;
    }

    public static double Lerp(double start, double end, double t)
    {
        // t is not clamped, so t outside 0..1 extrapolates past start or end.
        return start + (end - start) * t;
    }
}

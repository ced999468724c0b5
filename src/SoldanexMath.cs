using UnityEngine;

public static class SoldanexMath
{
    /// <summary>Quietest mixer level, given for a rate of 0.</summary>
    public const float cMinDecibel = -80.0f;

    /// <summary>
    /// Interpolates from -> to at the 0..1 rate t, shaped like SoldanexAnim's key tangents: Linear as is,
    /// Auto eased in and out, Manual from linear (param 0) to an ease-in t² (param 1).
    /// </summary>
    public static float CalcIpLerp(float from, float to, float t, eIpType ip_type, float ip_param)
    {
        t = Mathf.Clamp01(t);
        switch (ip_type)
        {
            case eIpType.Auto: t = RateSmooth(t); break;
            case eIpType.Manual: t = (1.0f - ip_param) * t + ip_param * t * t; break;
        }
        return from + (to - from) * t;
    }

    /// <summary>Nearest multiple of grid_unit, e.g. 100 with 90 gives 90.</summary>
    public static float GetNearGridCenter(float value, float grid_unit)
    {
        return Mathf.Round(value / grid_unit) * grid_unit;
    }

    public static bool IsNear(float a, float b, float epsilon)
    {
        return Mathf.Abs(a - b) <= epsilon;
    }

    /// <summary>Modulo into 0..m, also for negative values: Mod(-30, 360) is 330.</summary>
    public static float Mod(float value, float m)
    {
        return value - m * Mathf.Floor(value / m);
    }

    /// <summary>Smooth step of a 0..1 rate: slow at both ends.</summary>
    public static float RateSmooth(float t)
    {
        t = Mathf.Clamp01(t);
        return t * t * (3.0f - 2.0f * t);
    }

    /// <summary>Volume rate to mixer decibels: 1 is 0 dB, 0.5 about -6 dB, 0 is cMinDecibel.</summary>
    public static float RateToDecibel(float rate)
    {
        if (rate <= 0.0f)
        {
            return cMinDecibel;
        }
        return Mathf.Max(cMinDecibel, 20.0f * Mathf.Log10(rate));
    }
}

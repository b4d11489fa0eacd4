using UnityEngine;

/// <summary>
/// Linear mappings of a value from a source range onto a target range, and angles.
/// </summary>
public static class GameEngineMath
{
    // Maps sourceMin to targetFrom and sourceMax to targetTo, extrapolating outside the range.
    public static float ScaleValueWithSource(float value, float sourceMin, float sourceMax, float targetFrom, float targetTo)
    {
        return targetFrom + (value - sourceMin) / (sourceMax - sourceMin) * (targetTo - targetFrom);
    }

    public static float ScaleValueWithSourceClamped(float value, float sourceMin, float sourceMax, float targetFrom, float targetTo)
    {
        return ScaleValueWithSource(Mathf.Clamp(value, sourceMin, sourceMax), sourceMin, sourceMax, targetFrom, targetTo);
    }

    // The same mapping for a descending target (targetFrom > targetTo): sourceMin still gives
    // targetFrom and sourceMax gives targetTo.
    public static float ScaleValueInvertedWithSource(float value, float sourceMin, float sourceMax, float targetFrom, float targetTo)
    {
        return ScaleValueWithSource(value, sourceMin, sourceMax, targetFrom, targetTo);
    }

    public static float ScaleValueInvertedWithSourceClamped(float value, float sourceMin, float sourceMax, float targetFrom, float targetTo)
    {
        return ScaleValueInvertedWithSource(Mathf.Clamp(value, sourceMin, sourceMax), sourceMin, sourceMax, targetFrom, targetTo);
    }

    // The angle in degrees of the direction from one point to another in the x/y plane,
    // counter-clockwise from the x axis, in [-180, 180].
    public static float AngleFromToD(Vector3 from, Vector3 to)
    {
        return Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MathUtils
{
    public static Vector3 WithoutYAxis(this Vector3 v)
    {
        return new Vector3(v.x, 0f, v.z);
    }

    /// <summary>Squared length on the XZ plane.</summary>
    public static float WithoutYAxisSqrMgntd(this Vector3 v)
    {
        return v.x * v.x + v.z * v.z;
    }

    public static Vector3 AsOfX(this Vector3 v, float x)
    {
        return new Vector3(x, v.y, v.z);
    }

    public static Vector3 AsOfY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    /// <summary>Flat unit vector for a yaw in degrees: 0 is +Z, 90 is +X.</summary>
    public static Vector3 Direction(float yaw)
    {
        float rad = yaw * Mathf.Deg2Rad;
        return new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad));
    }

    /// <summary>Yaw in degrees of a direction, the inverse of <see cref="Direction"/>.</summary>
    public static float CalculateYAngle(this Vector3 dir)
    {
        return Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
    }

    /// <summary>The same angle in [0, 360).</summary>
    public static float NormalizeAngle(this float angle)
    {
        return Mathf.Repeat(angle, 360f);
    }

    /// <summary>
    /// Keeps angle within [min, max] measured around the circle; the result stays in the range
    /// the angle was given in (e.g. a pitch of -5 stays -5 inside 340..360).
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        float middle = (min + max) * 0.5f;
        float halfRange = (max - min) * 0.5f;
        float delta = Mathf.DeltaAngle(middle, angle);
        return angle + Mathf.Clamp(delta, -halfRange, halfRange) - delta;
    }

    /// <summary>Remainder that is never negative: Mod(-1, 4) is 3.</summary>
    public static int Mod(int a, int n)
    {
        return (a % n + n) % n;
    }

    /// <summary>The items in a random order (UnityEngine.Random).</summary>
    public static IEnumerable<T> Randomize<T>(this IEnumerable<T> source)
    {
        List<T> list = source.ToList();
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
        return list;
    }

    /// <summary>The items other than the given one.</summary>
    public static IEnumerable<T> ExceptItem<T>(this IEnumerable<T> source, T item)
    {
        return source.Where(x => !EqualityComparer<T>.Default.Equals(x, item));
    }

    /// <summary>The text cut to at most maxLength characters.</summary>
    public static string Truncate(string text, int maxLength)
    {
        return text.Length <= maxLength ? text : text.Substring(0, maxLength);
    }

    /// <summary>
    /// Upward speed that lifts a body from height <paramref name="from"/> to <paramref name="to"/>
    /// under a (negative) gravity, 0 if <paramref name="to"/> is not above. timeToPeak is the time
    /// to travel between the two heights, rising or falling; totalTime is the time of the whole
    /// rise and fall back to <paramref name="from"/>.
    /// </summary>
    public static float GetYVelocityRequiredToReachHeight(float from, float to, float gravity, out float timeToPeak, out float totalTime)
    {
        float height = to - from;
        timeToPeak = Mathf.Sqrt(2f * Mathf.Abs(height) / -gravity);
        totalTime = 2f * timeToPeak;
        return height > 0f ? -gravity * timeToPeak : 0f;
    }

    /// <summary>
    /// Launch velocity of an arc from <paramref name="from"/> to <paramref name="to"/> under a
    /// (negative) gravity, peaking additionalYHeight above the higher end. timeToPeak is the
    /// rise; totalTime is the flight until landing at <paramref name="to"/>.
    /// </summary>
    public static Vector3 GetVelocityRequiredToReachPosition(Vector3 from, Vector3 to, float gravity, out float timeToPeak, out float totalTime, float additionalYHeight)
    {
        float peak = Mathf.Max(from.y, to.y) + additionalYHeight;
        float yVelocity = Mathf.Sqrt(-2f * gravity * (peak - from.y));
        timeToPeak = yVelocity / -gravity;
        totalTime = timeToPeak + Mathf.Sqrt(2f * (peak - to.y) / -gravity);
        Vector3 xz = (to - from).WithoutYAxis() / totalTime;
        return new Vector3(xz.x, yVelocity, xz.z);
    }

    /// <summary>The vector with its length brought into [min, max]; a zero vector stays zero.</summary>
    public static Vector3 ClampMagnitude(this Vector3 v, float min, float max)
    {
        float length = v.magnitude;
        if (length == 0f)
        {
            return v;
        }
        return v * (Mathf.Clamp(length, min, max) / length);
    }
}

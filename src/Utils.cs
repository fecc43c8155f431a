using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Cubic ease in and out: 0 at or below 0, 1 at or above 1.
    /// </summary>
    public static float EaseCubic(float t)
    {
        t = Mathf.Clamp01(t);
        if (t < 0.5f)
        {
            return 4.0f * t * t * t;
        }
        float f = 2.0f * t - 2.0f;
        return 0.5f * f * f * f + 1.0f;
    }

    /// <summary>
    /// The rotation about z that points +x along the direction.
    /// </summary>
    public static Quaternion GetDirectionRotation(Vector2 direction)
    {
        return Quaternion.Euler(0.0f, 0.0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
    }
}

// Stand-in for the Unity engine's math types: vectors, quaternions, colours, bounds, Mathf,
// Random and AnimationCurve (linear between keys, clamped outside them).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Value types and helpers computed in plain floats and doubles, with the points where they
    /// part from Unity noted at each member.
    /// </summary>
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0.0f, 0.0f); } }
        public static Vector2 one { get { return new Vector2(1.0f, 1.0f); } }
        public static Vector2 up { get { return new Vector2(0.0f, 1.0f); } }
        public static Vector2 right { get { return new Vector2(1.0f, 0.0f); } }

        public float sqrMagnitude { get { return x * x + y * y; } }
        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

        public Vector2 normalized
        {
            get
            {
                float m = magnitude;
                return (m > 1e-5f) ? this / m : zero;
            }
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return a + (b - a) * t;
        }

        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
        {
            Vector2 delta = target - current;
            float distance = delta.magnitude;
            return (distance <= maxDistanceDelta || distance == 0.0f) ? target : current + delta / distance * maxDistanceDelta;
        }

        /// <summary>
        /// The unsigned angle in degrees.
        /// </summary>
        public static float Angle(Vector2 from, Vector2 to)
        {
            float m = from.magnitude * to.magnitude;
            if (m < 1e-10f)
            {
                return 0.0f;
            }
            return (float)(Math.Acos(Mathf.Clamp((from.x * to.x + from.y * to.y) / m, -1.0f, 1.0f)) * Mathf.Rad2Deg);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
        public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0.0f); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public override bool Equals(object other) { return other is Vector2 && this == (Vector2)other; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
        public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
    }

    /// <summary>
    /// Unlike Unity, this stub declares no approximate == or != and no Equals override, so equality
    /// falls back to the exact field comparison of ValueType.Equals.
    /// </summary>
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3(float x, float y) : this(x, y, 0.0f)
        {
        }

        public static Vector3 zero { get { return new Vector3(0.0f, 0.0f, 0.0f); } }
        public static Vector3 one { get { return new Vector3(1.0f, 1.0f, 1.0f); } }
        public static Vector3 up { get { return new Vector3(0.0f, 1.0f, 0.0f); } }
        public static Vector3 down { get { return new Vector3(0.0f, -1.0f, 0.0f); } }
        public static Vector3 left { get { return new Vector3(-1.0f, 0.0f, 0.0f); } }
        public static Vector3 right { get { return new Vector3(1.0f, 0.0f, 0.0f); } }
        public static Vector3 back { get { return new Vector3(0.0f, 0.0f, -1.0f); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return (m > 1e-5f) ? this * (1.0f / m) : zero;
            }
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 delta = target - current;
            float distance = delta.magnitude;
            return (distance <= maxDistanceDelta || distance == 0.0f) ? target : current + delta * (maxDistanceDelta / distance);
        }

        internal static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        internal static Vector3 Inverse(Vector3 v)
        {
            return new Vector3(1.0f / v.x, 1.0f / v.y, 1.0f / v.z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0.0f, 0.0f, 0.0f, 1.0f); } }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            double half = angle * Mathf.Deg2Rad * 0.5;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        /// <summary>
        /// Unity's order: z first, then x, then y.
        /// </summary>
        public static Quaternion Euler(Vector3 euler)
        {
            return AngleAxis(euler.y, Vector3.up) * AngleAxis(euler.x, Vector3.right) * AngleAxis(euler.z, new Vector3(0.0f, 0.0f, 1.0f));
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            return Euler(new Vector3(x, y, z));
        }

        public Vector3 eulerAngles
        {
            get
            {
                double ex = Math.Asin(Math.Max(-1.0, Math.Min(1.0, 2.0 * (w * x - y * z))));
                double ey = Math.Atan2(2.0 * (w * y + x * z), 1.0 - 2.0 * (x * x + y * y));
                double ez = Math.Atan2(2.0 * (w * z + x * y), 1.0 - 2.0 * (x * x + z * z));
                return new Vector3(Mathf.Repeat((float)(ex * Mathf.Rad2Deg), 360.0f), Mathf.Repeat((float)(ey * Mathf.Rad2Deg), 360.0f), Mathf.Repeat((float)(ez * Mathf.Rad2Deg), 360.0f));
            }
        }

        public static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float sign = (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) < 0.0f ? -1.0f : 1.0f;
            Quaternion q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0.0f) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red { get { return new Color(1.0f, 0.0f, 0.0f, 1.0f); } }
        public static Color white { get { return new Color(1.0f, 1.0f, 1.0f, 1.0f); } }
        public static Color yellow { get { return new Color(1.0f, 0.92f, 0.016f, 1.0f); } }

        /// <summary>
        /// Compares each channel exactly, while Unity's Color == is approximate, like its vector
        /// ==.
        /// </summary>
        public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }

        public override bool Equals(object other) { return other is Color && this == (Color)other; }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode(); }
    }

    public struct Bounds
    {
        private Vector3 m_center;
        private Vector3 m_extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_center = center;
            m_extents = size * 0.5f;
        }

        public Vector3 center { get { return m_center; } }
        public Vector3 min { get { return m_center - m_extents; } }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180.0f;
        public const float Rad2Deg = 180.0f / PI;

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sign(float f) { return (f >= 0.0f) ? 1.0f : -1.0f; }
        public static float Min(float a, float b) { return (a < b) ? a : b; }
        public static int Min(int a, int b) { return (a < b) ? a : b; }
        public static float Max(float a, float b) { return (a > b) ? a : b; }
        public static int Max(int a, int b) { return (a > b) ? a : b; }
        public static float Clamp(float value, float min, float max) { return (value < min) ? min : (value > max) ? max : value; }
        public static int Clamp(int value, int min, int max) { return (value < min) ? min : (value > max) ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0.0f, 1.0f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static bool Approximately(float a, float b) { return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), 1.1e-44f); }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            return (Math.Abs(target - current) <= maxDelta) ? target : current + Sign(target - current) * maxDelta;
        }

        /// <summary>
        /// Unity clamps this result to the range 0 to length; this stub does not, so float rounding
        /// can give exactly length, for example a tiny negative t with length 360 yields 360.
        /// </summary>
        public static float Repeat(float t, float length)
        {
            return t - (float)Math.Floor(t / length) * length;
        }

        public static float LerpAngle(float a, float b, float t)
        {
            float delta = Repeat(b - a, 360.0f);
            if (delta > 180.0f)
            {
                delta -= 360.0f;
            }
            return a + delta * Clamp01(t);
        }
    }

    /// <summary>
    /// Seeded through seed, so a run can be repeated.
    /// </summary>
    public static class Random
    {
        /// <summary>
        /// Starts from seed 0 on every run, whereas Unity seeds its generator differently at
        /// startup; System.Random also produces other sequences than Unity's generator for the same
        /// seed.
        /// </summary>
        private static System.Random s_random = new System.Random(0);

        internal static int seed
        {
            set { s_random = new System.Random(value); }
        }

        /// <summary>
        /// Never returns max, because NextDouble stays below 1, while Unity's float Range includes
        /// max.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (float)s_random.NextDouble() * (max - min);
        }

        /// <summary>
        /// The upper bound is left out.
        /// </summary>
        public static int Range(int min, int max)
        {
            return (max <= min) ? min : s_random.Next(min, max);
        }
    }

    public struct Keyframe
    {
        private float m_time;
        private float m_value;

        public Keyframe(float time, float value)
        {
            m_time = time;
            m_value = value;
        }

        public float time { get { return m_time; } }
        /// <summary>
        /// Internal here; public in Unity.
        /// </summary>
        internal float value { get { return m_value; } }
    }

    public class AnimationCurve
    {
        private Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = keys;
        }

        public Keyframe[] keys { get { return m_keys; } }
        public int length { get { return m_keys.Length; } }

        /// <summary>
        /// Unity evaluates between keys using the keys' tangents; this stub has no tangents and
        /// always interpolates along straight lines.
        /// </summary>
        public float Evaluate(float time)
        {
            if (m_keys.Length == 0)
            {
                return 0.0f;
            }
            if (time <= m_keys[0].time)
            {
                return m_keys[0].value;
            }
            for (int i = 1; i < m_keys.Length; ++i)
            {
                if (time <= m_keys[i].time)
                {
                    Keyframe a = m_keys[i - 1];
                    Keyframe b = m_keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return m_keys[m_keys.Length - 1].value;
        }
    }
}

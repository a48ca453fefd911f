// Stand-in for the Unity engine (4.x API): vectors, quaternions, matrices, Mathf, Color and Random,
// computed for real; System.Numerics does the rotation arithmetic underneath.
using System;
using NQ = System.Numerics.Quaternion;
using NV = System.Numerics.Vector3;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        /// <summary>
        /// Read-only and internal here, and any axis other than 0 or 1 gives z; Unity's indexer is
        /// public, can be assigned, and throws IndexOutOfRangeException for an index outside 0..2.
        /// </summary>
        internal float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        /// <summary>Degrees between the two directions; 0 when either is zero.</summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            float d = from.magnitude * to.magnitude;
            return d < 1e-10f ? 0f : (float)Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
        internal NV N => new NV(x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        NQ N => new NQ(x, y, z, w);
        static Quaternion Of(NQ q) => new Quaternion(q.X, q.Y, q.Z, q.W);
        static NQ Turn(NV axis, float degrees) => NQ.CreateFromAxisAngle(axis, degrees * Mathf.Deg2Rad);

        /// <summary>Unity's order: z first, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) => Of(Turn(NV.UnitY, y) * Turn(NV.UnitX, x) * Turn(NV.UnitZ, z));
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
        public static Quaternion Inverse(Quaternion q) => Of(NQ.Inverse(q.N));
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => Of(NQ.Normalize(NQ.Slerp(a.N, b.N, Mathf.Clamp01(t))));

        /// <summary>Faces forward with Vector3.up as up; a zero vector gives identity.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            // Unity also returns identity for a zero vector, but it logs a message first; this
            // stub returns silently.
            if (forward.magnitude < 1e-5f) return identity;
            NV f = NV.Normalize(forward.N);
            NV r = NV.Cross(NV.UnitY, f);
            r = r.Length() < 1e-5f ? NV.UnitX : NV.Normalize(r);
            NV u = NV.Cross(f, r);
            var m = new System.Numerics.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1);
            return Of(NQ.Normalize(NQ.CreateFromRotationMatrix(m)));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => Of(a.N * b.N);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            NV r = NV.Transform(v.N, q.N);
            return new Vector3(r.X, r.Y, r.Z);
        }

        /// <summary>Degrees in 0..360, the inverse of Euler.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = this * Vector3.forward, r = this * Vector3.right, u = this * Vector3.up;
                float ex = (float)Math.Asin(Mathf.Clamp(-f.y, -1f, 1f)) * Mathf.Rad2Deg;
                float ey = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
                float ez = Mathf.Atan2(r.y, u.y) * Mathf.Rad2Deg;
                return new Vector3(Mathf.Repeat(ex, 360f), Mathf.Repeat(ey, 360f), Mathf.Repeat(ez, 360f));
            }
        }
    }

    public struct Matrix4x4
    {
        System.Numerics.Matrix4x4 m;
        /// <summary>
        /// Takes no scale, unlike Unity's public TRS(position, rotation, scale). The matrix is
        /// rotation then translation, so MultiplyPoint turns a point and then moves it, always at
        /// scale one. Unity's Matrix4x4 also exposes its elements, which this wrapper keeps hidden.
        /// </summary>
        internal static Matrix4x4 TRS(Vector3 position, Quaternion rotation) => new Matrix4x4
        {
            m = System.Numerics.Matrix4x4.CreateFromQuaternion(new NQ(rotation.x, rotation.y, rotation.z, rotation.w))
                * System.Numerics.Matrix4x4.CreateTranslation(position.N)
        };

        public Vector3 MultiplyPoint(Vector3 point)
        {
            NV r = NV.Transform(point.N, m);
            return new Vector3(r.X, r.Y, r.Z);
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        /// <summary>
        /// Unity clamps this result into 0..length; here it is not clamped, so float rounding can
        /// leave it slightly outside that range.
        /// </summary>
        public static float Repeat(float t, float length) => t - Floor(t / length) * length;
        public static float PingPong(float t, float length) => length - Abs(Repeat(t, length * 2f) - length);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color red => new Color(1, 0, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color clear => new Color(0, 0, 0, 0);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override string ToString() => $"({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})";
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>Seeds the generator so a run repeats.</summary>
        public static int seed { set => rng = new System.Random(value); }

        public static float value => Range(0f, 1f);

        /// <summary>Both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next(0, (1 << 24) + 1) / (double)(1 << 24));

        /// <summary>The top is left out.</summary>
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.magnitude <= 1f) return v;
                }
            }
        }
    }
}

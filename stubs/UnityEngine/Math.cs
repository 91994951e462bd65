// Stand-in for Unity's math types (Vector2, Vector3, Quaternion, Mathf, Random, Color, Rect), with the
// members the sources call. Written for this project.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 one { get { return new Vector2(1, 1); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public void Set(float x, float y) { this.x = x; this.y = y; }
        public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }
        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDelta)
        {
            Vector2 d = target - current;
            float m = d.magnitude;
            if (m <= maxDelta || m == 0) return target;
            return current + d * (maxDelta / m);
        }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator *(float d, Vector2 a) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
        public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).magnitude < 1e-5f; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public override bool Equals(object o) { return o is Vector2 v && v == this; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode(); }
        public override string ToString() { return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0) { }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3 v && v == this; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }
        public override string ToString() { return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ", " + z.ToString("F1") + ")"; }
    }

    /// <summary>A rotation, kept as its Euler angles in degrees (Unity's Z, then X, then Y order).</summary>
    public struct Quaternion
    {
        Vector3 euler;
        public static Quaternion identity { get { return new Quaternion(); } }
        /// <summary>
        /// eulerAngles gives back the wrapped angles as they were set, e.g. Euler(0, -90, 400)
        /// reads (0, 270, 40); Unity recomputes them from the rotation, so an x past 90 can come
        /// back as a different triple.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) { return new Quaternion { euler = new Vector3(Wrap(x), Wrap(y), Wrap(z)) }; }
        public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }
        public Vector3 eulerAngles { get { return euler; } set { this = Euler(value); } }
        static float Wrap(float a) { a %= 360; return a < 0 ? a + 360 : a; }

        /// <summary>
        /// Products and inverses are rebuilt through the matrix and rounded to 1e-4 degrees, so
        /// chained rotations drift in a way Unity's four-float quaternions do not.
        /// </summary>
        public static Quaternion operator *(Quaternion a, Quaternion b) { return FromMatrix(Mul(a.Matrix(), b.Matrix())); }
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float[,] m = q.Matrix();
            return new Vector3(m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z,
                               m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z,
                               m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z);
        }
        public static Quaternion Inverse(Quaternion q) { return FromMatrix(Transpose(q.Matrix())); }

        internal float[,] Matrix()
        {
            float[,] rx = Axis(0, euler.x), ry = Axis(1, euler.y), rz = Axis(2, euler.z);
            return Mul(ry, Mul(rx, rz));
        }
        static float[,] Axis(int axis, float deg)
        {
            double r = deg * Math.PI / 180;
            float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
            switch (axis)
            {
                case 0: return new float[,] { { 1, 0, 0 }, { 0, c, -s }, { 0, s, c } };
                case 1: return new float[,] { { c, 0, s }, { 0, 1, 0 }, { -s, 0, c } };
                default: return new float[,] { { c, -s, 0 }, { s, c, 0 }, { 0, 0, 1 } };
            }
        }
        static float[,] Mul(float[,] a, float[,] b)
        {
            float[,] r = new float[3, 3];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) for (int k = 0; k < 3; k++) r[i, j] += a[i, k] * b[k, j];
            return r;
        }
        static float[,] Transpose(float[,] a)
        {
            float[,] r = new float[3, 3];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) r[i, j] = a[j, i];
            return r;
        }
        static Quaternion FromMatrix(float[,] m)
        {
            // R = Ry * Rx * Rz: m[1,2] = -sin(x)
            double x = Math.Asin(Math.Max(-1, Math.Min(1, -m[1, 2])));
            double y, z;
            if (Math.Abs(Math.Cos(x)) > 1e-6)
            {
                y = Math.Atan2(m[0, 2], m[2, 2]);
                z = Math.Atan2(m[1, 0], m[1, 1]);
            }
            else { y = Math.Atan2(-m[2, 0], m[0, 0]); z = 0; }
            const double d = 180 / Math.PI;
            return Euler((float)Math.Round(x * d, 4), (float)Math.Round(y * d, 4), (float)Math.Round(z * d, 4));
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int i) { return Math.Abs(i); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
    }

    /// <summary>Unity's random numbers, seeded differently at every start of the player.</summary>
    public static class Random
    {
        static System.Random rng = new System.Random();
        public static void InitState(int seed) { rng = new System.Random(seed); }
        /// <summary>
        /// Gives [0, 1) here; Unity's value and float Range include both ends.
        /// </summary>
        public static float value { get { return (float)rng.NextDouble(); } }
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
}

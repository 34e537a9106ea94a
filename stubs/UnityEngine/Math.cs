// Stand-in for the engine's math types (UnityEngine): a plain replacement with the members that
// the game's scripts call. Rotations are kept as Euler angles in degrees, applied z, then x, then y.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

        public void Normalize()
        {
            float m = magnitude;
            this = m > 1e-5f ? this / m : zero;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public override string ToString() { return string.Format("({0:0.0}, {1:0.0}, {2:0.0})", x, y, z); }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    /// <summary>
    /// This stub offers no Quaternion * Quaternion to combine rotations, which Unity has.
    /// </summary>
    public struct Quaternion
    {
        private Vector3 mEuler;

        /// <summary>
        /// In this stub a default Quaternion is the identity, with all angles zero; in Unity a
        /// default Quaternion has all four components zero and is not a valid rotation.
        /// </summary>
        public static Quaternion identity { get { return new Quaternion(); } }

        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion q = new Quaternion();
            q.eulerAngles = new Vector3(x, y, z);
            return q;
        }

        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        /// <summary>The rotation whose forward axis points along the direction.</summary>
        public static Quaternion LookRotation(Vector3 direction)
        {
            float flat = (float)Math.Sqrt(direction.x * direction.x + direction.z * direction.z);
            return Euler(-(float)Math.Atan2(direction.y, flat) * Mathf.Rad2Deg,
                         (float)Math.Atan2(direction.x, direction.z) * Mathf.Rad2Deg, 0);
        }

        /// <summary>
        /// Gives back the angles as they were set, only wrapped into 0 to 360; Unity works them out
        /// from the rotation, so the same rotation can come back as a different triple of angles.
        /// </summary>
        public Vector3 eulerAngles
        {
            get { return mEuler; }
            set { mEuler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
        }

        private static float Wrap(float angle)
        {
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            return RotateY(RotateX(RotateZ(v, q.mEuler.z), q.mEuler.x), q.mEuler.y);
        }

        /// <summary>The inverse rotation of a vector, from world axes into this rotation's axes.</summary>
        internal Vector3 Unrotate(Vector3 v)
        {
            return RotateZ(RotateX(RotateY(v, -mEuler.y), -mEuler.x), -mEuler.z);
        }

        private static Vector3 RotateX(Vector3 v, float degrees)
        {
            float c = (float)Math.Cos(degrees * Mathf.Deg2Rad), s = (float)Math.Sin(degrees * Mathf.Deg2Rad);
            return new Vector3(v.x, v.y * c - v.z * s, v.y * s + v.z * c);
        }

        private static Vector3 RotateY(Vector3 v, float degrees)
        {
            float c = (float)Math.Cos(degrees * Mathf.Deg2Rad), s = (float)Math.Sin(degrees * Mathf.Deg2Rad);
            return new Vector3(v.x * c + v.z * s, v.y, -v.x * s + v.z * c);
        }

        private static Vector3 RotateZ(Vector3 v, float degrees)
        {
            float c = (float)Math.Cos(degrees * Mathf.Deg2Rad), s = (float)Math.Sin(degrees * Mathf.Deg2Rad);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1) { }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = (float)(Math.PI / 180);
        public const float Rad2Deg = (float)(180 / Math.PI);

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int i) { return Math.Abs(i); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        // Halves go to the even number, as the engine rounds.
        public static float Round(float f) { return (float)Math.Round(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static float Clamp01(float value) { return Clamp(value, 0, 1); }
    }

    public static class Random
    {
        private static System.Random sRandom = new System.Random();

        /// <summary>Setting the seed makes the sequence repeat.</summary>
        public static int seed { set { sRandom = new System.Random(value); } }

        /// <summary>A number from 0 to 1, both included.</summary>
        public static float value { get { return (float)(sRandom.Next(0, (1 << 24) + 1) / (double)(1 << 24)); } }

        /// <summary>An integer from min, included, to max, excluded.</summary>
        public static int Range(int min, int max) { return max > min ? sRandom.Next(min, max) : min; }
    }
}

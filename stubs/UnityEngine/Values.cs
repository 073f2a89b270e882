// Plain stand-in, for this project, of Unity's value types: Vector3, Quaternion (over
// System.Numerics, Euler angles in Unity's order: z, then x, then y), Mathf, Color and Color32.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public static Vector3 up
        {
            get { return new Vector3(0, 1, 0); }
        }

        internal float this[int axis]
        {
            // Any axis other than 0 or 1 gives z here, where Unity throws
            // IndexOutOfRangeException.
            get { return axis == 0 ? x : axis == 1 ? y : z; }
        }

        public float sqrMagnitude
        {
            get { return x * x + y * y + z * z; }
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(sqrMagnitude); }
        }

        internal Vector3 normalized
        {
            // Unity gives zero at or below a magnitude of 1e-5, so vectors between 1e-6 and 1e-5
            // long are normalized here but would be zero in Unity.
            get { return magnitude > 1e-6f ? this * (1f / magnitude) : zero; }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator -(Vector3 a)
        {
            return new Vector3(-a.x, -a.y, -a.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        /// <summary>
        /// The angle between the two, in degrees from 0 to 180.
        /// </summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            // A zero vector normalizes to zero, so the dot is 0 and the angle comes out as 90,
            // where Unity returns 0.
            float cos = Dot(from.normalized, to.normalized);
            return (float)(Math.Acos(Math.Clamp(cos, -1f, 1f)) * 180 / Math.PI);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }

    public struct Quaternion
    {
        System.Numerics.Quaternion mValue;

        public static Quaternion identity
        {
            get { return new Quaternion { mValue = System.Numerics.Quaternion.Identity }; }
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            const float radians = (float)(Math.PI / 180);
            return new Quaternion { mValue = System.Numerics.Quaternion.CreateFromYawPitchRoll(y * radians, x * radians, z * radians) };
        }

        internal static Quaternion Inverse(Quaternion rotation)
        {
            return new Quaternion { mValue = System.Numerics.Quaternion.Inverse(rotation.mValue) };
        }

        /// <summary>
        /// Angles in degrees, from 0 to 360, that Euler turns back into this rotation.
        /// </summary>
        internal Vector3 eulerAngles
        {
            get
            {
                var forward = this * new Vector3(0, 0, 1);
                var right = this * new Vector3(1, 0, 0);
                var up = this * Vector3.up;
                return new Vector3(Degrees(Math.Asin(Math.Clamp(-forward.y, -1f, 1f))), Degrees(Math.Atan2(forward.x, forward.z)), Degrees(Math.Atan2(right.y, up.y)));
            }
        }

        static float Degrees(double radians)
        {
            return (float)((radians * 180 / Math.PI + 360) % 360);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion { mValue = a.mValue * b.mValue };
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            var v = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(point.x, point.y, point.z), rotation.mValue);
            return new Vector3(v.X, v.Y, v.Z);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1, 1, 1, 1); }
        }

        public static Color red
        {
            get { return new Color(1, 0, 0, 1); }
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }
}

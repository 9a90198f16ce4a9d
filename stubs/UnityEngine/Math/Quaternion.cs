// Stand-in for the Unity engine's UnityEngine.Quaternion (plain math; Unity is not rebuilt).
using System;
using System.Globalization;
using Num = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// A rotation in Unity's frame: left-handed, +X right, +Y up, +Z forward. The components follow
    /// the usual (x, y, z, w) formulas, so the products and rotations hand on to System.Numerics;
    /// in the left-handed frame a positive angle about +Y turns +Z toward +X, and a positive angle
    /// about +X turns +Z toward -Y.
    /// </summary>
    public struct Quaternion : IEquatable<Quaternion>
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

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>
        /// Rotates z degrees about Z, then x degrees about X, then y degrees about Y (all about the
        /// fixed axes), as Unity does.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) =>
            From(Num.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 unit = axis.normalized;
            if (unit.sqrMagnitude == 0f)
            {
                return identity;
            }
            return From(Num.Quaternion.CreateFromAxisAngle(new Num.Vector3(unit.x, unit.y, unit.z), angle * Mathf.Deg2Rad));
        }

        public static Quaternion Inverse(Quaternion rotation) => From(Num.Quaternion.Inverse(rotation.ToNumerics()));

        /// <summary>
        /// The Euler angles in degrees, each in [0, 360), such that Euler(eulerAngles) gives this
        /// rotation back. With X at plus or minus 90 degrees (gimbal lock) Z is taken as 0.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                Num.Quaternion q = Num.Quaternion.Normalize(ToNumerics());
                // Entries of the rotation matrix R = Ry * Rx * Rz (column vectors).
                float m02 = 2f * (q.X * q.Z + q.Y * q.W);
                float m12 = 2f * (q.Y * q.Z - q.X * q.W);
                float m22 = 1f - 2f * (q.X * q.X + q.Y * q.Y);
                float m10 = 2f * (q.X * q.Y + q.Z * q.W);
                float m11 = 1f - 2f * (q.X * q.X + q.Z * q.Z);
                float m00 = 1f - 2f * (q.Y * q.Y + q.Z * q.Z);
                float m20 = 2f * (q.X * q.Z - q.Y * q.W);

                float sinX = Mathf.Clamp(-m12, -1f, 1f);
                float ex = MathF.Asin(sinX);
                float ey;
                float ez;
                if (MathF.Abs(sinX) < 0.99999f)
                {
                    ey = MathF.Atan2(m02, m22);
                    ez = MathF.Atan2(m10, m11);
                }
                else
                {
                    ey = MathF.Atan2(-m20, m00);
                    ez = 0f;
                }
                return new Vector3(WrapDegrees(ex * Mathf.Rad2Deg), WrapDegrees(ey * Mathf.Rad2Deg), WrapDegrees(ez * Mathf.Rad2Deg));
            }
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        /// <summary>
        /// The rotation that turns +Z onto forward and +Y as near to upwards as it can. A zero
        /// forward gives identity; an upwards that is parallel to forward is ignored and +Z is
        /// turned onto forward by the shortest arc.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 zAxis = forward.normalized;
            if (zAxis.sqrMagnitude == 0f)
            {
                return identity;
            }

            Vector3 xAxis = Vector3.Cross(upwards, zAxis);
            if (xAxis.sqrMagnitude < 1e-10f)
            {
                return ShortestArcFromForward(zAxis);
            }
            xAxis = xAxis.normalized;
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);

            // System.Numerics matrices take row vectors: row i is where axis i goes.
            var basis = new Num.Matrix4x4(
                xAxis.x, xAxis.y, xAxis.z, 0f,
                yAxis.x, yAxis.y, yAxis.z, 0f,
                zAxis.x, zAxis.y, zAxis.z, 0f,
                0f, 0f, 0f, 1f);
            return From(Num.Quaternion.Normalize(Num.Quaternion.CreateFromRotationMatrix(basis)));
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) =>
            From(Num.Quaternion.Normalize(Num.Quaternion.Slerp(a.ToNumerics(), b.ToNumerics(), Mathf.Clamp01(t))));

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) =>
            From(Num.Quaternion.Lerp(a.ToNumerics(), b.ToNumerics(), Mathf.Clamp01(t)));

        /// <summary>The rotation rhs followed by lhs.</summary>
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs) => From(lhs.ToNumerics() * rhs.ToNumerics());

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            Num.Vector3 turned = Num.Vector3.Transform(new Num.Vector3(point.x, point.y, point.z), rotation.ToNumerics());
            return new Vector3(turned.X, turned.Y, turned.Z);
        }

        public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);

        private static Quaternion ShortestArcFromForward(Vector3 direction)
        {
            Vector3 from = Vector3.forward;
            float cos = Vector3.Dot(from, direction);
            if (cos < -0.999999f)
            {
                // Straight backwards: half a turn about Y.
                return AngleAxis(180f, Vector3.up);
            }
            Vector3 axis = Vector3.Cross(from, direction);
            return From(Num.Quaternion.Normalize(new Num.Quaternion(axis.x, axis.y, axis.z, 1f + cos)));
        }

        private static float WrapDegrees(float degrees)
        {
            float wrapped = degrees % 360f;
            if (wrapped < 0f)
            {
                wrapped += 360f;
            }
            // Also turns -0 into 0.
            return wrapped >= 360f || wrapped == 0f ? 0f : wrapped;
        }

        private Num.Quaternion ToNumerics() => new Num.Quaternion(x, y, z, w);

        private static Quaternion From(Num.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
    }
}

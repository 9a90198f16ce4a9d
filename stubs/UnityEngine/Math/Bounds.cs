// Stand-in for the Unity engine's UnityEngine.Bounds, BoundsInt, Rect, RectInt and RangeInt (plain values; Unity is not rebuilt).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>An axis-aligned box given by its centre and half-size.</summary>
    public struct Bounds : IEquatable<Bounds>
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size
        {
            get => extents * 2f;
            set => extents = value * 0.5f;
        }

        /// <summary>
        /// Bounds here has only these members. Unity's also offers Intersects, Expand, ClosestPoint
        /// and an Encapsulate that takes another Bounds.
        /// </summary>
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        /// <summary>Grows the box just enough to take in the point.</summary>
        public void Encapsulate(Vector3 point)
        {
            Vector3 low = min;
            Vector3 high = max;
            SetMinMax(
                new Vector3(Mathf.Min(low.x, point.x), Mathf.Min(low.y, point.y), Mathf.Min(low.z, point.z)),
                new Vector3(Mathf.Max(high.x, point.x), Mathf.Max(high.y, point.y), Mathf.Max(high.z, point.z)));
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents = (max - min) * 0.5f;
            center = min + extents;
        }

        /// <summary>True when the point is inside the box or on its surface.</summary>
        public bool Contains(Vector3 point)
        {
            Vector3 low = min;
            Vector3 high = max;
            return point.x >= low.x && point.x <= high.x
                && point.y >= low.y && point.y <= high.y
                && point.z >= low.z && point.z <= high.z;
        }

        public bool Equals(Bounds other) => center.Equals(other.center) && extents.Equals(other.extents);
        public override bool Equals(object other) => other is Bounds o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(center, extents);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", center, extents);
    }

    /// <summary>An integer box given by its lowest corner and size.</summary>
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        public Vector3Int position;
        public Vector3Int size;

        /// <summary>
        /// BoundsInt here holds only its position and size, with none of Unity's min, max, center
        /// or Contains members.
        /// </summary>
        public BoundsInt(Vector3Int position, Vector3Int size)
        {
            this.position = position;
            this.size = size;
        }

        public bool Equals(BoundsInt other) => position.Equals(other.position) && size.Equals(other.size);
        public override bool Equals(object other) => other is BoundsInt o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(position, size);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Position: {0}, Size: {1}", position, size);
    }

    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        /// <summary>
        /// Rect and RectInt here carry only their four fields and equality. Unity's versions add
        /// min, max, center, Contains and Overlaps.
        /// </summary>
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Equals(Rect other) =>
            x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
        public override bool Equals(object other) => other is Rect o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }

    public struct RectInt : IEquatable<RectInt>
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public RectInt(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Equals(RectInt other) => x == other.x && y == other.y && width == other.width && height == other.height;
        public override bool Equals(object other) => other is RectInt o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0}, y:{1}, width:{2}, height:{3})", x, y, width, height);
    }

    /// <summary>A run of integers: start and length.</summary>
    public struct RangeInt : IEquatable<RangeInt>
    {
        public int start;
        public int length;

        public RangeInt(int start, int length)
        {
            this.start = start;
            this.length = length;
        }

        public bool Equals(RangeInt other) => start == other.start && length == other.length;
        public override bool Equals(object other) => other is RangeInt o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(start, length);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(start:{0}, length:{1})", start, length);
    }
}

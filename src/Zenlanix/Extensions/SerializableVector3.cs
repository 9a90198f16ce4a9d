using System;
using UnityEngine;

namespace Zenlanix.Extensions
{
    /// <summary>
    /// A Vector3 that serializers can store: plain x, y, z fields.
    /// </summary>
    [Serializable]
    public struct SerializableVector3
    {
        public float x;
        public float y;
        public float z;

        public SerializableVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float Magnitude()
        {
            return Mathf.Sqrt(x * x + y * y + z * z);
        }

        public static SerializableVector3 operator -(SerializableVector3 a, SerializableVector3 b)
        {
            return new SerializableVector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static implicit operator Vector3(SerializableVector3 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        public static implicit operator SerializableVector3(Vector3 v)
        {
            return new SerializableVector3(v.x, v.y, v.z);
        }
    }
}

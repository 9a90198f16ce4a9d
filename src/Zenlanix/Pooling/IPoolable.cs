using UnityEngine;

namespace Zenlanix.Pooling
{
    /// <summary>
    /// Interface to indicate rules for pooled objects
    /// </summary>
    public interface IPoolable
    {
        /// <summary>
        /// Pools pass false when storing an object and true when handing it out.
        /// </summary>
        void InitializePooledObject(bool isObjectActive);
        Transform GetTransform();
    }
}

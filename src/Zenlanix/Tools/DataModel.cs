/*
 * Base asset that carries a GUID identity: the string form is serialized, while the private Guid
 * field is not and has to be rebuilt by Initialize after loading.
 */
using Zenlanix.Extensions;
using System;
using UnityEngine;

namespace Zenlanix.Tools
{
    public abstract class DataModel : ScriptableObject, IGuid
    {
        [ReadOnly]
        [SerializeField]
        string stringKey;

        Guid guidKey;

        /// <summary>
        /// Create a Guid key from a string key
        /// </summary>
        public virtual void Initialize()
        {
            // An empty or malformed string leaves guidKey as Guid.Empty, since TryParse sets its
            // output to the default on failure.
            Guid.TryParse(stringKey, out guidKey);
        }

        public void SetGuidKey(Guid guid)
        {
            stringKey = guid.ToString();
            guidKey = guid;
        }

        public Guid GetGuidKey()
        {
            return guidKey;
        }

        public string GetKey()
        {
            return stringKey;
        }
    }
}
